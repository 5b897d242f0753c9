/*
 * A MicroStation-hosted WinForms dialog that gathers the choices for attaching a drawing frame: a
 * ProjectWise saved search, a drawing region, the frame size and scale, a title block cell and
 * some options. On Load it fills each list from ProjectWiseConfig and then restores the user's
 * last choices through a UserSettingsManager. On close it writes those choices back. Picking a
 * region parses the region's bracketed text against ProjectWiseConfig.DrawingStringFormat, fills
 * in the scale and selects the matching frame size. Select Shape saves the dialog position, hides
 * the dialog and starts a SelectShape primitive. RegionModelFilename and SetAttachFrameDialogGG
 * show the dialog again at that saved position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.MstnPlatformNET.WinForms;
using Bentley.Services.Core.PW;
using SettingsManager;
using MessageBox = System.Windows.Forms.MessageBox;

namespace PW_ZALLERA
{
    internal partial class AttachFrameDialog : Adapter
    {
        #region Private Declarations
        /// <summary>
        /// These section and key names are shared by SynchDialogFromSettings and
        /// SynchSettingsFromDialog. Renaming one orphans the value already saved under the old
        /// name.
        /// </summary>
        private string SectionCheckOptions { get { return "check-options"; } }
        private string KeyComboSavedSearch { get { return "SavedSearch"; } }
        private string KeyCheckNoSavedSearch { get { return "NoSavedSearch"; } }
        private string KeyComboRegion { get { return "Region"; } }
        private string KeyCheckUseLocalRegions { get { return "UseLocalRegions"; } }
        private string KeyComboFrame { get { return "Frame"; } }
        private string KeyTextScale { get { return "Scale"; } }
        private string KeyCheckUseTitleBlock { get { return "UseTitleBlock"; } }
        private string KeyCheckSynchWithPW { get { return "SynchWithPW"; } }
        private string KeyComboTitleblockCell { get { return "TitleblockCell"; } }
        private string KeyCheckPreviewResult { get { return "PreviewResult"; } }
        private string KeyCheckClip { get { return "Clip"; } }
        private string KeyCheckCreateSheet { get { return "CreateSheet"; } }

        #region UI items
        private GroupBox groupBox3;
        private GroupBox groupBox1;
        private Label label1;
        private ComboBox _frameSizeComboBox;
        private GroupBox groupBox4;
        private CheckBox _previewResultsCheckBox;
        private Button _okButton;
        private CheckBox _addTitleBlock;
        private Button _selectShapeButton;
        private ComboBox _drawingRegionComboBox;
        private ComboBox _searchesComboBox;
        private Label label4;
        private ComboBox _titleBlockCellsComboBox;
        private CheckBox _synchWithPWcheckBox;
        private Label label6;
        private TextBox _frameScale;
        private Label label5;
        private CheckBox _localRegionCheckBox;
        private CheckBox _clipCheckBox;
        private CheckBox _noSearchesToggleButton;
        private CheckBox _createSheet_checkBox;
        private ToolTip toolTip1;
        private GroupBox groupBox2;
        /// <summary>
        /// Stays null until Load creates it, and SaveDialogSettings does nothing while it is null.
        /// </summary>
        private SettingsManager.UserSettingsManager uiManager = null;
        private System.ComponentModel.IContainer components = null;
        #endregion
        #endregion Private Declarations

        public AttachFrameDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is static, so every instance shares it. SelectShapeButtonClick records the position
        /// here, and RegionModelFilename and SetAttachFrameDialogGG move the dialog back to it. If
        /// neither has been called since startup, it is still (0,0).
        /// </summary>
        static Point dlgLocation = new Point() { X = 0, Y = 0 };
        private void AttachFrameDialogLoad(object sender, EventArgs e)
        {
            // The cache is cleared before UpdateSearchList reads the current user ID from it.
            Cache.Clear();
            this.Text = Globals.DIALOG_TITLE_ATTACH_FRAME;

            // With no search project, the saved-search list stays empty and the OK button and
            // search combo keep their designer state.
            if (ProjectWiseConfig.SearchProject != null)
            {
                UpdateSearchList();
            }

            // All three lists are filled before the settings are restored, and each loader selects
            // its first item.
            LoadFrameSizes(ProjectWiseConfig.DrawingFrameSizes, _frameSizeComboBox);

            LoadRegions(ProjectWiseConfig.DrawingTemplateRegions, _drawingRegionComboBox);

            LoadTitleBlockCells(ProjectWiseConfig.TitleBlockCells, _titleBlockCellsComboBox);
            uiManager = new UserSettingsManager("AttachFrame");

            SynchDialogFromSettings(uiManager);

            PWUtils.VerifyResolutionForAttachments(verbose: true);

            // This is only a warning; loading continues and the dialog stays usable.
            if (DgnHelper.GetActiveDesignFile().IsReadOnly)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Warning, "The file is ReadOnly. This command will not function properly.", "", OutputMessageAlert.Balloon);
            }
        }

        private void AttachFrameDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing is the only place in this file where settings are written automatically.
            SaveDialogSettings();                      
        }
        /// <summary>
        /// Clearing Items drops the current selection. LoadRegions then selects index 0, which
        /// raises SelectedIndexChanged and recomputes the scale for the new list. If the new list
        /// is null or empty, the combo is left empty. Select Shape is turned off while local
        /// regions are in use.
        /// </summary>
        private void LocalRegionCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (_localRegionCheckBox.Checked)
            {
                _drawingRegionComboBox.Items.Clear();
                LoadRegions(ProjectWiseConfig.LocalTemplateRegions, _drawingRegionComboBox);
                _selectShapeButton.Enabled = false;
            }
            else
            {
                _drawingRegionComboBox.Items.Clear();
                LoadRegions(ProjectWiseConfig.DrawingTemplateRegions, _drawingRegionComboBox);
                _selectShapeButton.Enabled = true;
            }
        }

        /// <summary>
        /// Appends items and does not clear; callers clear first. The combo is Sorted, so index 0
        /// is the alphabetically first region by its display text, not the first in the collection.
        /// On null or empty input, the combo's items, selection and enabled state are left
        /// untouched.
        /// </summary>
        private static void LoadRegions(ICollection<SearchRegion> regions, ComboBox comboBox)
        {
            if (regions == null)
            {
                return;
            }
            if (regions.Count == 0)
            {
                return;
            }
            foreach (SearchRegion region in regions)
            {
                comboBox.Items.Add(region);
            }
            // Setting the index raises SelectedIndexChanged, so the region-to-scale update runs
            // here.
            comboBox.SelectedIndex = 0;
            comboBox.Enabled = true;
        }

        /// <summary>
        /// Works like LoadRegions, but no selection handler is wired to the frame combo, so
        /// selecting index 0 has no side effect. UpdateFrameSizeAndScale only searches this combo
        /// once it is enabled here.
        /// </summary>
        private static void LoadFrameSizes(ICollection<FrameRegion> sizes, ComboBox comboBox)
        {
            if (sizes == null)
            {
                return;
            }
            if (sizes.Count == 0)
            {
                return;
            }
            foreach (FrameRegion size in sizes)
            {
                comboBox.Items.Add(size);
            }
            comboBox.SelectedIndex = 0;
            comboBox.Enabled = true;

        }

        /// <summary>
        /// Needs no empty check, because Split always returns at least one element and index 0
        /// therefore exists. For example, "TB_A1;TB_A3" gives two items, and the sorted combo shows
        /// TB_A1 first.
        /// </summary>
        private static void LoadTitleBlockCells(string cellsString, ComboBox comboBox)
        {
            if (cellsString == null)
            {
                return;
            }
            var cells = cellsString.Split(new[] { ';' });
            foreach (var cell in cells)
            {
                comboBox.Items.Add(cell);
            }
            comboBox.SelectedIndex = 0;
            comboBox.Enabled = true;

        }

        private void DrawingRegionComboBoxChanged(object sender, EventArgs e)
        {
            UpdateFrameSizeAndScale();
        }

        /// <summary>
        /// Resetting an empty box to "1000" raises TextChanged once more, but the text is no longer
        /// empty, so the recursion stops. A user who clears the field sees 1000 at once.
        /// </summary>
        private void FrameScaleTextChanged(object sender, EventArgs e)
        {
            if (_frameScale.Text.Length == 0)
                _frameScale.Text = "1000";
        }

        private void _noSearchesToggleButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSearchList();
        }

        /// <summary>
        /// Rebuilds the saved-search combo for the current No Searches state, keeps the earlier
        /// choice by name, and sets the OK button's state. It runs at Load and on every toggle of
        /// No Searches.
        /// </summary>
        void UpdateSearchList()
        {
            //Save the search - User is clicking checking/unchecking.
            String selSearchName = _searchesComboBox.Text;
            // This default is used only when nothing was selected before the rebuild, as on first
            // load.
            String defSearchName = ProjectWiseConfig.DefaultSearchForDiscipline;
            _searchesComboBox.Items.Clear();
            SavedSearches savedSearches = null;

            try
            {
                if (_noSearchesToggleButton.Checked)
                {
                    savedSearches = null;
                    _searchesComboBox.Enabled = false;
                    _previewResultsCheckBox.Enabled = false;
                }
                else
                {
                    var project = ProjectWiseConfig.SearchProject;
                    if (project != null)
                    {
                        savedSearches = project.SavedSearches;
                        if (savedSearches == null)
                        {
                            DgnHelper.ShowMessage(OutputMessagePriority.Warning, "No Saved Searches found", "", OutputMessageAlert.Balloon);
                        }
                    }
                }

                #region enable/disable
                // Setting Checked raises CheckedChanged, which re-enters this method whenever the
                // value actually changes. For example, an unchecked box with no saved searches is
                // forced to checked, and the nested call takes the checked branch. A null project
                // also lands here without any warning.
                if (savedSearches == null)
                {
                    _searchesComboBox.Enabled = false;
                    _noSearchesToggleButton.Checked = true;
                    _previewResultsCheckBox.Enabled = false;
                }
                else
                {
                    _searchesComboBox.Enabled = true;
                    _noSearchesToggleButton.Checked = false;
                    _previewResultsCheckBox.Enabled = true;
                }
                #endregion

                //Get user ID       
                int currUserID = Cache.GetCurrentPWUserID();

                if (!_noSearchesToggleButton.Checked)
                {
                    foreach (SavedSearch search in savedSearches)
                    {
                        // User ID 0 marks a search as global, shown to every user. Any other ID is
                        // listed only for its owner.
                        if (search.UserId == 0 || search.UserId == currUserID) //Global
                        {
                            _searchesComboBox.Items.Add(search);
                            // The name captured before Items.Clear restores the user's choice.
                            // Only an empty previous name falls back to the discipline default.
                            if (string.IsNullOrEmpty(selSearchName))
                            {
                                if (defSearchName == search.Name)
                                {
                                    _searchesComboBox.SelectedItem = search;
                                }
                            }
                            else if (selSearchName == search.Name)
                            {
                                _searchesComboBox.SelectedItem = search;
                            }
                        }
                    }
                }

                // OK is enabled when a search is selected, disabled when search mode is on but
                // nothing is listed, and otherwise enabled after selecting the first search. In No
                // Searches mode it is always enabled.
                if (_searchesComboBox.SelectedIndex != -1 && !(_noSearchesToggleButton.Checked))
                {
                    _okButton.Enabled = true;
                    return;
                }
                if (_searchesComboBox.Items.Count == 0 && !(_noSearchesToggleButton.Checked))
                {
                    _okButton.Enabled = false;
                    return;
                }
                if (_searchesComboBox.Items.Count > 0)
                {
                    _searchesComboBox.SelectedIndex = 0;
                }
                _okButton.Enabled = true;
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "UpdateSearchList: " + ex, "", OutputMessageAlert.None);
            }
        }

        /// <summary>
        /// The region's UOR points are appended to the caller-owned clipBoundary before the search
        /// runs, so the list may already hold them if the search then fails. The native bounding
        /// box corners are converted to latitude and longitude with the configured coordinate
        /// system, and the search runs over that box. Any exception, including a null selection,
        /// shows a message box and returns null, so callers must check for null.
        /// </summary>
        static List<Document> SearchWithRegion(SavedSearch search, ComboBox comboBox, List<Point2d> clipBoundary)
        {
            try
            {      
                SearchRegion region = (SearchRegion) comboBox.SelectedItem;
                clipBoundary.AddRange(region.UorPoints);
                var bottomLeft = region.NativeMUBoundingBox.BottomLeftVertex().ToLatLong(ProjectWiseConfig.CoordinateSystem);
                var topRight = region.NativeMUBoundingBox.TopRightVertex().ToLatLong(ProjectWiseConfig.CoordinateSystem);

                var documents = search.Execute(bottomLeft, topRight).ToList();

                return documents;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

 
        /// <summary>
        /// The attachment list is copied before looping, so Remove does not disturb enumeration of
        /// the live collection. Only the first attachment whose AttachName equals the document's
        /// AttachmentPath is removed, and then the active model is refreshed.
        /// </summary>
        private static void DetachDocument(Document document)
        {
            Bentley.Interop.MicroStationDGN.Application app = Utilities.ComApp;
            Attachments attachs = app.ActiveModelReference.Attachments;
            var attachList = attachs.Cast<Attachment>().ToList();
            foreach (Attachment attachment in attachList.Where(attachment => attachment.AttachName == document.AttachmentPath))
            {
                attachs.Remove(attachment);
                attachs.Refresh();
                app.ActiveModelReference.Refresh();
                break;
            }
        }

        /// <summary>
        /// Reading this property has side effects: it shows the dialog if hidden and moves it to
        /// the saved location. With no region selected, the cast yields null and the member access
        /// throws NullReferenceException.
        /// </summary>
        public string RegionModelFilename
        {
            get
            {
                if (!Visible)
                    Show();
                Location = dlgLocation;  
                return ((SearchRegion)_drawingRegionComboBox.SelectedItem).ModelFilename;
            }
        }

        /// <summary>
        /// Writing this shows the dialog at the saved location and selects the first region whose
        /// Group equals the value. When nothing matches, the user gets both a message box and a
        /// MicroStation message, and the selection stays unchanged. The explicit
        /// UpdateFrameSizeAndScale call covers reselecting the item already selected, which does
        /// not raise SelectedIndexChanged.
        /// </summary>
        public int SetAttachFrameDialogGG
        {
            set
            {
                if (!Visible)
                    Show();
                Location = dlgLocation;
                bool found = false;
                _drawingRegionComboBox.Enabled = true;
                foreach (Object regionEntry in _drawingRegionComboBox.Items)
                {
                    if (value == ((SearchRegion)regionEntry).Group)
                    {
                        _drawingRegionComboBox.SelectedItem = regionEntry;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    System.Windows.Forms.MessageBox.Show("Selected Shape is not a valid Drawing Region (defined in spatial shape file)", "Attatch Frame", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "Selected Shape is not a valid Drawing Region (defined in spatial shape file)", "", OutputMessageAlert.None);
                }
                else
                {
                    UpdateFrameSizeAndScale();
                }
            }
        }

        private void SelectShapeButtonClick(object sender, EventArgs e)
        {
            var app = Utilities.ComApp;

            // Starting the default command first ends whatever command was active before the
            // primitive starts.
            app.CommandState.StartDefaultCommand();
            dlgLocation = Location;
            Hide();

            // Originator carries this dialog's caption into the SelectShape primitive.
            var selectShape = new SelectShape { Originator = Text };
            app.CommandState.StartPrimitive(selectShape, false);
        }

        /// <summary>
        /// Turns the cell picker and the ProjectWise sync option on and off with the title block
        /// box.
        /// </summary>
        private void _addTitleBlock_CheckedChanged(object sender, EventArgs e)
        {
            if (_addTitleBlock.Checked)
            {
                _titleBlockCellsComboBox.Enabled = true;
                _synchWithPWcheckBox.Enabled = true;
            }
            else
            {
                _titleBlockCellsComboBox.Enabled = false;
                _synchWithPWcheckBox.Enabled = false;
            }
        }
        /// <summary>  
        /// Get the string between the two strings  
        /// </summary>  
        /// <param name="strSource">Source string</param>  
        /// <param name="strStart">Start string</param>  
        /// <param name="strEnd">End string</param>  
        /// <returns>Result</returns>  
        private static String GetBetween(String strSource, String strStart, String strEnd)
        {
            int Start = 0, End = -1;
            if (strSource.Contains(strStart))
            {
                // Searching starts at the first occurrence of strStart. For example, "North [A1
                // 1:500]" with "[" and "]" returns "A1 1:500".
                Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                if (strEnd != null && strEnd.Length > 0)
                { 
                    End = strSource.IndexOf(strEnd, Start);  
                }  
                // A missing or empty strEnd, or an end marker not found, takes the rest of the
                // string. For example, "[ISO] A1" with "]" and null returns " A1". A missing
                // strStart returns an empty string, and a null strSource throws.
                if (End < 0) { End = strSource.Length; }
                return strSource.Substring(Start, End - Start);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Splits the bracketed part of the region text and the configured format string on single
        /// spaces. Worked example with format "FORMAT 1:SCALE" and region "North [A1 1:500]":
        /// scalePrefix is "1:", SCALE is at index 1 and FORMAT at index 0, so the direction is -1.
        /// The selection token "1:500" gives scale "1:500" at index 1, and format becomes
        /// tokens[0], "A1". On any failure it posts an error and returns false, leaving the "?"
        /// defaults, so callers must check the return value.
        /// </summary>
        bool ExtractSizeAndScale(string inputText, out string format, out string scale, out string scalePrefix)
        {
            string formatSelection = GetBetween(inputText, "[", "]");
            string formatString = ProjectWiseConfig.DrawingStringFormat;
            string[] formatTokens = formatString.Split(' ');
            string[] selectionTokens = formatSelection.Split(' ');

            format = "?";
            scale = "?";
            scalePrefix = "";

            DgnHelper.ShowMessage(OutputMessagePriority.Information, " ", "", OutputMessageAlert.None);

            try
            {
                // The region must have at least as many words as the format string.
                if (selectionTokens.Length < formatTokens.Length)
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "Region text does not match format string: " + formatString, "", OutputMessageAlert.Balloon);
                    return false;
                }

                // Sanity check to make sure they defined a format properly that will work for us
                if (!formatString.Contains("FORMAT") || !formatString.Contains("SCALE"))
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "Format string must contain SCALE and FORMAT: " + formatString, "", OutputMessageAlert.Balloon);
                    return false;
                }
                //We need to get only the index of SCALE and FORMAT to be sure. 
                int indexSCALE = 0; 
                int indexOFSize = 0;
                int sizeIndexDirection = 0;
                // If several tokens contain SCALE, the last one wins. A token containing both
                // SCALE and FORMAT counts only as SCALE, leaving the FORMAT index at 0.
                for (int i = 0; i < formatTokens.Length; i++)
                {
                    if (formatTokens[i].Contains("SCALE"))
                    {
                        scalePrefix = (formatTokens[i]).Substring(0, formatTokens[i].IndexOf("SCALE"));
                        indexSCALE = i;
                    }
                    else if (formatTokens[i].Contains("FORMAT"))
                        indexOFSize = i;
                }
                // The size word must sit right next to the scale word: just before it when SCALE
                // follows FORMAT in the format string, and just after it otherwise, including when
                // both indexes are equal.
                sizeIndexDirection = (indexSCALE > indexOFSize) ? -1 : 1;
                // Use scale prefix '1:' to determine scale
                if (scalePrefix.Length > 0)
                {
                    for (int i = 0; i < selectionTokens.Length; i++)
                    {
                        // A token must be longer than the prefix, so a bare "1:" is not taken. The
                        // last matching token wins, and its real position replaces the
                        // format-string index, so extra words in the region text still line up.
                        if ((selectionTokens[i].Length > scalePrefix.Length) && (selectionTokens[i].Substring(0, scalePrefix.Length) == scalePrefix))
                        {
                            scale = selectionTokens[i].Trim();
                            indexSCALE = i; // use this for size index adjustment
                        }
                    }
                    if (scale.Equals("?"))
                    {
                        DgnHelper.ShowMessage(OutputMessagePriority.Error, "Selected region does not contain scale prefix [" + scalePrefix + "]: " + inputText, "", OutputMessageAlert.Balloon);
                        return false;
                    }
                }
                else
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "Format string must contain scale prefix (1:SCALE): " + formatString, "", OutputMessageAlert.Balloon);
                    return false;
                }

                // This keeps both the scale index and the neighbouring size index inside the
                // selection tokens before they are read.
                if ((indexSCALE < 0 || indexSCALE >= selectionTokens.Length || ((indexSCALE + sizeIndexDirection) < 0)) || ((indexSCALE + sizeIndexDirection) >= selectionTokens.Length))
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "Region text does not match format string." + Environment.NewLine + formatString + " : " + formatSelection, "", OutputMessageAlert.Balloon);
                    return false;
                }

                scale = selectionTokens[indexSCALE].Trim();
                format = selectionTokens[indexSCALE + sizeIndexDirection].Trim();

                string scaleFactorString = scale.Substring(scalePrefix.Length); // portion after 1:
                int scaleFactor = 1;
                // The number is parsed only to validate it and is then discarded. For example,
                // "1:500" passes, while "1:1/2" fails.
                if (!int.TryParse(scaleFactorString, out scaleFactor))
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "Cannot get scale factor from scale item: " + scale, "", OutputMessageAlert.Balloon);
                    return false;
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "ExtractSizeAndScale: " + ex.Message, "", OutputMessageAlert.Balloon);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the frame scale text and the frame combo selection change. On a parse failure
        /// neither is touched.
        /// </summary>
        private void UpdateFrameSizeAndScale()
        {

            string format;
            string scale;
            string scalePrefix;
            if (!ExtractSizeAndScale(_drawingRegionComboBox.Text, out format, out scale, out scalePrefix))
            {
                return;
            }

            // "1:500" with prefix "1:" gives "500". This is never empty, because the scale token
            // is longer than the prefix.
            string scaleOnly = scale.Substring(scalePrefix.Length); // portion after 1:

            _frameScale.Text = scaleOnly;

            // The frame combo is searched only once LoadFrameSizes has enabled it.
            if (_frameSizeComboBox.Enabled && _frameSizeComboBox.Visible)
            {
                Object origSelectedFormat = _frameSizeComboBox.SelectedItem;
                var found = false;
                if (format.Length > 0)
                {
                    foreach (var frmt in _frameSizeComboBox.Items)
                    {
                        // The frame text after the first "]" is compared with the parsed size. For
                        // example, "[ISO] A1" gives "A1". If several frames match, the last one is
                        // selected.
                        var splFormat = GetBetween(((FrameRegion)frmt).Text,"]",null).Trim();
                        if (format.Equals(splFormat))
                        {
                            origSelectedFormat = frmt;
                            found = true;
                        }
                    }
                }

                if (found)
                {
                    _frameSizeComboBox.SelectedItem = origSelectedFormat;
                }
                else
                {
                    // When no frame matches, the previous frame selection is kept and only a
                    // warning is shown.
                    DgnHelper.ShowMessage(OutputMessagePriority.Warning, "Could not find paper size [" + format + "] using format: " + ProjectWiseConfig.DrawingStringFormat, "", OutputMessageAlert.Balloon);
                }
            }
        }

        /// <summary>  
        /// Creates sheet model
        /// </summary>  
        /// <param name="masterOrigin">masterOrigin</param>  
        /// <param name="rotAngle">rotAngle</param> 
        /// <param name="format">format</param> 
        /// <param name="paperSize">paperSize</param> 
        /// <param name="scale">scale</param>  
        /// <returns>No return value</returns>  
        private void CreateSheetModel(Point3d masterOrigin, double rotAngle, string format, DRange2d paperSize, double scale)
        {

            // The master origin is flattened to Z = 0 before the attachment.
            var masterOriginInDGN = new DPoint3d() { X = masterOrigin.X, Y = masterOrigin.Y, Z = 0.0 };

            DPoint3d attachmentOrg = new DPoint3d() { X = 0.0, Y = 0.0, Z = 0.0 };
            // rotAngle is in radians and rotates about the Z axis.
            DMatrix3d attachmentAngle = DMatrix3d.XYRotation(Angle.FromRadians(rotAngle));

            // For example, "A1" becomes "ISO A1", so the new sheet model is named "ISO A1 Sheet".
            format = "ISO " + format; // set up for ISO

            // Create a new sheet model
            DgnModel newModel = DgnHelper.CreateSheetModel(format + " Sheet", format, paperSize, scale, true);

            // Attach the design file model to the sheet model
            DgnHelper.AttachModel(newModel, DgnHelper.GetActiveModel().ModelName, attachmentOrg, masterOriginInDGN, attachmentAngle, 2);
        }

      
        /// <summary>
        /// Public so the settings can be saved outside the close event. It does nothing before Load
        /// has created uiManager.
        /// </summary>
        public void SaveDialogSettings()
        {
            if (uiManager != null)
            {
                SynchSettingsFromDialog(uiManager);
                uiManager.Save();
            }          
        }

        /// <summary>
        /// Combo values are restored by key. Items were loaded beforehand, so restored selections
        /// can raise their change handlers, such as the region-to-scale update. The local regions
        /// box comes before the region, since it picks the list the region is found in.
        /// </summary>
        private void SynchDialogFromSettings(UserSettingsManager mgr)
        {
            if (uiManager != null)
            {
                UserInterface ui = uiManager.UI;
                System.Diagnostics.Debug.Assert(ui != null, "SynchDialogFromSettings UI is null");

                // The search combo is restored before No Searches. A changed checkbox then re-runs
                // UpdateSearchList, which reselects the restored name from the combo text.
                ui.SynchComboBoxFromSettings(KeyComboSavedSearch, _searchesComboBox, null, null);
                ui.SynchCheckBoxFromSettings(KeyCheckNoSavedSearch, _noSearchesToggleButton, SectionCheckOptions);
                ui.SynchCheckBoxFromSettings(KeyCheckUseLocalRegions, _localRegionCheckBox, SectionCheckOptions);  
                ui.SynchComboBoxFromSettings(KeyComboRegion, _drawingRegionComboBox, null, null);  
                // Restoring the region recomputes the scale and frame. The frame and scale
                // restored next then override those computed values with the saved ones. An empty
                // saved scale becomes 1000 through FrameScaleTextChanged.
                ui.SynchComboBoxFromSettings(KeyComboFrame, _frameSizeComboBox, null, null);
                ui.SynchTextBoxFromSettings(KeyTextScale, _frameScale, null);
                // Handlers fire only on a change. A saved unchecked state disables the cell combo,
                // while a saved checked state leaves the combo as LoadTitleBlockCells left it,
                // which is disabled if no cells were configured.
                ui.SynchCheckBoxFromSettings(KeyCheckUseTitleBlock, _addTitleBlock, SectionCheckOptions);
                ui.SynchCheckBoxFromSettings(KeyCheckSynchWithPW, _synchWithPWcheckBox, SectionCheckOptions);
                ui.SynchComboBoxFromSettings(KeyComboTitleblockCell, _titleBlockCellsComboBox, null, null);

                ui.SynchCheckBoxFromSettings(KeyCheckPreviewResult, _previewResultsCheckBox, SectionCheckOptions);
                ui.SynchCheckBoxFromSettings(KeyCheckClip, _clipCheckBox, SectionCheckOptions);
                ui.SynchCheckBoxFromSettings(KeyCheckCreateSheet, _createSheet_checkBox, SectionCheckOptions);

            }
        }

        /// <summary>
        /// Writes the same keys and sections that SynchDialogFromSettings reads, so each control
        /// round-trips. The two lists must be kept in step when a control is added.
        /// </summary>
        private void SynchSettingsFromDialog(UserSettingsManager mgr)
        {
            if (uiManager != null)
            {
                UserInterface ui = uiManager.UI;
                System.Diagnostics.Debug.Assert(ui != null, "SynchDialogFromSettings UI is null");

                ui.SynchSettingsFromComboBox(KeyComboSavedSearch, _searchesComboBox, null);
                ui.SynchSettingsFromCheckBox(KeyCheckNoSavedSearch, _noSearchesToggleButton, SectionCheckOptions);
                ui.SynchSettingsFromComboBox(KeyComboRegion, _drawingRegionComboBox, null);     
                ui.SynchSettingsFromCheckBox(KeyCheckUseLocalRegions, _localRegionCheckBox, SectionCheckOptions);
                ui.SynchSettingsFromComboBox(KeyComboFrame, _frameSizeComboBox, null);     
                ui.SynchSettingsFromTextBox(KeyTextScale, _frameScale, null);
                ui.SynchSettingsFromCheckBox(KeyCheckUseTitleBlock, _addTitleBlock, SectionCheckOptions);
                ui.SynchSettingsFromCheckBox(KeyCheckSynchWithPW, _synchWithPWcheckBox, SectionCheckOptions);
                ui.SynchSettingsFromComboBox(KeyComboTitleblockCell, _titleBlockCellsComboBox, null);

                ui.SynchSettingsFromCheckBox(KeyCheckPreviewResult, _previewResultsCheckBox, SectionCheckOptions);
                ui.SynchSettingsFromCheckBox(KeyCheckClip, _clipCheckBox, SectionCheckOptions);
                ui.SynchSettingsFromCheckBox(KeyCheckCreateSheet, _createSheet_checkBox, SectionCheckOptions);

            }
        }

        /// <summary>
        /// Returns the X width spanned by the cell's sub-elements, skipping tag elements so
        /// attribute text does not widen the result. If the cell has no non-tag element, the result
        /// is double.MinValue minus double.MaxValue, which is negative infinity.
        /// </summary>
        private double ReCalculateVisibleCellRange(CellElement cellElement)
        {
            ElementEnumerator eEnum = cellElement.GetSubElements();
            double lowX = double.MaxValue;
            double highX = double.MinValue;
            while (eEnum.MoveNext())
            {
                if (eEnum.Current.Type != MsdElementType.msdElementTypeTag)
                {
                    if (eEnum.Current.Range.Low.X < lowX)
                        lowX = eEnum.Current.Range.Low.X;
                    if (eEnum.Current.Range.High.X > highX)
                        highX = eEnum.Current.Range.High.X;
                }
            }
            return highX - lowX;
        }

        #region Control Section

        /// <summary>
        /// Disposes the designer container, which owns the tooltip, before disposing the form.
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
        /// Builds and wires the controls. The three lists are sorted, so index 0 is the
        /// alphabetical first. The region, frame and cell combos start disabled until their loaders
        /// enable them, the scale starts at 1000, and most option boxes start checked.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttachFrameDialog));
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this._localRegionCheckBox = new System.Windows.Forms.CheckBox();
            this._selectShapeButton = new System.Windows.Forms.Button();
            this._drawingRegionComboBox = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this._frameScale = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this._synchWithPWcheckBox = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this._titleBlockCellsComboBox = new System.Windows.Forms.ComboBox();
            this._addTitleBlock = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this._frameSizeComboBox = new System.Windows.Forms.ComboBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this._noSearchesToggleButton = new System.Windows.Forms.CheckBox();
            this._searchesComboBox = new System.Windows.Forms.ComboBox();
            this._previewResultsCheckBox = new System.Windows.Forms.CheckBox();
            this._okButton = new System.Windows.Forms.Button();
            this._clipCheckBox = new System.Windows.Forms.CheckBox();
            this._createSheet_checkBox = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this._localRegionCheckBox);
            this.groupBox3.Controls.Add(this._selectShapeButton);
            this.groupBox3.Controls.Add(this._drawingRegionComboBox);
            this.groupBox3.Location = new System.Drawing.Point(9, 92);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(398, 76);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = " Region ";
            // 
            // _localRegionCheckBox
            // 
            this._localRegionCheckBox.AutoSize = true;
            this._localRegionCheckBox.Location = new System.Drawing.Point(9, 45);
            this._localRegionCheckBox.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this._localRegionCheckBox.Name = "_localRegionCheckBox";
            this._localRegionCheckBox.Size = new System.Drawing.Size(107, 17);
            this._localRegionCheckBox.TabIndex = 9;
            this._localRegionCheckBox.Text = "Use local regions";
            this.toolTip1.SetToolTip(this._localRegionCheckBox, "Use regions from the active model");
            this._localRegionCheckBox.UseVisualStyleBackColor = true;
            this._localRegionCheckBox.CheckedChanged += new System.EventHandler(this.LocalRegionCheckBoxCheckedChanged);
            // 
            // _selectShapeButton
            // 
            this._selectShapeButton.Location = new System.Drawing.Point(300, 45);
            this._selectShapeButton.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this._selectShapeButton.Name = "_selectShapeButton";
            this._selectShapeButton.Size = new System.Drawing.Size(86, 22);
            this._selectShapeButton.TabIndex = 7;
            this._selectShapeButton.Text = "Select Shape";
            this.toolTip1.SetToolTip(this._selectShapeButton, "Select Drawing Region manually");
            this._selectShapeButton.UseVisualStyleBackColor = true;
            this._selectShapeButton.Click += new System.EventHandler(this.SelectShapeButtonClick);
            // 
            // _drawingRegionComboBox
            // 
            this._drawingRegionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._drawingRegionComboBox.Enabled = false;
            this._drawingRegionComboBox.FormattingEnabled = true;
            this._drawingRegionComboBox.Location = new System.Drawing.Point(9, 19);
            this._drawingRegionComboBox.Name = "_drawingRegionComboBox";
            this._drawingRegionComboBox.Size = new System.Drawing.Size(377, 21);
            this._drawingRegionComboBox.Sorted = true;
            this._drawingRegionComboBox.TabIndex = 5;
            this.toolTip1.SetToolTip(this._drawingRegionComboBox, "Select a named Region");
            this._drawingRegionComboBox.SelectedIndexChanged += new System.EventHandler(this.DrawingRegionComboBoxChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this._frameScale);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this._synchWithPWcheckBox);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this._titleBlockCellsComboBox);
            this.groupBox1.Controls.Add(this._addTitleBlock);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._frameSizeComboBox);
            this.groupBox1.Location = new System.Drawing.Point(9, 174);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(398, 113);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = " Frame ";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(52, 48);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(16, 13);
            this.label6.TabIndex = 26;
            this.label6.Text = "1:";
            // 
            // _frameScale
            // 
            this._frameScale.Location = new System.Drawing.Point(72, 45);
            this._frameScale.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this._frameScale.Name = "_frameScale";
            this._frameScale.Size = new System.Drawing.Size(49, 20);
            this._frameScale.TabIndex = 25;
            this._frameScale.Text = "1000";
            this._frameScale.TextChanged += new System.EventHandler(this.FrameScaleTextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 48);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(34, 13);
            this.label5.TabIndex = 24;
            this.label5.Text = "Scale";
            // 
            // _synchWithPWcheckBox
            // 
            this._synchWithPWcheckBox.AutoSize = true;
            this._synchWithPWcheckBox.Checked = true;
            this._synchWithPWcheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._synchWithPWcheckBox.Location = new System.Drawing.Point(8, 92);
            this._synchWithPWcheckBox.Name = "_synchWithPWcheckBox";
            this._synchWithPWcheckBox.Size = new System.Drawing.Size(167, 17);
            this._synchWithPWcheckBox.TabIndex = 23;
            this._synchWithPWcheckBox.Text = "Synchronize from ProjectWise";
            this._synchWithPWcheckBox.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(133, 69);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 13);
            this.label4.TabIndex = 22;
            this.label4.Text = "Select Cell:";
            // 
            // _titleBlockCellsComboBox
            // 
            this._titleBlockCellsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._titleBlockCellsComboBox.Enabled = false;
            this._titleBlockCellsComboBox.FormattingEnabled = true;
            this._titleBlockCellsComboBox.Location = new System.Drawing.Point(200, 66);
            this._titleBlockCellsComboBox.Name = "_titleBlockCellsComboBox";
            this._titleBlockCellsComboBox.Size = new System.Drawing.Size(188, 21);
            this._titleBlockCellsComboBox.Sorted = true;
            this._titleBlockCellsComboBox.TabIndex = 21;
            // 
            // _addTitleBlock
            // 
            this._addTitleBlock.AutoSize = true;
            this._addTitleBlock.Checked = true;
            this._addTitleBlock.CheckState = System.Windows.Forms.CheckState.Checked;
            this._addTitleBlock.Location = new System.Drawing.Point(8, 68);
            this._addTitleBlock.Name = "_addTitleBlock";
            this._addTitleBlock.Size = new System.Drawing.Size(93, 17);
            this._addTitleBlock.TabIndex = 20;
            this._addTitleBlock.Text = "Add title block";
            this._addTitleBlock.UseVisualStyleBackColor = true;
            this._addTitleBlock.CheckedChanged += new System.EventHandler(this._addTitleBlock_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 22);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Select Size:";
            // 
            // _frameSizeComboBox
            // 
            this._frameSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._frameSizeComboBox.Enabled = false;
            this._frameSizeComboBox.FormattingEnabled = true;
            this._frameSizeComboBox.Location = new System.Drawing.Point(72, 20);
            this._frameSizeComboBox.Name = "_frameSizeComboBox";
            this._frameSizeComboBox.Size = new System.Drawing.Size(316, 21);
            this._frameSizeComboBox.Sorted = true;
            this._frameSizeComboBox.TabIndex = 5;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this._noSearchesToggleButton);
            this.groupBox4.Controls.Add(this._searchesComboBox);
            this.groupBox4.Location = new System.Drawing.Point(9, 12);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(399, 74);
            this.groupBox4.TabIndex = 16;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = " Saved Searches ";
            // 
            // _noSearchesToggleButton
            // 
            this._noSearchesToggleButton.AutoSize = true;
            this._noSearchesToggleButton.Location = new System.Drawing.Point(9, 51);
            this._noSearchesToggleButton.Name = "_noSearchesToggleButton";
            this._noSearchesToggleButton.Size = new System.Drawing.Size(88, 17);
            this._noSearchesToggleButton.TabIndex = 8;
            this._noSearchesToggleButton.Text = "No Searches";
            this.toolTip1.SetToolTip(this._noSearchesToggleButton, "Only Drawing frame will be attached if checked");
            this._noSearchesToggleButton.UseVisualStyleBackColor = true;
            this._noSearchesToggleButton.CheckedChanged += new System.EventHandler(this._noSearchesToggleButton_CheckedChanged);
            // 
            // _searchesComboBox
            // 
            this._searchesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._searchesComboBox.FormattingEnabled = true;
            this._searchesComboBox.Location = new System.Drawing.Point(9, 19);
            this._searchesComboBox.Name = "_searchesComboBox";
            this._searchesComboBox.Size = new System.Drawing.Size(379, 21);
            this._searchesComboBox.Sorted = true;
            this._searchesComboBox.TabIndex = 5;
            this.toolTip1.SetToolTip(this._searchesComboBox, "Select ducumets from a Saved Search");
            // 
            // _previewResultsCheckBox
            // 
            this._previewResultsCheckBox.AutoSize = true;
            this._previewResultsCheckBox.Checked = true;
            this._previewResultsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._previewResultsCheckBox.Location = new System.Drawing.Point(8, 19);
            this._previewResultsCheckBox.Name = "_previewResultsCheckBox";
            this._previewResultsCheckBox.Size = new System.Drawing.Size(102, 17);
            this._previewResultsCheckBox.TabIndex = 18;
            this._previewResultsCheckBox.Text = "Preview Results";
            this._previewResultsCheckBox.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            this._okButton.Location = new System.Drawing.Point(293, 346);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(114, 41);
            this._okButton.TabIndex = 17;
            this._okButton.Text = "Ok";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // _clipCheckBox
            // 
            this._clipCheckBox.AutoSize = true;
            this._clipCheckBox.Checked = true;
            this._clipCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._clipCheckBox.Location = new System.Drawing.Point(8, 42);
            this._clipCheckBox.Name = "_clipCheckBox";
            this._clipCheckBox.Size = new System.Drawing.Size(134, 17);
            this._clipCheckBox.TabIndex = 19;
            this._clipCheckBox.Text = "Clip existing references";
            this._clipCheckBox.UseVisualStyleBackColor = true;
            // 
            // _createSheet_checkBox
            // 
            this._createSheet_checkBox.AutoSize = true;
            this._createSheet_checkBox.Checked = true;
            this._createSheet_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._createSheet_checkBox.Location = new System.Drawing.Point(8, 66);
            this._createSheet_checkBox.Name = "_createSheet_checkBox";
            this._createSheet_checkBox.Size = new System.Drawing.Size(120, 17);
            this._createSheet_checkBox.TabIndex = 20;
            this._createSheet_checkBox.Text = "Create Sheet Model";
            this._createSheet_checkBox.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this._createSheet_checkBox);
            this.groupBox2.Controls.Add(this._clipCheckBox);
            this.groupBox2.Controls.Add(this._previewResultsCheckBox);
            this.groupBox2.Location = new System.Drawing.Point(9, 293);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(164, 95);
            this.groupBox2.TabIndex = 21;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Options";
            // 
            // AttachFrameDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(422, 400);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AttachFrameDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Attach Frame";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AttachFrameDialog_FormClosed);
            this.Load += new System.EventHandler(this.AttachFrameDialogLoad);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
