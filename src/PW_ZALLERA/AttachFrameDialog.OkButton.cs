/*
 * Checks the dialog's choices, then changes the active model in a fixed order through the COM
 * application object. The frame goes in first, then the filtered search results, then clipping,
 * the title block cell and the sheet model, each after the frame running only when its option is
 * set. The region's text origin and Z rotation anchor all the placed pieces. A return after the
 * frame is attached leaves the frame in the model and the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.Services.Core.PW;
using MessageBox = System.Windows.Forms.MessageBox;

namespace PW_ZALLERA
{
    internal partial class AttachFrameDialog
    {
        /// <summary>
        /// Attaches the frame at the selected region, then the saved search's references, clips
        /// the existing references to the region, adds the title block and creates the sheet
        /// model. Anything missing, a failed search or a cancelled preview leaves the dialog open.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            // as gives null when nothing is selected, which the checks below turn into a message.
            var region = _drawingRegionComboBox.SelectedItem as SearchRegion;
            var frame = _frameSizeComboBox.SelectedItem as FrameRegion;
            int scale;
            if (region == null)
            {
                MessageBox.Show(@"Select a Region!");
                return;
            }
            if (frame == null)
            {
                MessageBox.Show(@"Select a Frame size!");
                return;
            }
            // Only whole numbers parse: 50 passes, while 50.5 or an empty box shows the message.
            if (!int.TryParse(_frameScale.Text, out scale))
            {
                MessageBox.Show(@"The Scale must be a whole number!");
                return;
            }
            // A search is required only while the no-searches toggle is off, and only an empty
            // combo text counts as missing.
            if (!_noSearchesToggleButton.Checked && _searchesComboBox.Text == "")
            {
                MessageBox.Show(@"Select a Saved Search!");
                return;
            }

            Bentley.Interop.MicroStationDGN.Application app = Utilities.ComApp;

            // The frame is placed at the region's text, turned as the text is.
            Point3d masterOrigin = region.TextOrigin;
            Matrix3d rotation = region.TextRotation;
            double angle = 0.0;
            // Reads the rotation about Z of the region's text into angle, which later turns the
            // title block and the sheet model.
            app.Matrix3dIsXYRotation(ref rotation, ref angle);

            // A new frame replaces the one attached before.
            Document frameTemplate = ProjectWiseConfig.FrameTemplate;
            DetachDocument(frameTemplate);
            // The frame is attached before the search results so it can be removed from them and
            // told apart from them when clipping.
            new List<Document> { frameTemplate }.AttachFrameAsReferences(masterOrigin, frame.TextOrigin, rotation, frame.UorPoints, scale);

            if (!_noSearchesToggleButton.Checked)
            {
                var search = (SavedSearch)_searchesComboBox.SelectedItem;
                List<Document> documentList;

                // The setting is compared ignoring case, so True and TRUE also take the region
                // search; any other value uses the range filter.
                if (ProjectWiseConfig.UsePwSpatialRegions.ToLower() == "true")
                {
                    // A null list ends the handler with the frame already attached and the dialog
                    // still open.
                    documentList = SearchWithRegion(search, _drawingRegionComboBox, new List<Point2d>());
                    if (documentList == null)
                        return;
                }
                else
                {
                    // Only the XY extent of the region counts.
                    Range3d range = region.ShapeRange;
                    range.Low.Z = 0.0;
                    range.High.Z = 0.0;
                    // The search runs without the region, and the list is then cut by the
                    // flattened range and the region's resolution.
                    documentList = search.Execute().ToList();
                    documentList.FilterOutDocumentsByRegion(range, region.Resolution);
                }

                documentList.FilterOutCurrentDocument();
                documentList.FilterOutModelAndDrawingTemplates();
                documentList.FilterOutiModelAndOverlayFiles();
                // Dropping the template keeps the frame from being attached a second time as an
                // ordinary reference.
                documentList.Remove(frameTemplate);
                DgnHelper.ShowMessage(OutputMessagePriority.Debug, "After document filters: " + documentList.Count + " files", "", OutputMessageAlert.None);

                // The filters run before the preview so it lists only the files still to be
                // attached; Cancel returns with the frame left in place.
                if (_previewResultsCheckBox.Checked)
                {
                    using (var preview = new AttachmentPreviewDialog { DocumentList = documentList })
                    if (preview.ShowDialog(this) == DialogResult.Cancel)
                        return;
                }

                // Files already referenced are removed only after the preview, so the preview can
                // list them even though they are not attached again.
                documentList.FilterOutExistingAttachments();
                documentList.AttachAsReferences();
            }

            // Every reference but the frame is clipped to the region outline.
            if (_clipCheckBox.Checked)
            {
                foreach (Attachment attachment in app.ActiveModelReference.Attachments.Cast<Attachment>().ToList())
                {
                    // The frame is told apart by its attach name matching the template's
                    // attachment path, so every other reference, earlier ones included, is
                    // clipped.
                    if (attachment.AttachName != frameTemplate.AttachmentPath)
                        attachment.Clip(region.UorPoints);
                }
            }

            if (_addTitleBlock.Checked && frame.ValidTitleBlockOrigin)
            {
                // The cell is scaled as the frame, its visible right edge is put on the title block
                // origin carried over from the frame template, and it is turned with the frame.
                Point3d zero = new Point3d() { X = 0, Y = 0, Z = 0 };
                CellElement titleBlock = app.CreateCellElement3(_titleBlockCellsComboBox.Text, ref zero, true);
                titleBlock.ScaleAll(ref zero, scale, scale, scale);
                double width = ReCalculateVisibleCellRange(titleBlock);
                // With master origin (1000, 2000), title block origin (10, 5), frame text origin
                // (2, 1), scale 100 and width 300, X is 1000 + 8 * 100 - 300 = 1500 and Y is 2000
                // + 4 * 100 = 2400.
                Point3d offset = new Point3d()
                {
                    X = masterOrigin.X + (frame.TitleBlockOrigin.X - frame.TextOrigin.X) * scale - width,
                    Y = masterOrigin.Y + (frame.TitleBlockOrigin.Y - frame.TextOrigin.Y) * scale,
                    Z = 0
                };
                titleBlock.Move(ref offset);
                // Rotation comes last, so the placed cell turns about the region's text point by
                // the same angle as the frame.
                titleBlock.Rotate(ref masterOrigin, 0, 0, angle);

                Document currentDocument = ProjectWiseConfig.CurrentDocument;
                // Only tags named Name, FileName, Description or Version take values from the
                // current document; other tags keep theirs.
                if (_synchWithPWcheckBox.Checked && currentDocument != null)
                {
                    ElementEnumerator subElements = titleBlock.GetSubElements();
                    while (subElements.MoveNext())
                    {
                        if (subElements.Current.Type != MsdElementType.msdElementTypeTag)
                            continue;
                        TagElement tag = subElements.Current.AsTagElement();
                        switch (tag.TagDefinitionName)
                        {
                            case "Name": tag.Value = currentDocument.Name; break;
                            case "FileName": tag.Value = currentDocument.FileName; break;
                            case "Description": tag.Value = currentDocument.DocDescr; break;
                            case "Version": tag.Value = currentDocument.DocVersion; break;
                        }
                    }
                }
                // The cell is added only after its tags are set.
                app.ActiveModelReference.AddElement(titleBlock);
            }

            if (_createSheet_checkBox.Checked)
            {
                CreateSheetModel(masterOrigin, angle, frame.FormatName, frame.NativeMUBoundingBox.Range(), scale);
            }

            app.ActiveModelReference.Attachments.Refresh();
            app.RedrawAllViews(MsdDrawingMode.msdDrawingModeNormal);

            // The dialog closes only when every step has run.
            Close();
        }
    }
}
