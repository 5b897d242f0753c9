/*
 * Shows a dialog that picks one clipping polygon and clips the reference attachments of the active
 * model with it. The load handler fills the model and drawing region lists from ProjectWiseConfig
 * and offers the active fence when one is defined. The checked radio button decides which source
 * OkButtonClick reads; that method clips each attachment except the excluded templates, redraws
 * and closes. The Select Shape buttons save control states and the dialog location in static
 * fields, hide the dialog and start a SelectShape primitive. The setClippDlgModGG and
 * setClippDlgDrwGG setters show it again, restore that state and select the region whose Group
 * matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.MstnPlatformNET.WinForms;
using Bentley.DgnPlatformNET;


using ComboBox = System.Windows.Forms.ComboBox;
using MessageBox = System.Windows.Forms.MessageBox;
using CheckBox = System.Windows.Forms.CheckBox;
using Application = Bentley.Interop.MicroStationDGN.Application;
using PW_ZALLERA;

namespace PW_ZALLERA
{
    /// <summary>
    /// ClippingDialog
    /// </summary>
    internal class ClippingDialog : Adapter
    {

        // For remembering location of dialog after it has been turned off.
        static string ModelRegionComboBox = "";
        /// <summary>
        /// These saved values are static, so every instance shares them and they outlive a hidden
        /// dialog; the Select Shape handlers write them and the setClippDlg setters read them back.
        /// </summary>
        static string DrawingRegionComboBox = "";
        static bool ClipModelCheckBox = true;
        static bool ClipDrawingCheckBox = true;
        static Point dlgLocation = new Point() { X = 0, Y = 0 };

        private GroupBox groupBox3;
        private ComboBox _drawingRegionComboBox;
        private RadioButton _drawingRegionRadioButton;
        private ComboBox _modelRegionComboBox;
        private RadioButton _modelRegionRadioButton;
        private GroupBox groupBox2;
        private CheckBox _clipDrawingCheckBox;
        private CheckBox _clipModelCheckBox;
        private Button _okButton;
        private Button _selectShapeDrwButton;
        private Button _selectShapeModButton;
        private Label label7;
        private CheckBox _localRegionCheckBox;
        private RadioButton _fenceRegionRadioButton;
        private IContainer components = null;

        public ClippingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the ProjectWise cache before reading ProjectWiseConfig. When a template is
        /// missing, its clip box is forced on and disabled, so OkButtonClick, which reads a
        /// template's AttachmentPath only when that box is unchecked, never dereferences the null
        /// template. Drawing regions load before model regions, so when both exist the model radio
        /// ends up checked, because checking one radio button clears the others in the same group
        /// box.
        /// </summary>
        private void ClippingDialogLoad(object sender, EventArgs e)
        {
            Bentley.Interop.MicroStationDGN.Application app = Utilities.ComApp;
            Bentley.Services.Core.PW.Cache.Clear();

            if (ProjectWiseConfig.ModelTemplate == null)
            {
                this._clipModelCheckBox.Checked = true;
                this._clipModelCheckBox.Enabled = false;
            }
            if (ProjectWiseConfig.DrawingTemplate == null)
            {
                this._clipDrawingCheckBox.Checked = true;
                this._clipDrawingCheckBox.Enabled = false;
            }

            LoadRegions(ProjectWiseConfig.DrawingTemplateRegions, this._drawingRegionComboBox, this._drawingRegionRadioButton);
            LoadRegions(ProjectWiseConfig.ModelTemplateRegions, this._modelRegionComboBox, this._modelRegionRadioButton);
            // set the fence region radio button to enabled if a fence has been defined in the active model
            this._fenceRegionRadioButton.Enabled = app.ActiveDesignFile.Fence.IsDefined;
            // Checking the fence radio last makes it win over any region radio and runs its
            // handler, which disables both lists and enables OK.
            this._fenceRegionRadioButton.Checked = app.ActiveDesignFile.Fence.IsDefined;

        }

        /// <summary>
        /// Returns without touching the controls when the collection is null or empty, so they keep
        /// their current state. Otherwise it adds every region and selects index 0; the combo box
        /// is Sorted, so that is the first item in display order, not the first in the collection.
        /// Checking the radio button fires its CheckedChanged handler.
        /// </summary>
        private static void LoadRegions(ICollection<SearchRegion> regions, ComboBox comboBox, RadioButton radioButton)
        {
            if (regions == null)
            {
                return;
            }
            else
            {
                if (regions.Count == 0)
                {
                    return;
                }
                else
                {
                    foreach (SearchRegion region in regions)
                    {
                        comboBox.Items.Add(region);
                    }
                    comboBox.SelectedIndex = 0;
                    radioButton.Checked = true;
                    comboBox.Enabled = true;
                    radioButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Checked: only the local regions are loaded, into the model list, and the drawing side is
        /// disabled with its label set to "-". Unchecked: both template lists are reloaded, the
        /// drawing list stays disabled and its radio unchecked, so the model region is the default
        /// choice. Both lists are cleared first so repeated toggling does not duplicate items.
        /// </summary>
        private void LocalRegionCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (this._localRegionCheckBox.Checked)
            {
                this._drawingRegionComboBox.Items.Clear();
                this._modelRegionComboBox.Items.Clear();
                LoadRegions(ProjectWiseConfig.LocalTemplateRegions, this._modelRegionComboBox, this._modelRegionRadioButton);

                this._selectShapeModButton.Enabled = false;
                this._selectShapeDrwButton.Enabled = false;
                this._drawingRegionComboBox.Enabled = false;
                this._drawingRegionRadioButton.Enabled = false;
                this._drawingRegionRadioButton.Text = "-";
                // The chained assignment gives Checked and Enabled the same value: with no local
                // regions the model radio is disabled and unchecked, and if no other radio is
                // checked, OkButtonClick finds no points and returns.
                this._modelRegionRadioButton.Checked = this._modelRegionRadioButton.Enabled = this._modelRegionComboBox.Items.Count > 0;
                this._modelRegionRadioButton.Text = "Select Region:";

            }
            else
            {
                this._drawingRegionComboBox.Items.Clear();
                this._modelRegionComboBox.Items.Clear();
                LoadRegions(ProjectWiseConfig.DrawingTemplateRegions, this._drawingRegionComboBox, this._drawingRegionRadioButton);
                LoadRegions(ProjectWiseConfig.ModelTemplateRegions, this._modelRegionComboBox, this._modelRegionRadioButton);

                this._selectShapeModButton.Enabled = true;
                this._selectShapeDrwButton.Enabled = false;
                this._drawingRegionComboBox.Enabled = false;
                this._drawingRegionRadioButton.Enabled = this._drawingRegionComboBox.Items.Count > 0;
                this._drawingRegionRadioButton.Text = "Drawing Region:";
                this._modelRegionRadioButton.Text = "Model Region:";
                this._modelRegionRadioButton.Checked = this._modelRegionRadioButton.Enabled = this._modelRegionComboBox.Items.Count > 0;
                // Runs after the model radio is set, so when there are drawing regions but no
                // model regions, no region radio stays checked.
                this._drawingRegionRadioButton.Checked = false;
            }
        }

        /// <summary>
        /// Pattern shared by the three radio handlers: only the branch for the newly checked button
        /// changes which list and Select Shape button are enabled, while OK is enabled on every
        /// change, including the uncheck event of the button being left.
        /// </summary>
        private void ModelRegionRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (this._modelRegionRadioButton.Checked)
            {
                this._modelRegionComboBox.Enabled = true;
                this._drawingRegionComboBox.Enabled = false;
                this._selectShapeModButton.Enabled = true;
                this._selectShapeDrwButton.Enabled = false;
            }
            this._okButton.Enabled = true;
        }

        private void DrawingRegionRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (this._drawingRegionRadioButton.Checked)
            {
                this._modelRegionComboBox.Enabled = false;
                this._drawingRegionComboBox.Enabled = true;
                this._selectShapeModButton.Enabled = false;
                this._selectShapeDrwButton.Enabled = true;

            }
            this._okButton.Enabled = true;
        }

        /// <summary>
        /// The fence source uses neither list nor a shape picker, so all four controls are
        /// disabled.
        /// </summary>
        private void FenceRegionRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this._fenceRegionRadioButton.Checked)
            {
                this._modelRegionComboBox.Enabled = false;
                this._drawingRegionComboBox.Enabled = false;
                this._selectShapeModButton.Enabled = false;
                this._selectShapeDrwButton.Enabled = false;
            }
            this._okButton.Enabled = true;
        }
 
        /// <summary>
        /// Reads the polygon from the checked source: the UorPoints of the selected model or
        /// drawing region, or those of a SearchRegion built around a shape created from the active
        /// fence. With no source checked, or the fence gone since load, clippingPoints stays null
        /// and the method returns with the dialog still open.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            Application app = Utilities.ComApp;
            Attachments atts = app.ActiveModelReference.Attachments;

            Bentley.Services.Core.PW.Document modelTemplate = ProjectWiseConfig.ModelTemplate;
            Bentley.Services.Core.PW.Document drawingTemplate = ProjectWiseConfig.DrawingTemplate;
            Bentley.Services.Core.PW.Document frameTemplate = ProjectWiseConfig.FrameTemplate;

            List<Point2d> clippingPoints = null;
            if (this._modelRegionRadioButton.Checked)
            {
                clippingPoints = ((SearchRegion)this._modelRegionComboBox.SelectedItem).UorPoints;
            }
            else if (this._drawingRegionRadioButton.Checked)
            {
                clippingPoints = ((SearchRegion)this._drawingRegionComboBox.SelectedItem).UorPoints;
            }
            else if (this._fenceRegionRadioButton.Checked)
            {
                if (app.ActiveDesignFile.Fence.IsDefined)
                {
                    SearchRegion fenceRegion = new SearchRegion(0);
                    ShapeElement fenceShape = (ShapeElement)app.ActiveDesignFile.Fence.CreateElement();
                    fenceRegion.Shape = fenceShape;
                    clippingPoints = fenceRegion.UorPoints;
                }
                else
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Information, "No fence defined", "", OutputMessageAlert.Dialog);
                }
            }

            if (clippingPoints == null)
            {
                return;
            }

            // Each attachment is matched by an exact, case-sensitive comparison of AttachName with
            // a template's AttachmentPath. A model or drawing attachment is skipped only when its
            // clip box is unchecked; every other attachment, including ones that match no
            // template, is clipped with the same point list.
            foreach (Attachment att in atts)
            {
                if (this._clipModelCheckBox.Checked == false)
                {
                    if (att.AttachName == modelTemplate.AttachmentPath)
                    {
                        continue;
                    }
                }
                if (this._clipDrawingCheckBox.Checked == false)
                {
                    if (att.AttachName == drawingTemplate.AttachmentPath)
                    {
                        continue;
                    }
                }
                // The frame attachment, when configured, is skipped on every run, whatever the check boxes say.
                if (frameTemplate != null && att.AttachName == frameTemplate.AttachmentPath)
                {
                    continue;
                }
                att.Clip(clippingPoints);
            }
            // Refreshes the attachments and redraws all views only after every clip is applied,
            // then closes the dialog.
            atts.Refresh();
            app.RedrawAllViews(MsdDrawingMode.msdDrawingModeNormal);
            Close();
        }

        /// <summary>
        /// Reading this property has side effects: it shows the dialog if hidden and moves it to
        /// the saved location before returning the ModelFilename of the selected model region. With
        /// nothing selected, SelectedItem is null and the member access throws
        /// NullReferenceException.
        /// </summary>
        public String modRegionModelFilename
        {
            get
            {
                // prevents dialog from closing having been hidden by selecting shape.
                if (!Visible)
                    Show();

                // prevents dialog box position bugger
                Location = dlgLocation;

                // instead of just returning first one, it should return the one selected in the combo box.
                return ((SearchRegion)this._modelRegionComboBox.SelectedItem).ModelFilename;
            }
        }

        /// <summary>
        /// The value is compared with the Group of each model region and the first match is
        /// selected; a value of 7 over items with Groups 3 and 7 selects the second. The drawing
        /// list and clip boxes are restored from the statics. The drawing radio is cleared before
        /// the model radio is checked, and checking it runs its handler, enabling the model list
        /// and OK. When nothing matches, the warning appears after that restore and the earlier
        /// selection is kept.
        /// </summary>
        public int setClippDlgModGG
        {
            set
            {
                // prevents dialog from closing having been hidden by selecting shape.
                if (!Visible)
                    Show();

                // prevents dialog box position bugger
                Location = dlgLocation;

                this._modelRegionComboBox.Enabled = true;
                bool found = false;
                foreach (object item in this._modelRegionComboBox.Items)
                {
                    if (value == ((SearchRegion)item).Group)
                    {
                        this._modelRegionComboBox.SelectedItem = item;
                        found = true;
                        break;
                    }
                }

                ProjectWiseConfig.SelectStringInComboBox(this._drawingRegionComboBox, DrawingRegionComboBox);
                this._drawingRegionRadioButton.Checked = false;
                this._clipModelCheckBox.Checked = ClipModelCheckBox;
                this._clipDrawingCheckBox.Checked = ClipDrawingCheckBox;
                this._modelRegionRadioButton.Checked = true;
                if (!found)
                {
                    MessageBox.Show("Selected Shape is not a valid Model Region (defined in spatial shape file)",
                        "Clip Attatchment (Model)", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Same side effects as modRegionModelFilename, applied to the drawing list.
        /// </summary>
        public String drwRegionModelFilename
        {
            get
            {
                // prevents dialog from closing having been hidden by selecting shape.
                if (!Visible)
                    Show();

                // prevents dialog box position bugger
                Location = dlgLocation;

                // instead of just returning first one, it should return the one selected in the combo box.
                return ((SearchRegion)this._drawingRegionComboBox.SelectedItem).ModelFilename;
            }
        }

        /// <summary>
        /// Mirror of setClippDlgModGG for the drawing list: a Group match selects the drawing
        /// region, the model list text is restored, and the drawing radio ends up checked with its
        /// list and OK enabled.
        /// </summary>
        public int setClippDlgDrwGG
        {
            set
            {
                // prevents dialog from closing having been hidden by selecting shape.
                if (!Visible)
                    Show();

                // prevents dialog box position bugger
                Location = dlgLocation;
 
                this._drawingRegionComboBox.Enabled = true;
                bool found = false;
                foreach (object item in this._drawingRegionComboBox.Items)
                {
                    if (value == ((SearchRegion)item).Group)
                    {
                        this._drawingRegionComboBox.SelectedItem = item;
                        found = true;
                        break;
                    }
                }

                ProjectWiseConfig.SelectStringInComboBox(this._modelRegionComboBox, ModelRegionComboBox);
                this._modelRegionRadioButton.Checked = false;
                this._clipModelCheckBox.Checked = ClipModelCheckBox;
                this._clipDrawingCheckBox.Checked = ClipDrawingCheckBox;
                this._drawingRegionRadioButton.Checked = true;
                if (!found)
                {
                    MessageBox.Show("Selected Shape is not a valid Drawing Region (defined in spatial shape file)",
                        "Clip Attatchment (Drawing)", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Ends any running command first, then saves the list texts, clip box states and dialog
        /// location into the statics before hiding the dialog, so the setters can restore them. The
        /// model dialog title set as Originator is the only difference from the drawing variant
        /// below.
        /// </summary>
        private void SelectModShapeButtonClick(object sender, EventArgs e)
        {
            Application app = Utilities.ComApp;
            app.CommandState.StartDefaultCommand();
            // Remember Disc states so they can be reset after selecting shape.
            ModelRegionComboBox = this._modelRegionComboBox.Text;
            DrawingRegionComboBox = this._drawingRegionComboBox.Text;
            ClipModelCheckBox = this._clipModelCheckBox.Checked;
            ClipDrawingCheckBox = this._clipDrawingCheckBox.Checked;
            dlgLocation = this.Location;
            this.Hide();
            var cmd = new SelectShape
            {
                Originator = Globals.DIALOG_TITLE_CLIP_MODELS,
            };
            app.CommandState.StartPrimitive(cmd, false);
        }

        /// <summary>
        /// Same sequence as the model handler, with the drawing dialog title as Originator.
        /// </summary>
        private void SelectDrwShapeButtonClick(object sender, EventArgs e)
        {
            Application app = Utilities.ComApp;
            app.CommandState.StartDefaultCommand();
            // Remember Disc states so they can be reset after selecting shape.
            ModelRegionComboBox = this._modelRegionComboBox.Text;
            DrawingRegionComboBox = this._drawingRegionComboBox.Text;
            ClipModelCheckBox = this._clipModelCheckBox.Checked;
            ClipDrawingCheckBox = this._clipDrawingCheckBox.Checked;
            dlgLocation = this.Location;
            this.Hide();
            var cmd = new SelectShape
            {
                Originator = Globals.DIALOG_TITLE_CLIP_DRAWINGS,
            };
            app.CommandState.StartPrimitive(cmd, false);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClippingDialog));
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this._fenceRegionRadioButton = new System.Windows.Forms.RadioButton();
            this._drawingRegionRadioButton = new System.Windows.Forms.RadioButton();
            this._modelRegionRadioButton = new System.Windows.Forms.RadioButton();
            this._localRegionCheckBox = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this._selectShapeDrwButton = new System.Windows.Forms.Button();
            this._selectShapeModButton = new System.Windows.Forms.Button();
            this._drawingRegionComboBox = new System.Windows.Forms.ComboBox();
            this._modelRegionComboBox = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this._clipModelCheckBox = new System.Windows.Forms.CheckBox();
            this._clipDrawingCheckBox = new System.Windows.Forms.CheckBox();
            this._okButton = new System.Windows.Forms.Button();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this._fenceRegionRadioButton);
            this.groupBox3.Controls.Add(this._drawingRegionRadioButton);
            this.groupBox3.Controls.Add(this._modelRegionRadioButton);
            this.groupBox3.Controls.Add(this._localRegionCheckBox);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this._selectShapeDrwButton);
            this.groupBox3.Controls.Add(this._selectShapeModButton);
            this.groupBox3.Controls.Add(this._drawingRegionComboBox);
            this.groupBox3.Controls.Add(this._modelRegionComboBox);
            this.groupBox3.Location = new System.Drawing.Point(14, 11);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(478, 123);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Region";
            // 
            // _fenceRegionRadioButton
            // 
            this._fenceRegionRadioButton.AutoSize = true;
            this._fenceRegionRadioButton.Enabled = false;
            this._fenceRegionRadioButton.Location = new System.Drawing.Point(8, 96);
            this._fenceRegionRadioButton.Name = "_fenceRegionRadioButton";
            this._fenceRegionRadioButton.Size = new System.Drawing.Size(95, 17);
            this._fenceRegionRadioButton.TabIndex = 16;
            this._fenceRegionRadioButton.Text = "Fence Region:";
            this._fenceRegionRadioButton.UseVisualStyleBackColor = true;
            this._fenceRegionRadioButton.CheckedChanged += new System.EventHandler(this.FenceRegionRadioButton_CheckedChanged);
            // 
            // _drawingRegionRadioButton
            // 
            this._drawingRegionRadioButton.AutoSize = true;
            this._drawingRegionRadioButton.Enabled = false;
            this._drawingRegionRadioButton.Location = new System.Drawing.Point(7, 68);
            this._drawingRegionRadioButton.Name = "_drawingRegionRadioButton";
            this._drawingRegionRadioButton.Size = new System.Drawing.Size(104, 17);
            this._drawingRegionRadioButton.TabIndex = 4;
            this._drawingRegionRadioButton.Text = "Drawing Region:";
            this._drawingRegionRadioButton.UseVisualStyleBackColor = true;
            this._drawingRegionRadioButton.CheckedChanged += new System.EventHandler(this.DrawingRegionRadioButtonCheckedChanged);
            // 
            // _modelRegionRadioButton
            // 
            this._modelRegionRadioButton.AutoSize = true;
            this._modelRegionRadioButton.Enabled = false;
            this._modelRegionRadioButton.Location = new System.Drawing.Point(6, 42);
            this._modelRegionRadioButton.Name = "_modelRegionRadioButton";
            this._modelRegionRadioButton.Size = new System.Drawing.Size(94, 17);
            this._modelRegionRadioButton.TabIndex = 0;
            this._modelRegionRadioButton.Text = "Model Region:";
            this._modelRegionRadioButton.UseVisualStyleBackColor = true;
            this._modelRegionRadioButton.CheckedChanged += new System.EventHandler(this.ModelRegionRadioButtonCheckedChanged);
            // 
            // _localRegionCheckBox
            // 
            this._localRegionCheckBox.AutoSize = true;
            this._localRegionCheckBox.Location = new System.Drawing.Point(116, 17);
            this._localRegionCheckBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this._localRegionCheckBox.Name = "_localRegionCheckBox";
            this._localRegionCheckBox.Size = new System.Drawing.Size(15, 14);
            this._localRegionCheckBox.TabIndex = 14;
            this._localRegionCheckBox.UseVisualStyleBackColor = true;
            this._localRegionCheckBox.CheckedChanged += new System.EventHandler(this.LocalRegionCheckBoxCheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(21, 16);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(78, 13);
            this.label7.TabIndex = 15;
            this.label7.Text = "Local Regions:";
            // 
            // _selectShapeDrwButton
            // 
            this._selectShapeDrwButton.Location = new System.Drawing.Point(391, 70);
            this._selectShapeDrwButton.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this._selectShapeDrwButton.Name = "_selectShapeDrwButton";
            this._selectShapeDrwButton.Size = new System.Drawing.Size(82, 22);
            this._selectShapeDrwButton.TabIndex = 9;
            this._selectShapeDrwButton.Text = "Select Shape";
            this._selectShapeDrwButton.UseVisualStyleBackColor = true;
            this._selectShapeDrwButton.Click += new System.EventHandler(this.SelectDrwShapeButtonClick);
            // 
            // _selectShapeModButton
            // 
            this._selectShapeModButton.Location = new System.Drawing.Point(391, 42);
            this._selectShapeModButton.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this._selectShapeModButton.Name = "_selectShapeModButton";
            this._selectShapeModButton.Size = new System.Drawing.Size(82, 22);
            this._selectShapeModButton.TabIndex = 8;
            this._selectShapeModButton.Text = "Select Shape";
            this._selectShapeModButton.UseVisualStyleBackColor = true;
            this._selectShapeModButton.Click += new System.EventHandler(this.SelectModShapeButtonClick);
            // 
            // _drawingRegionComboBox
            // 
            this._drawingRegionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._drawingRegionComboBox.Enabled = false;
            this._drawingRegionComboBox.FormattingEnabled = true;
            this._drawingRegionComboBox.Location = new System.Drawing.Point(116, 67);
            this._drawingRegionComboBox.Name = "_drawingRegionComboBox";
            this._drawingRegionComboBox.Size = new System.Drawing.Size(270, 21);
            this._drawingRegionComboBox.Sorted = true;
            this._drawingRegionComboBox.TabIndex = 5;
            // 
            // _modelRegionComboBox
            // 
            this._modelRegionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._modelRegionComboBox.Enabled = false;
            this._modelRegionComboBox.FormattingEnabled = true;
            this._modelRegionComboBox.Location = new System.Drawing.Point(116, 41);
            this._modelRegionComboBox.Name = "_modelRegionComboBox";
            this._modelRegionComboBox.Size = new System.Drawing.Size(270, 21);
            this._modelRegionComboBox.Sorted = true;
            this._modelRegionComboBox.TabIndex = 2;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this._clipModelCheckBox);
            this.groupBox2.Controls.Add(this._clipDrawingCheckBox);
            this.groupBox2.Location = new System.Drawing.Point(14, 141);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(160, 71);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Clip";
            // 
            // _clipModelCheckBox
            // 
            this._clipModelCheckBox.AutoSize = true;
            this._clipModelCheckBox.Checked = true;
            this._clipModelCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._clipModelCheckBox.Location = new System.Drawing.Point(6, 19);
            this._clipModelCheckBox.Name = "_clipModelCheckBox";
            this._clipModelCheckBox.Size = new System.Drawing.Size(122, 17);
            this._clipModelCheckBox.TabIndex = 6;
            this._clipModelCheckBox.Text = "Clip Model Template";
            this._clipModelCheckBox.UseVisualStyleBackColor = true;
            // 
            // _clipDrawingCheckBox
            // 
            this._clipDrawingCheckBox.AutoSize = true;
            this._clipDrawingCheckBox.Checked = true;
            this._clipDrawingCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._clipDrawingCheckBox.Location = new System.Drawing.Point(6, 42);
            this._clipDrawingCheckBox.Name = "_clipDrawingCheckBox";
            this._clipDrawingCheckBox.Size = new System.Drawing.Size(132, 17);
            this._clipDrawingCheckBox.TabIndex = 7;
            this._clipDrawingCheckBox.Text = "Clip Drawing Template";
            this._clipDrawingCheckBox.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            this._okButton.Enabled = false;
            this._okButton.Location = new System.Drawing.Point(374, 160);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(118, 52);
            this._okButton.TabIndex = 9;
            this._okButton.Text = "Ok";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // ClippingDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 223);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox3);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClippingDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Clip Attachments";
            this.Load += new System.EventHandler(this.ClippingDialogLoad);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
