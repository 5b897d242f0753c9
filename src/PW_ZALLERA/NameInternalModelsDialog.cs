/*
 * Lists every model of the active design file as "name<tab>description" and lets the user rename
 * the selected model from a list of allowed names and set its description. On load the Cache is
 * cleared, the name combo box is filled from ProjectWiseConfig.ValidModelNames and the model list
 * is filled with the active model preselected. Picking a list entry splits its text at the tab to
 * preselect the name and fill the description box. The assign button first checks the chosen name
 * against all models, then writes to each model whose combined text equals the list selection, and
 * reloads the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.MstnPlatformNET.WinForms;
using Bentley.Services.Core.PW;

namespace PW_ZALLERA
{
    internal class NameInternalModelsDialog : Adapter
    {
        private Button _assignNameButton;
        private ListBox _currentModelsListBox;
        private Label label1;
        private ComboBox _predefinedNamesComboBox;
        private Label label2;
        private Label label3;
        private TextBox _internalModelDescrTextBox;

        private IContainer components = null;

        public NameInternalModelsDialog()
        {
            InitializeComponent();
        }

        private void NameInternalModelsDialogLoad(object sender, EventArgs e)
        {
            Cache.Clear();
            LoadValidModelNames(ProjectWiseConfig.ValidModelNames, _predefinedNamesComboBox);
            LoadDgnFileModels(_currentModelsListBox);

        }

        /// <summary>
        /// Rebuilds the list from scratch; the "name&lt;tab&gt;description" format must stay the
        /// same here, in the click handler and in the split on selection, because the list text is
        /// the only link back to a model.
        /// </summary>
        private static void LoadDgnFileModels(ListBox listBox)
        {
            listBox.Items.Clear();
            var app = Utilities.ComApp;

            foreach (ModelReference model in app.ActiveDesignFile.Models)
            {
                listBox.Items.Add(model.Name + '\t' + model.Description);
            }
            // Sorting is switched on after the items are added, so the existing entries are
            // reordered.
            listBox.Sorted = true;
            // select name in current view
            ProjectWiseConfig.SelectStringInListBox(listBox,
                app.ActiveModelReference.Name + '\t' + app.ActiveModelReference.Description);

        }

        /// <summary>
        /// Names starting with "#" are skipped. The prefix test ignores case and uses the current
        /// culture.
        /// </summary>
        private static void LoadValidModelNames(List<string> modelnames, ComboBox comboBox)
        {
            if (modelnames == null)
                // error: return without an error message, simply not filled in
                return;
            else if (modelnames.Count == 0)
                return;
            else
            {
                foreach (string name in modelnames)
                    if (!name.StartsWith("#", true, null))
                        comboBox.Items.Add(name);

                // Preselects the first kept name and enables the box, which stays as the designer
                // left it when the list is null or empty.
                comboBox.SelectedIndex = 0;
                comboBox.Enabled = true;

            }

        }

        private void _assignNameButton_Click(object sender, EventArgs e)
        {
            var app = Utilities.ComApp;

            //check for existing name
            foreach (ModelReference model in app.ActiveDesignFile.Models)
            {
                // if the selected model reference name already exists 
                // it has to be unique if assigned to another reference
                // but we should still be able to update the a description
                if (model.Name == _predefinedNamesComboBox.Text)
                {
                    // When the name is already taken, only the selected model holding it may have its
                    // description changed. The method then returns, so no rename happens.
                    if (model.Name + '\t' + model.Description == _currentModelsListBox.Text && model.Description != _internalModelDescrTextBox.Text)
                    {
                        MessageBox.Show(@"Only Descrition will be updated!");
                        model.Description = _internalModelDescrTextBox.Text;
                        LoadDgnFileModels(_currentModelsListBox);
                    }
                    else
                    {
                        MessageBox.Show(@"Selected Model Name (" + _predefinedNamesComboBox.Text + @") is not unique.");
                    }
                    return;
                }
            }
            // The chosen name is free here. Every model whose combined text equals the list
            // selection is renamed. With no selection the list text is empty, and since each
            // combined string holds a tab, nothing matches.
            foreach (ModelReference model in app.ActiveDesignFile.Models)
            {
                if (model.Name + '\t' + model.Description == _currentModelsListBox.Text)
                {
                    model.Name = _predefinedNamesComboBox.Text;
                    if (model.Description != _internalModelDescrTextBox.Text)
                        model.Description = _internalModelDescrTextBox.Text;
                }
            }
            // Reloads so the renamed entry shows; the reload reselects the active model rather
            // than the edited one.
            LoadDgnFileModels(_currentModelsListBox);
        }

        private void _currentModelsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selItem = _currentModelsListBox.Text;
            // For "Design<tab>Ground floor" the parts are "Design" and "Ground floor". The first
            // part selects the combo item and each later part overwrites the description box. So
            // "Design<tab>" clears the box, and a description holding a tab leaves only its last
            // piece.
            string[] parts = selItem.Split(new[] { '\t' });
            bool first = true;
            foreach (var item in parts)
            {
                if (first)
                {
                    ProjectWiseConfig.SelectStringInComboBox(_predefinedNamesComboBox, item);

                    first = false;
                }
                else
                {
                    _internalModelDescrTextBox.Text = item;
                }

            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(NameInternalModelsDialog));
            _assignNameButton = new Button();
            _currentModelsListBox = new ListBox();
            label1 = new Label();
            _predefinedNamesComboBox = new ComboBox();
            label2 = new Label();
            label3 = new Label();
            _internalModelDescrTextBox = new TextBox();
            SuspendLayout();
            // 
            // _assignNameButton
            // 
            _assignNameButton.Location = new Point(140, 323);
            _assignNameButton.Margin = new Padding(4);
            _assignNameButton.Name = "_assignNameButton";
            _assignNameButton.Size = new Size(179, 28);
            _assignNameButton.TabIndex = 17;
            _assignNameButton.Text = "Assign Name and Descr.";
            _assignNameButton.UseVisualStyleBackColor = true;
            _assignNameButton.Click += _assignNameButton_Click;
            // 
            // _currentModelsListBox
            // 
            _currentModelsListBox.FormattingEnabled = true;
            _currentModelsListBox.ItemHeight = 16;
            _currentModelsListBox.Location = new Point(12, 37);
            _currentModelsListBox.Name = "_currentModelsListBox";
            _currentModelsListBox.Size = new Size(433, 196);
            _currentModelsListBox.TabIndex = 19;
            _currentModelsListBox.SelectedIndexChanged += _currentModelsListBox_SelectedIndexChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(9, 11);
            label1.Name = "label1";
            label1.Size = new Size(188, 17);
            label1.TabIndex = 20;
            label1.Text = @"Model namn and Description";
            // 
            // _predefinedNamesComboBox
            // 
            _predefinedNamesComboBox.FormattingEnabled = true;
            _predefinedNamesComboBox.Location = new Point(142, 250);
            _predefinedNamesComboBox.Name = "_predefinedNamesComboBox";
            _predefinedNamesComboBox.Size = new Size(303, 24);
            _predefinedNamesComboBox.TabIndex = 21;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(9, 253);
            label2.Name = "label2";
            label2.Size = new Size(93, 17);
            label2.TabIndex = 22;
            label2.Text = @"Assign name:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(9, 283);
            label3.Name = "label3";
            label3.Size = new Size(127, 17);
            label3.TabIndex = 24;
            label3.Text = @"Assign description:";
            // 
            // _internalModelDescrTextBox
            // 
            _internalModelDescrTextBox.Location = new Point(142, 280);
            _internalModelDescrTextBox.Name = "_internalModelDescrTextBox";
            _internalModelDescrTextBox.Size = new Size(303, 22);
            _internalModelDescrTextBox.TabIndex = 25;
            // 
            // NameInternalModelsDialog
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(459, 364);
            Controls.Add(_internalModelDescrTextBox);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(_predefinedNamesComboBox);
            Controls.Add(label1);
            Controls.Add(_currentModelsListBox);
            Controls.Add(_assignNameButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Margin = new Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NameInternalModelsDialog";
            StartPosition = FormStartPosition.CenterScreen;
            Text = @"Name Internal Models";
            TopMost = true;
            Load += NameInternalModelsDialogLoad;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
