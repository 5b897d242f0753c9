/*
 * Runs an interactive MicroStation primitive command that lets the user pick a shape element and
 * passes that shape's graphic group number to the dialog named by Originator. The first data point
 * locates a shape, highlights it and records its graphic group and design file name. The next data
 * point accepts it: the highlight is cleared and the group is written to the dialog matching
 * Originator. The group becomes -1 when the shape's file differs from the region model file that
 * dialog holds. Reset abandons the pick and returns to the default command.
 */
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.WinForms;
using Bentley.MstnPlatformNET;

namespace PW_ZALLERA
{
    internal class SelectShape : IPrimitiveCommandEvents
    {
        /// <summary>
        /// False until a shape has been located; it switches DataPoint from locating to accepting.
        /// </summary>
        bool accepted = false;
        /// <summary>
        /// Starts at -1; the same value is passed on when the shape comes from a different file
        /// than the dialog expects.
        /// </summary>
        int graphicGroupNo = -1;

        /// <summary>
        /// Must match one of the Globals dialog titles, or an accepted pick writes to no dialog.
        /// </summary>
        string originatorForm = "";
        string shapeModelFileName = "";

        public string Originator
        {
            set
            {
                originatorForm = value;
            }
        }

        public void Start()
        {
            Application app = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;
            app.ShowCommand("Select Regions");
            app.ShowPrompt("Selecte a Shape Element");
            app.CommandState.SetLocateCursor();
            app.CommandState.EnableAccuSnap();
        }

        public void DataPoint(ref Point3d point, View view)
        {
            if (accepted)
            {
                // Takes the element located on the first click so its highlight can be cleared
                // before the command ends.
                Element element = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CommandState.GetLocatedElement(false);
                element.IsHighlighted = false;
                if (originatorForm == Globals.DIALOG_TITLE_ATTACH_MODELS)
                {
                    AttachmentSelectionDialog attachmentSelectionDialog = new AttachmentSelectionDialog();
                    // Compares the design file name of the picked shape with the file name the
                    // model-region dialog holds.
                    if (shapeModelFileName != attachmentSelectionDialog.modRegionModelFilename)
                    {
                        graphicGroupNo = -1;
                    }
                    // The group number is written through a new instance of the dialog class.
                    attachmentSelectionDialog.setAttachmentSelectionDialogModGG = graphicGroupNo;
                }

                if (originatorForm == Globals.DIALOG_TITLE_ATTACH_DRAWINGS)
                {
                    AttachmentSelectionDialog attachmentSelectionDialog = new AttachmentSelectionDialog();
                    if (shapeModelFileName != attachmentSelectionDialog.drwRegionModelFilename)
                    {
                        graphicGroupNo = -1;
                    }
                    attachmentSelectionDialog.setAttachmentSelectionDialogDrwGG = graphicGroupNo;
                }

                if (originatorForm == Globals.DIALOG_TITLE_CLIP_MODELS)
                {
                    ClippingDialog clippingDialog = new ClippingDialog();
                    if (shapeModelFileName != clippingDialog.modRegionModelFilename)
                    {
                        graphicGroupNo = -1;
                    }
                    clippingDialog.setClippDlgModGG = graphicGroupNo;
                }

                if (originatorForm == Globals.DIALOG_TITLE_CLIP_DRAWINGS)
                {
                    ClippingDialog clippingDialog = new ClippingDialog();
                    if (shapeModelFileName != clippingDialog.drwRegionModelFilename)
                    {
                        graphicGroupNo = -1;
                    }
                    clippingDialog.setClippDlgDrwGG = graphicGroupNo;
                }

                if (originatorForm == Globals.DIALOG_TITLE_ATTACH_FRAME)
                {
                    AttachFrameDialog attachFrameDialog = new AttachFrameDialog();
                    if (shapeModelFileName != attachFrameDialog.RegionModelFilename)
                    {
                        graphicGroupNo = -1;
                    }
                    attachFrameDialog.SetAttachFrameDialogGG = graphicGroupNo;
                }
                // Ending the command here means the locate branch below never runs again, because
                // accepted stays true.
                Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CommandState.StartDefaultCommand();
            }

            if (!accepted)
            {
                Application app = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;
                Element element = app.CommandState.LocateElement(ref point, view, true);
                if (element != null)
                {
                    // Non-shape elements are ignored, so the user keeps clicking until a shape is
                    // located.
                    if (element.IsShapeElement())
                    {
                        accepted = true;
                        element.IsHighlighted = true;
                        graphicGroupNo = element.GraphicGroup;
                        // The design file name is stored so the accepting click can compare it
                        // with the dialog's region model file.
                        shapeModelFileName = element.ModelReference.DesignFile.Name;
                        app.ShowPrompt("Accept selected Shape");
                    }
                }
            }
        }

        public void Dynamics(ref Point3d point, View view, MsdDrawingMode drawMode)
        {
            //Do nothing
        }

        public void Reset()
        {
            // Leaves the pick without writing anything to a dialog.
            Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {
            //Do nothing
        }

        public void Keyin(string keyin)
        {
            //Do nothing
        }
    }
}
