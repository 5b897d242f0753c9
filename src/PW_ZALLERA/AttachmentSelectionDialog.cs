/*
 * Lets the user pick a ProjectWise saved search and, optionally, a model or drawing region. It
 * then runs the search, filters the results, optionally previews them, attaches the remaining
 * documents as MicroStation references and optionally clips them to the region outline. On Load
 * the region lists are filled from ProjectWiseConfig, and the Local Regions checkbox swaps them
 * for the local list. The Select Shape buttons store the current choices in static fields, hide
 * the form and start an interactive SelectShape command. The Group setters then reshow the form at
 * the stored location, restore those choices and select the region whose Group matches. OK runs
 * one of four search paths; a path that finishes refreshes attachments, redraws all views and
 * closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Bentley.MstnPlatformNET.WinForms;
using Bentley.Services.Core.PW;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.DgnPlatformNET;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Application = Bentley.Interop.MicroStationDGN.Application;
using Point = System.Drawing.Point;

namespace PW_ZALLERA
{
    /// <summary>
    /// The form is shown modelessly and can be hidden and reshown, so state that must outlive a
    /// hide is kept in the static fields below.
    /// </summary>
    internal class AttachmentSelectionDialog:Adapter
    {
        private GroupBox groupBox1;
        private GroupBox groupBox3;
        private RadioButton _noRegionRadioButton;
        private ComboBox _modelRegionComboBox;
        private RadioButton _modelRegionRadioButton;
        private ComboBox _drawingRegionComboBox;
        private RadioButton _drawingRegionRadioButton;
        private ComboBox _searchesComboBox;
        private CheckBox _clipCheckBox;
        private CheckBox _previewResultsCheckBox;
        private Button _okButton;
        private Button _selectShapeDrwButton;
        private Button _selectShapeModButton;
        private CheckBox _localRegionCheckBox;
        private ToolTip toolTip1;
        private IContainer components = null;

        // To store setting for the next form
        private static string SearchesComboBox = "";
        /// <summary>
        /// Together with SearchesComboBox, these statics hold the choices captured by the Select
        /// Shape handlers, and the Group setters write them back; being static, they are shared by
        /// every instance of the dialog.
        /// </summary>
        private static string ModelRegionComboBox = "";
        private static string DrawingRegionComboBox = "";
        private static bool PreviewResultsCheckBox = true;
        private static bool ClipCheckBox = true;
        /// <summary>
        /// Stays at (0,0) until a Select Shape click stores the real location, so a Group setter
        /// that runs first moves the form to the top-left corner of the screen.
        /// </summary>
        private static Point dlgLocation = new Point { X = 0, Y = 0 };

        //Ctor
        public AttachmentSelectionDialog()
        {
            InitializeComponent();
            PWUtils.VerifyResolutionForAttachments(true);
        }

        public void AttachToMicroStation()
        {
            // Making the form visible for the first time raises Load, which fills the search and
            // region lists.
            Visible = true;
        }

        //Form Load and init
        private void AttachmentSelectionDialogLoad(object sender, EventArgs e)
        {
            // wait until the dialog is visible for regions to load correctly
            Cache.Clear();

            // Replaces the designer caption "Attach References"; the Select Shape handlers append
            // " Models" or " Drawings" to this text to build the command originator.
            Text = Globals.DIALOG_TITLE_ATTACH_PREFIX;

            // Without a search project the searches combo stays empty, and OK then reports "Select
            // a Saved Search!".
            if (ProjectWiseConfig.SearchProject != null)
            {
                UpdateSearchList();
            }

            // The model list loads second, so when both lists have entries the model radio ends up
            // checked; checking a radio button unchecks its siblings in groupBox3.
            LoadRegions(ProjectWiseConfig.DrawingTemplateRegions, _drawingRegionComboBox, _drawingRegionRadioButton);
            LoadRegions(ProjectWiseConfig.ModelTemplateRegions, _modelRegionComboBox, _modelRegionRadioButton);
        }
        /// <summary>
        /// Adds the regions to the combo, selects index 0, then checks and enables the radio.
        /// Because the combos are Sorted, index 0 is the alphabetically first entry, not the first
        /// entry of the collection. With a null or empty collection the controls are left as they
        /// are, so the radio keeps whatever Enabled state it had. Existing items are not cleared
        /// here; callers clear them first.
        /// </summary>
        private static void LoadRegions(ICollection<SearchRegion> regions, ComboBox comboBox, RadioButton radioButton)
        {
            if (regions == null)
            {
                return;
            }

            if (regions.Count == 0)
            {
                return;
            }

            foreach (var r in regions)
            {
                comboBox.Items.Add(r);
            }
            comboBox.SelectedIndex = 0;
            // Checking the radio raises its CheckedChanged handler, which enables this combo and
            // its Select Shape button and disables the other pair.
            radioButton.Checked = true;
            comboBox.Enabled = true;
            radioButton.Enabled = true;
        }
        /// <summary>
        /// Switches the model combo between the configured lists and the local list. Local regions
        /// go only into the model combo; the drawing side is disabled and its label changes to "-".
        /// </summary>
        private void LocalRegionCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (_localRegionCheckBox.Checked)
            {
                _drawingRegionComboBox.Items.Clear();
                _modelRegionComboBox.Items.Clear();
                LoadRegions(ProjectWiseConfig.LocalTemplateRegions, _modelRegionComboBox, _modelRegionRadioButton);
                // These lines run after LoadRegions, so they undo the shape button that the radio
                // handler just enabled; in local mode no Select Shape button is available.
                _selectShapeModButton.Enabled = false;
                _selectShapeDrwButton.Enabled = false;
                _drawingRegionComboBox.Enabled = false;
                _drawingRegionRadioButton.Enabled = false;
                _drawingRegionRadioButton.Text = "-";
                // The chained assignment sets Enabled to whether any local region exists, then
                // Checked to the same value. With zero local regions the model radio is disabled
                // and unchecked, and No Region becomes checked.
                _modelRegionRadioButton.Checked = _modelRegionRadioButton.Enabled = _modelRegionComboBox.Items.Count > 0;
                _noRegionRadioButton.Checked = !_modelRegionRadioButton.Checked;
                _modelRegionRadioButton.Text = @"Select Region:";
            }
            else 
            {
                // Restores both configured lists; as in Load, the model radio wins if both lists
                // have entries.
                _drawingRegionComboBox.Items.Clear();
                _modelRegionComboBox.Items.Clear();
                LoadRegions(ProjectWiseConfig.DrawingTemplateRegions, _drawingRegionComboBox, _drawingRegionRadioButton);
                LoadRegions(ProjectWiseConfig.ModelTemplateRegions, _modelRegionComboBox, _modelRegionRadioButton);
                _selectShapeModButton.Enabled = true;
                _selectShapeDrwButton.Enabled = false;
                _drawingRegionComboBox.Enabled = false;
                // The drawing radio is enabled whenever the drawing list has items, but it is left
                // unchecked, so its combo stays disabled until the user picks it.
                _drawingRegionRadioButton.Enabled = _drawingRegionComboBox.Items.Count > 0;
                _drawingRegionRadioButton.Text = @"Drawing Region:";
                _modelRegionRadioButton.Text = @"Model Region:";
                // Same chained rule as the local branch: the model radio is checked only if the
                // model list has items, otherwise No Region is checked on the next lines.
                _modelRegionRadioButton.Checked = _modelRegionRadioButton.Enabled = _modelRegionComboBox.Items.Count > 0;
                _drawingRegionRadioButton.Checked = false;
                _noRegionRadioButton.Checked = !_modelRegionRadioButton.Checked;
            }
        }

        /// <summary>
        /// components owns toolTip1, so disposing it releases the tooltips with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every event handler. No Region starts checked, while both
        /// region radios and combos start disabled until LoadRegions enables them. Preview and Clip
        /// both start checked.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(AttachmentSelectionDialog));
            groupBox1 = new GroupBox();
            _searchesComboBox = new ComboBox();
            groupBox3 = new GroupBox();
            _localRegionCheckBox = new CheckBox();
            _selectShapeDrwButton = new Button();
            _selectShapeModButton = new Button();
            _drawingRegionComboBox = new ComboBox();
            _drawingRegionRadioButton = new RadioButton();
            _noRegionRadioButton = new RadioButton();
            _modelRegionComboBox = new ComboBox();
            _modelRegionRadioButton = new RadioButton();
            _clipCheckBox = new CheckBox();
            _previewResultsCheckBox = new CheckBox();
            _okButton = new Button();
            toolTip1 = new ToolTip(components);
            groupBox1.SuspendLayout();
            groupBox3.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(_searchesComboBox);
            groupBox1.Location = new Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(449, 56);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Saved Searches ";
            // 
            // _searchesComboBox
            // 
            _searchesComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _searchesComboBox.FormattingEnabled = true;
            _searchesComboBox.Location = new Point(6, 19);
            _searchesComboBox.Name = "_searchesComboBox";
            _searchesComboBox.Size = new Size(437, 21);
            _searchesComboBox.Sorted = true;
            _searchesComboBox.TabIndex = 5;
            toolTip1.SetToolTip(_searchesComboBox, "Select a Saved Search");
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(_localRegionCheckBox);
            groupBox3.Controls.Add(_selectShapeDrwButton);
            groupBox3.Controls.Add(_selectShapeModButton);
            groupBox3.Controls.Add(_drawingRegionComboBox);
            groupBox3.Controls.Add(_drawingRegionRadioButton);
            groupBox3.Controls.Add(_noRegionRadioButton);
            groupBox3.Controls.Add(_modelRegionComboBox);
            groupBox3.Controls.Add(_modelRegionRadioButton);
            groupBox3.Location = new Point(12, 74);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(449, 114);
            groupBox3.TabIndex = 6;
            groupBox3.TabStop = false;
            groupBox3.Text = "Region";
            // 
            // _localRegionCheckBox
            // 
            _localRegionCheckBox.AutoSize = true;
            _localRegionCheckBox.Location = new Point(4, 17);
            _localRegionCheckBox.Margin = new Padding(2, 1, 2, 1);
            _localRegionCheckBox.Name = "_localRegionCheckBox";
            _localRegionCheckBox.Size = new Size(94, 17);
            _localRegionCheckBox.TabIndex = 12;
            _localRegionCheckBox.Text = "Local Regions";
            toolTip1.SetToolTip(_localRegionCheckBox, "Use regions in the active model");
            _localRegionCheckBox.UseVisualStyleBackColor = true;
            _localRegionCheckBox.CheckedChanged += LocalRegionCheckBoxCheckedChanged;
            // 
            // _selectShapeDrwButton
            // 
            _selectShapeDrwButton.Location = new Point(355, 65);
            _selectShapeDrwButton.Margin = new Padding(2, 1, 2, 1);
            _selectShapeDrwButton.Name = "_selectShapeDrwButton";
            _selectShapeDrwButton.Size = new Size(88, 22);
            _selectShapeDrwButton.TabIndex = 11;
            _selectShapeDrwButton.Text = "Select Shape";
            toolTip1.SetToolTip(_selectShapeDrwButton, "Select Drawing Region manually");
            _selectShapeDrwButton.UseVisualStyleBackColor = true;
            _selectShapeDrwButton.Click += SelectDrwShapeButtonClick;
            // 
            // _selectShapeModButton
            // 
            _selectShapeModButton.Location = new Point(355, 37);
            _selectShapeModButton.Margin = new Padding(2, 1, 2, 1);
            _selectShapeModButton.Name = "_selectShapeModButton";
            _selectShapeModButton.Size = new Size(88, 22);
            _selectShapeModButton.TabIndex = 10;
            _selectShapeModButton.Text = "Select Shape";
            toolTip1.SetToolTip(_selectShapeModButton, "Select Model Region manually");
            _selectShapeModButton.UseVisualStyleBackColor = true;
            _selectShapeModButton.Click += SelectModShapeButtonClick;
            // 
            // _drawingRegionComboBox
            // 
            _drawingRegionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _drawingRegionComboBox.Enabled = false;
            _drawingRegionComboBox.FormattingEnabled = true;
            _drawingRegionComboBox.Location = new Point(110, 66);
            _drawingRegionComboBox.Name = "_drawingRegionComboBox";
            _drawingRegionComboBox.Size = new Size(240, 21);
            _drawingRegionComboBox.Sorted = true;
            _drawingRegionComboBox.TabIndex = 5;
            toolTip1.SetToolTip(_drawingRegionComboBox, "Select a Drawing Region");
            // 
            // _drawingRegionRadioButton
            // 
            _drawingRegionRadioButton.AutoSize = true;
            _drawingRegionRadioButton.Enabled = false;
            _drawingRegionRadioButton.Location = new Point(4, 66);
            _drawingRegionRadioButton.Name = "_drawingRegionRadioButton";
            _drawingRegionRadioButton.Size = new Size(104, 17);
            _drawingRegionRadioButton.TabIndex = 4;
            _drawingRegionRadioButton.Text = "Drawing Region:";
            _drawingRegionRadioButton.UseVisualStyleBackColor = true;
            _drawingRegionRadioButton.CheckedChanged += DrawingRegionRadioButtonCheckedChanged;
            // 
            // _noRegionRadioButton
            // 
            _noRegionRadioButton.AutoSize = true;
            _noRegionRadioButton.Checked = true;
            _noRegionRadioButton.Location = new Point(4, 91);
            _noRegionRadioButton.Name = "_noRegionRadioButton";
            _noRegionRadioButton.Size = new Size(76, 17);
            _noRegionRadioButton.TabIndex = 3;
            _noRegionRadioButton.TabStop = true;
            _noRegionRadioButton.Text = "No Region";
            toolTip1.SetToolTip(_noRegionRadioButton, "No Region. Use all files in Saved Search");
            _noRegionRadioButton.UseVisualStyleBackColor = true;
            _noRegionRadioButton.CheckedChanged += NoRegionRadioButtonCheckedChanged;
            // 
            // _modelRegionComboBox
            // 
            _modelRegionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _modelRegionComboBox.Enabled = false;
            _modelRegionComboBox.FormattingEnabled = true;
            _modelRegionComboBox.Location = new Point(110, 39);
            _modelRegionComboBox.Name = "_modelRegionComboBox";
            _modelRegionComboBox.Size = new Size(240, 21);
            _modelRegionComboBox.Sorted = true;
            _modelRegionComboBox.TabIndex = 2;
            toolTip1.SetToolTip(_modelRegionComboBox, "Select a Model Region");
            // 
            // _modelRegionRadioButton
            // 
            _modelRegionRadioButton.AutoSize = true;
            _modelRegionRadioButton.Enabled = false;
            _modelRegionRadioButton.Location = new Point(4, 42);
            _modelRegionRadioButton.Name = "_modelRegionRadioButton";
            _modelRegionRadioButton.Size = new Size(94, 17);
            _modelRegionRadioButton.TabIndex = 0;
            _modelRegionRadioButton.Text = "Model Region:";
            _modelRegionRadioButton.UseVisualStyleBackColor = true;
            _modelRegionRadioButton.CheckedChanged += ModelRegionRadioButtonCheckedChanged;
            // 
            // _clipCheckBox
            // 
            _clipCheckBox.AutoSize = true;
            _clipCheckBox.Checked = true;
            _clipCheckBox.CheckState = CheckState.Checked;
            _clipCheckBox.Location = new Point(16, 219);
            _clipCheckBox.Name = "_clipCheckBox";
            _clipCheckBox.Size = new Size(81, 17);
            _clipCheckBox.TabIndex = 10;
            _clipCheckBox.Text = "Clip Results";
            _clipCheckBox.UseVisualStyleBackColor = true;
            // 
            // _previewResultsCheckBox
            // 
            _previewResultsCheckBox.AutoSize = true;
            _previewResultsCheckBox.Checked = true;
            _previewResultsCheckBox.CheckState = CheckState.Checked;
            _previewResultsCheckBox.Location = new Point(16, 195);
            _previewResultsCheckBox.Name = "_previewResultsCheckBox";
            _previewResultsCheckBox.Size = new Size(102, 17);
            _previewResultsCheckBox.TabIndex = 9;
            _previewResultsCheckBox.Text = "Preview Results";
            _previewResultsCheckBox.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            _okButton.Location = new Point(338, 195);
            _okButton.Name = "_okButton";
            _okButton.Size = new Size(123, 41);
            _okButton.TabIndex = 8;
            _okButton.Text = "Ok";
            _okButton.UseVisualStyleBackColor = true;
            _okButton.Click += OkButtonClick;
            // 
            // AttachmentSelectionDialog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(473, 248);
            Controls.Add(_clipCheckBox);
            Controls.Add(_previewResultsCheckBox);
            Controls.Add(_okButton);
            Controls.Add(groupBox3);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AttachmentSelectionDialog";
            Text = "Attach References";
            Load += AttachmentSelectionDialogLoad;
            groupBox1.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Rebuilds the saved-search list. Only searches whose UserId is 0 or matches the current
        /// ProjectWise user are kept. The selection prefers the text shown before the rebuild, or
        /// the discipline default on the first fill. If neither matches, the first sorted item is
        /// used, and OK is disabled only when the list is empty.
        /// </summary>
        private void UpdateSearchList()
        {
            // Read before Items.Clear so the previous choice can be reselected after the rebuild.
            var current = _searchesComboBox.Text;
            var defaultText = ProjectWiseConfig.DefaultSearchForDiscipline;
            _searchesComboBox.Items.Clear();
            SavedSearches searches = null;
            var project = ProjectWiseConfig.SearchProject;
            if (project != null)
            {
                searches = project.SavedSearches;
            }
            if (searches == null)
            {
                // With no saved searches the list stays empty and the OK button's Enabled state is
                // left untouched.
                return;
            }
            var currentUserID = Cache.GetCurrentPWUserID();
            foreach (SavedSearch s in searches)
            {
                // A UserId of 0 is treated as a shared search visible to everyone.
                if (s.UserId == 0 || s.UserId == currentUserID)
                {
                    _searchesComboBox.Items.Add(s);
                    if (string.IsNullOrEmpty(current))
                    {
                        // search list first time selected
                        if (defaultText == s.Name)
                        {
                            _searchesComboBox.SelectedItem = s;
                        }
                    }
                    else
                    {
                        // search list updated
                        if (current == s.Name)
                        {
                            _searchesComboBox.SelectedItem = s;
                        }
                    }
                }
            }


            // Example: the first fill has the default name "A", but the user's searches are "B"
            // and "C"; nothing matched, so index 0 ("B") is selected and OK is enabled.
            if (_searchesComboBox.SelectedIndex == -1)
            {
                if (_searchesComboBox.Items.Count == 0)
                {
                    _okButton.Enabled = false;
                }
                else
                {
                    _searchesComboBox.SelectedIndex = 0;
                    _okButton.Enabled = true;
                }
            }
            else
            {
                _okButton.Enabled = true;
            }
        }

        /// <summary>
        /// This fires on uncheck as well as check and does not test Checked, so the final enabled
        /// state comes from whichever of the three radio handlers runs last.
        /// </summary>
        private void ModelRegionRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            _modelRegionComboBox.Enabled = true;
            _drawingRegionComboBox.Enabled = false;
            _selectShapeModButton.Enabled = true;
            _selectShapeDrwButton.Enabled = false;
        }

        private void DrawingRegionRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            _modelRegionComboBox.Enabled = false;
            _drawingRegionComboBox.Enabled = true;
            _selectShapeModButton.Enabled = false;
            _selectShapeDrwButton.Enabled = true;
        }

        private void NoRegionRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            _modelRegionComboBox.Enabled = false;
            _drawingRegionComboBox.Enabled = false;
            _selectShapeModButton.Enabled = false;
            _selectShapeDrwButton.Enabled = false;
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // With a DropDownList combo, the text is empty only when nothing is selected; the
            // dialog stays open.
            if (_searchesComboBox.Text == "")
            {
                MessageBox.Show(@"Select a Saved Search!");
                return;
            }

            var search = (SavedSearch)_searchesComboBox.SelectedItem;

            // Stays null only when a spatial search fails or no region radio is checked, which the
            // checks after the searches catch.
            List<Document> documentList = null;
            // other filters
            var clipBoundary = new List<Point2d>();

            // The No Region path runs the whole saved search with no spatial limit.
            if (_noRegionRadioButton.Checked)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "Search for documents...", "", OutputMessageAlert.None);
                documentList = search.Execute().ToList();
                DgnHelper.ShowMessage(OutputMessagePriority.Information, " ", "", OutputMessageAlert.None);
                documentList.FilterOutCurrentDocument();
                documentList.FilterOutModelAndDrawingTemplates();
                documentList.FilterOutiModelAndOverlayFiles();
                DgnHelper.ShowMessage(OutputMessagePriority.Debug, "After document filters: " + documentList.Count + " files", "", OutputMessageAlert.None);

                // preview?
                if (_previewResultsCheckBox.Checked)
                {
                    // The preview receives the list before FilterOutExistingAttachments, so
                    // documents already attached still appear in it.
                    var preview = new AttachmentPreviewDialog { DocumentList = documentList };
                    var r = preview.ShowDialog(this);
                    // Disposed explicitly because a form shown with ShowDialog is not disposed
                    // when it closes.
                    preview.Dispose();
                    // cancel
                    if (r == DialogResult.Cancel)
                        return;
                }

                documentList.FilterOutExistingAttachments();
                var attachments = documentList.AttachAsReferences();
                if (_clipCheckBox.Checked)
                {

                    // reset the reference range on attachments when we are doing clipping here
                    foreach (var attachment in attachments)
                    {
                        // Only this path calls CheckResolution on each attachment before clipping
                        // it.
                        PWUtils.CheckResolution(attachment);
                        attachment.Clip(clipBoundary);
                    }
                }
            }
            else
            {
                // Only the string "true", in any letter case, selects the ProjectWise spatial
                // search; any other value filters by the region range locally.
                if (ProjectWiseConfig.UsePwSpatialRegions.ToLower() == "true")
                {
                    if (_modelRegionRadioButton.Checked)
                    {
                        documentList = SearchWithRegion(search, _modelRegionComboBox, clipBoundary);
                    }

                    // At most one region radio is checked, so only one of these two searches runs.
                    if (_drawingRegionRadioButton.Checked)
                    {
                        // search results should be 2D shapes
                        documentList = SearchWithRegion(search, _drawingRegionComboBox, clipBoundary);
                    }

                    // A null list means SearchWithRegion already reported the exception, or no
                    // region radio was checked; the dialog stays open with nothing attached.
                    if (documentList == null)
                        return;

                    // Cleanup results
                    documentList.FilterOutCurrentDocument();
                    documentList.FilterOutModelAndDrawingTemplates();
                    documentList.FilterOutiModelAndOverlayFiles();

                    if (_previewResultsCheckBox.Checked)
                    {
                        // preview results, maybe apply more filters
                        var preview = new AttachmentPreviewDialog { DocumentList = documentList };
                        var r = preview.ShowDialog(this);
                        preview.Dispose();
                        // cancel
                        if (r == DialogResult.Cancel)
                            return;
                    }

                    documentList.FilterOutExistingAttachments();
                    var attachments = documentList.AttachAsReferences();
                    if (_clipCheckBox.Checked)
                    {
                        foreach (var attachment in attachments)
                        {
                            attachment.Clip(clipBoundary);
                        }
                    }
                }
                else
                {
                    if (_previewResultsCheckBox.Checked)
                    {
                        // These defaults remain only if neither region radio is checked.
                        var range = new Range3d();
                        var resolution = 1.0D;

                        if (_modelRegionRadioButton.Checked)
                        {
                            var sr = (SearchRegion)_modelRegionComboBox.SelectedItem;
                            range = sr.ShapeRange;
                            resolution = sr.Resolution;
                            clipBoundary.AddRange(sr.UorPoints);
                        }
                        if (_drawingRegionRadioButton.Checked)
                        {
                            var sr = (SearchRegion)_drawingRegionComboBox.SelectedItem;
                            range = sr.ShapeRange;
                            resolution = sr.Resolution;
                            clipBoundary.AddRange(sr.UorPoints);
                        }

                        // Both Z values are zeroed, so the range handed to the region filter has
                        // no depth.
                        range.Low.Z = 0.0;
                        range.High.Z = 0.0;

                        // search
                        documentList = search.Execute().ToList();

                        // FilterOutNonCADFiles runs only in this preview branch, not in the
                        // direct-attach branch below.
                        documentList.FilterOutNonCADFiles();
                        documentList.FilterOutCurrentDocument();
                        documentList.FilterOutModelAndDrawingTemplates();
                        documentList.FilterOutiModelAndOverlayFiles();
                        documentList.FilterOutDocumentsByRegion(range, resolution);
                        DgnHelper.ShowMessage(OutputMessagePriority.Debug, "After document filters: " + documentList.Count + " files", "", OutputMessageAlert.None);

                        // preview results, maybe apply more filters
                        var preview = new AttachmentPreviewDialog { DocumentList = documentList };
                        var r = preview.ShowDialog(this);
                        preview.Dispose();
                        // cancel
                        if (r == DialogResult.Cancel)
                            return;

                        documentList.FilterOutExistingAttachments();
                        var attachments = documentList.AttachAsReferences();
                        if (_clipCheckBox.Checked)
                        {
                            foreach (var attachment in attachments)
                            {
                                attachment.Clip(clipBoundary);
                            }
                        }
                    }
                    else
                    {
                        // Without a preview, the range and resolution go straight to
                        // AttachReferencesDirect instead of a region filter, and existing
                        // attachments are removed before attaching.
                        var range = new Range3d();
                        var resolution = 1.0D;

                        if (_modelRegionRadioButton.Checked)
                        {
                            var sr = (SearchRegion)_modelRegionComboBox.SelectedItem;
                            range = sr.ShapeRange;
                            resolution = sr.Resolution;
                            clipBoundary.AddRange(sr.UorPoints);
                        }
                        if (_drawingRegionRadioButton.Checked)
                        {
                            var sr = (SearchRegion)_drawingRegionComboBox.SelectedItem;
                            range = sr.ShapeRange;
                            resolution = sr.Resolution;
                            clipBoundary.AddRange(sr.UorPoints);
                        }

                        range.Low.Z = 0.0;
                        range.High.Z = 0.0;

                        // search
                        documentList = search.Execute().ToList();

                        documentList.FilterOutCurrentDocument();
                        documentList.FilterOutModelAndDrawingTemplates();
                        documentList.FilterOutiModelAndOverlayFiles();
                        documentList.FilterOutExistingAttachments();
                        DgnHelper.ShowMessage(OutputMessagePriority.Debug, "After document filters: " + documentList.Count + " files", "", OutputMessageAlert.None);
                        var attachments = documentList.AttachReferencesDirect(range, resolution);
                        if (_clipCheckBox.Checked)
                        {
                            foreach (var attachment in attachments)
                            {
                                attachment.Clip(clipBoundary);
                            }
                        }
                    }
                }
            }

            if (documentList == null)
                return;

            var app = Utilities.ComApp;
            // Refreshing the attachment list and redrawing makes the new references show up before
            // the form closes.
            app.ActiveModelReference.Attachments.Refresh();
            app.RedrawAllViews(MsdDrawingMode.msdDrawingModeNormal);

            Close();
        }
        /// <summary>
        /// Adds the region's UOR points to the caller's clipBoundary before searching, so the list
        /// is filled even if the conversion or the search then throws. The region's native
        /// master-unit bounding box corners are converted to latitude and longitude with the
        /// configured coordinate system and passed to the search. Any exception is shown in a
        /// message box and null is returned.
        /// </summary>
        private static List<Document> SearchWithRegion(SavedSearch search, ComboBox comboBox, List<Point2d> clipBoundary)
        {
            try
            {
                var region = (SearchRegion)comboBox.SelectedItem;
                clipBoundary.AddRange(region.UorPoints);
                var ll = region.NativeMUBoundingBox.BottomLeftVertex().ToLatLong(ProjectWiseConfig.CoordinateSystem);
                var tr = region.NativeMUBoundingBox.TopRightVertex().ToLatLong(ProjectWiseConfig.CoordinateSystem);
                var documentList = search.Execute(ll, tr).ToList();
                return documentList;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Despite being a getter, this shows the form if it is hidden and moves it to the stored
        /// location. A model region must be selected: with none, the cast gives null and reading
        /// ModelFilename throws.
        /// </summary>
        public string modRegionModelFilename
        {
            get
            {
                // Show the form if it is not shown yet
                if (!Visible) this.Show();
                this.Location = dlgLocation;

                return ((SearchRegion)this._modelRegionComboBox.SelectedItem).ModelFilename;
            }
        }
        /// <summary>
        /// The value is a region Group number. The setter selects the first model region with that
        /// Group, restores the stored search, drawing region, preview and clip choices, and checks
        /// the model radio last so its handler enables the model controls. Example: with items of
        /// Group 5 and 12 and a value of 12, the second item is selected and no warning appears.
        /// With no match, the previous selection stays and a warning is shown.
        /// </summary>
        public int setAttachmentSelectionDialogModGG
        {
            set
            {
                // Show the form if it is not shown yet
                if (!Visible) this.Show();
                this.Location = dlgLocation;

                // Selection based on Group number
                _modelRegionComboBox.Enabled = true;
                bool OKflag = false;
                // The cast assumes every item is a SearchRegion; items are added only by
                // LoadRegions.
                foreach (object item in _modelRegionComboBox.Items)
                {
                    if (value == ((SearchRegion)item).Group)
                    {
                        _modelRegionComboBox.SelectedItem = item;
                        OKflag = true;
                        break;
                    }
                }

                ProjectWiseConfig.SelectStringInComboBox(_searchesComboBox, SearchesComboBox);

                _drawingRegionRadioButton.Checked = false;
                _noRegionRadioButton.Checked = false;

                ProjectWiseConfig.SelectStringInComboBox(_drawingRegionComboBox, DrawingRegionComboBox);
                _previewResultsCheckBox.Checked = PreviewResultsCheckBox;
                _clipCheckBox.Checked = ClipCheckBox;
                _modelRegionRadioButton.Checked = true;

                if (!OKflag) 
                {
                    System.Windows.Forms.MessageBox.Show("Selected Shape is not a valid Model Region (defined in spatial shape file)",
                        "Attatch References (Model)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Mirrors modRegionModelFilename for the drawing combo, with the same show-and-move side
        /// effect and the same requirement that an item is selected.
        /// </summary>
        public string drwRegionModelFilename
        {
            get
            {
                // Show the form if it is not shown yet
                if (!Visible) this.Show();
                this.Location = dlgLocation;
                
                return ((SearchRegion)this._drawingRegionComboBox.SelectedItem).ModelFilename;
            }
        }

        /// <summary>
        /// The drawing counterpart of the model Group setter: it matches on the drawing combo,
        /// restores the stored model region text, and checks the drawing radio last.
        /// </summary>
        public int setAttachmentSelectionDialogDrwGG
        {
            set
            {
                // Show the form if it is not shown yet
                if (!Visible) this.Show();
                this.Location = dlgLocation;

                // Selection based on Group number
                _drawingRegionComboBox.Enabled = true;
                bool OKflag = false;
                foreach (object item in _drawingRegionComboBox.Items)
                {
                    if (value == ((SearchRegion)item).Group)
                    {
                        _drawingRegionComboBox.SelectedItem = item;
                        OKflag = true;
                        break;
                    }
                }


                ProjectWiseConfig.SelectStringInComboBox(_searchesComboBox, SearchesComboBox);

                _modelRegionRadioButton.Checked = false;
                _noRegionRadioButton.Checked = false;

                ProjectWiseConfig.SelectStringInComboBox(_modelRegionComboBox, ModelRegionComboBox);
                _previewResultsCheckBox.Checked = PreviewResultsCheckBox;
                _clipCheckBox.Checked = ClipCheckBox;
                _drawingRegionRadioButton.Checked = true;

                if (!OKflag)
                {
                    System.Windows.Forms.MessageBox.Show("Selected Shape is not a valid Drawing Region (defined in spatial shape file)",
                        "Attatch References (Drawing)",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }


        /// <summary>
        /// Ends the active MicroStation command, stores the dialog's choices and location in the
        /// statics, and hides the form. Hiding instead of closing keeps the form from being
        /// disposed. It then starts SelectShape with an originator ending in " Models"; the drawing
        /// handler uses " Drawings", which is the only difference between the two handlers.
        /// </summary>
        private void SelectModShapeButtonClick(object sender, EventArgs e)
        {
            var app = Utilities.ComApp;
            app.CommandState.StartDefaultCommand();

            SearchesComboBox = _searchesComboBox.Text;
            ModelRegionComboBox = _modelRegionComboBox.Text;
            DrawingRegionComboBox = _drawingRegionComboBox.Text;
            PreviewResultsCheckBox = _previewResultsCheckBox.Checked;
            ClipCheckBox = _clipCheckBox.Checked;
            dlgLocation = Location;

            this.Hide();
            var cmd = new SelectShape { Originator = this.Text + " Models" };
            app.CommandState.StartPrimitive(cmd, false);
        }

        /// <summary>
        /// Identical to the model handler except for the " Drawings" originator suffix.
        /// </summary>
        private void SelectDrwShapeButtonClick(object sender, EventArgs e)
        {
            var app = Utilities.ComApp;
            app.CommandState.StartDefaultCommand();

            SearchesComboBox = _searchesComboBox.Text;
            ModelRegionComboBox = _modelRegionComboBox.Text;
            DrawingRegionComboBox = _drawingRegionComboBox.Text;
            PreviewResultsCheckBox = _previewResultsCheckBox.Checked;
            ClipCheckBox = _clipCheckBox.Checked;
            dlgLocation = Location;

            this.Hide();
            var cmd = new SelectShape { Originator = this.Text + " Drawings" };
            app.CommandState.StartPrimitive(cmd, false);
        }
    }
}
