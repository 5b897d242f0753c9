/*
 * Static key-in handlers, each taking the unparsed key-in text, which most of them ignore. They
 * open the add-in's dialogs, either modally with ShowDialog or modelessly with Show. They also
 * attach or detach the model and drawing template documents from ProjectWiseConfig on the active
 * model, or run key-ins and VBA macros. Every attach or detach path works on the COM application's
 * active model attachments and refreshes them afterwards, so the change is visible without
 * reopening the file. The Test methods are diagnostic handlers that read selected shapes, scan a
 * design file, or build a sheet model.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.Services.Core.PW;
using Application = Bentley.Interop.MicroStationDGN.Application;
using Point3d = Bentley.Interop.MicroStationDGN.Point3d;
using MSComBaseLib = Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET.Elements;
using System.IO;
using Bentley.GeometryNET;
using System.Linq;
using Bentley.MstnPlatformNET.InteropServices;

namespace PW_ZALLERA
{
    class Keyins
    {
        /// <summary>
        /// Shows the login form modally, attached as a top-level form to the add-in instance.
        /// </summary>
        public static void Login(string unparsed)
        {
            var login = new FrmLogin();
            login.AttachAsTopLevelForm(PW_ZALLERA.Instance(), true);
            login.ShowDialog();
        }
        /// <summary>
        /// Builds "major.minor, built &lt;day&gt;" from the assembly version, where the day is the
        /// base day in the code plus the build number in days. For example, "2.1.8400.0" splits
        /// into ["2","1","8400","0"], so 8400 days are added and the text becomes "2.1, built"
        /// followed by that day in the current culture's short date format.
        /// </summary>
        public static void Version(string unparsed)
        {
            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string[] semVer = ver.Split('.');
            string verBuild = semVer[2];
            DateTime bd = new DateTime(2000, 1, 1).AddDays(Convert.ToInt32(verBuild));
            string bdstr = semVer[0] + "." + semVer[1]  + ", built " + bd.ToShortDateString();
            DgnHelper.ShowMessage(OutputMessagePriority.Information, "Version: " + bdstr + ", Copyright Northwind Tools, Contoso Partners 2023", "", OutputMessageAlert.Balloon);
        }
        public static void Logout(string unparsed)
        {
            PWUtils.Logout();
        }
        /// <summary>
        /// Opens FrmAttach modelessly, with no top-level attachment and no error handling.
        /// </summary>
        public static void AttachFiles2(string unparsed)
        {
            FrmAttach fa = new FrmAttach();
            fa.Show();
        }
        /// <summary>
        /// The form is modeless, so the try block only covers constructing and showing it.
        /// Exceptions raised later by the form's own handlers are not caught here.
        /// </summary>
        public static void AttachFiles(string unparsed)
        {
            try
            {
                AttachmentSelectionDialog form = new AttachmentSelectionDialog();
                form.AttachAsTopLevelForm(PW_ZALLERA.Instance(), true);
                form.Show();
            }
            catch (System.Exception e)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "AttachFiles: ", e.Message);
            }

        }
        public static void AttachFrame(string unparsed)
        {
            try
            {
                AttachFrameDialog form = new AttachFrameDialog();
                form.AttachAsTopLevelForm(PW_ZALLERA.Instance(), true);
                form.Show();
            }
            catch (System.Exception e)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "AttachFrame: ", e.Message);
            }
        }
        /// <summary>
        /// Attaches the model template document as a reference on the active model. If it is
        /// already attached, it detaches it instead, so repeating the key-in toggles the
        /// attachment. It returns early when no template is configured or when the open file is the
        /// template itself.
        /// </summary>
        public static void AttachModelShapes(string unparsed)
        {
            Document document = ProjectWiseConfig.ModelTemplate;
            if (document == null)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Document for Model Regions not found.");
                return;
            }

            if (document == ProjectWiseConfig.CurrentDocument)
            {
                // The file where we do the attachment is itself the 
                // model template.
                return;
            }

            // Now, let's check it it is already attached.
            var documents = new List<Document>() { document };
            // The list is filtered in place, and its Count afterwards decides between attaching
            // and detaching.
            documents.FilterOutExistingAttachments();

            // An emptied list is treated as "already attached", which turns this call into a
            // detach.
            if (documents.Count == 0)
            {
                // No need to attach, so inform user how to detach.
                DetachDocument(document);
                return;
            }

            documents.AttachAsReferences();

            // Update the model and redraw all views
            Application app = Utilities.ComApp;
            
            // Attachments are refreshed before the redraw so the views draw the new reference.
            app.ActiveModelReference.Attachments.Refresh();
            app.RedrawAllViews();
        }
        /// <summary>
        /// Same attach-or-detach toggle as AttachModelShapes, applied to the drawing template
        /// document.
        /// </summary>
        public static void AttachDrawingShapes(string unparsed)
        {
            Document document = ProjectWiseConfig.DrawingTemplate;

            if (document == null)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Document for Drawing Regions not found.");
                return;
            }

            if (document == ProjectWiseConfig.CurrentDocument)
            {
                // The file where we do the attachment is itself the 
                // drawign template.
                return;
            }

            // Now, let's check it it is already attached.
            var documents = new List<Document>() { document };
            documents.FilterOutExistingAttachments();

            if (documents.Count == 0)
            {
                // No need to attach, so inform user how to detach.
                DetachDocument(document);
                return;
            }

            documents.AttachAsReferences();

            // Update the model and redraw all views
            Application app = Utilities.ComApp;
            app.ActiveModelReference.Attachments.Refresh();
            app.RedrawAllViews();
        }
        public static void AttachLocalModels(string unparsed)
        {
            PWUtils.AttachLocalModels();
        }
        /// <summary>
        /// Runs a key-in on the help document's local file name. The name is wrapped in quotes so a
        /// path with spaces stays one argument.
        /// </summary>
        public static void OpenHelpFile(string unparsed)
        {
            Document document = ProjectWiseConfig.HelpFile;

            if (document == null)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Document for Help File not found.");
                return;
            }

            DgnHelper.RunKeyinCommand("% \"" + document.FileName + "\"");
        }
        /// <summary>
        /// Modal, so this key-in does not return until the clipping dialog is closed.
        /// </summary>
        public static void ClipModels(string unparsed)
        {
            try
            {
                ClippingDialog form = new ClippingDialog();
                form.AttachAsTopLevelForm(PW_ZALLERA.Instance(), true);
                form.ShowDialog();
            }
            catch (System.Exception e)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "ClipModels: ", e.Message);
            }

        }
        public static void RenameModels(string unparsed)
        {
            try
            {
                NameInternalModelsDialog form = new NameInternalModelsDialog();
                form.AttachAsTopLevelForm(PW_ZALLERA.Instance(), true);
                form.ShowDialog();
            }
            catch (System.Exception e)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "RenameModels: ", e.Message);
            }

        }
        public static void StandardLevelSetup(string unparsed)
        {
            try
            {
                LevelSetupDialog form = new LevelSetupDialog();
                form.AttachAsTopLevelForm(PW_ZALLERA.Instance(), true);
                form.ShowDialog();
            }
            catch (System.Exception e)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "StandardLevelSetup: ", e.Message);
            }
        }
        /// <summary>
        /// Runs the CmdPlaceUtsnitt VBA macro as a key-in. The region data document is only read
        /// here.
        /// </summary>
        public static void CreateFrame(string unparsed)
        {
            Document document = ProjectWiseConfig.RegionDataXmlFile;
            DgnHelper.RunKeyinCommand("vba run CmdPlaceUtsnitt");
        }
        /// <summary>
        /// ALL removes every attachment after a Yes/No confirmation.
        /// </summary>
        public static void DetachAll(string unparsed)
        {
            DetachReferences("ALL");
        }
        /// <summary>
        /// MODELS removes every attachment except the two templates.
        /// </summary>
        public static void DetachModels(string unparsed)
        {
            DetachReferences("MODELS");
        }
        /// <summary>
        /// TEMPLATES removes only the model and drawing template attachments.
        /// </summary>
        public static void DetachTemplates(string unparsed)
        {
            DetachReferences("TEMPLATES");
        }
        public static void ClearDocumentCache(string unparsed)
        {
            Cache.Clear();
        }
        public static void VerifyResolution(string unparsed)
        {
            PWUtils.VerifyResolutionForAttachments(true);
        }

        /// <summary>
        /// Removes attachments from the active model according to mode. Only "ALL" asks for
        /// confirmation. Any mode other than "MODELS" or "TEMPLATES" removes every attachment,
        /// because neither skip test applies to it.
        /// </summary>
        private static void DetachReferences(string mode)
        {
            Application app = Utilities.ComApp;
            Document documentModel = ProjectWiseConfig.ModelTemplate;
            Document documentDrawing = ProjectWiseConfig.DrawingTemplate;

            if (mode.Equals("ALL"))
            {
                // Button2 makes No the default, so pressing Enter cancels the detach.
                DialogResult result = MessageBox.Show("Are you sure you wish to detach ALL references?", "DRANOTRO", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                if (result == DialogResult.No)
                {
                    return;
                }
            }
            Attachments attachments = app.ActiveModelReference.Attachments;
            // The attachments are copied to a list first, so that Remove inside the loop does not
            // change the collection being enumerated.
            var attachmentList = attachments.Cast<Attachment>().ToList();

            foreach (Attachment attachment in attachmentList)
            {
                // Templates are matched by exact AttachName against their attachment paths. A
                // template that is not configured matches no attachment.
                if (mode.Equals("MODELS") && (attachment.AttachName == documentDrawing?.AttachmentPath || attachment.AttachName == documentModel?.AttachmentPath))
                {
                    continue;
                }

                // In TEMPLATES mode anything that is neither template is kept.
                if (mode.Equals("TEMPLATES") && (attachment.AttachName != documentDrawing?.AttachmentPath && attachment.AttachName != documentModel?.AttachmentPath))
                {
                    continue;
                }

                // Reached for every attachment in ALL mode, for non-templates in MODELS mode, and
                // for templates in TEMPLATES mode.
                attachments.Remove(attachment);                
            }
                        
            // Refreshed once after all removals, then the model is refreshed so the views update.
            attachments.Refresh();
            app.ActiveModelReference.Refresh();

        }

        /// <summary>
        /// Removes the first attachment whose AttachName equals the document's attachment path,
        /// then refreshes and returns. If nothing matches, nothing is removed or refreshed.
        /// </summary>
        private static void DetachDocument(Document document)
        {
            Application app = Utilities.ComApp;
            Attachments attachments = app.ActiveModelReference.Attachments;

            // Enumerate all attachments and test their names
            var attachmentList = attachments.Cast<Attachment>().ToList();

            // Only one match is handled, because of the return inside the loop body.
            foreach (
                Attachment attachment in
                    attachmentList.Where(attachment => attachment.AttachName == document.AttachmentPath))
            {
                // Found the attachment, remove it
                attachments.Remove(attachment);

                // Update the model and redraw all views
                attachments.Refresh();
                app.ActiveModelReference.Refresh();
                return;
            }
        }

        /// <summary>
        /// For each selected element, shows the X and Y of its first vertex in a message.
        /// </summary>
        public static void Test3(string unparsed)
        {
            MSComBaseLib.ElementEnumerator ee = Utilities.ComApp.ActiveModelReference.GetSelectedElements();
            while (ee.MoveNext())
            {
                // Each selected element is converted with AsShapeElement before its vertices are
                // read.
                MSComBaseLib.ShapeElement shape = ee.Current.AsShapeElement();
                Point3d[] points = shape.GetVertices();
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "X=" + points[0].X.ToString() + "Y=" + points[0].Y.ToString());
            }
        }
        /// <summary>
        /// Opens the design file named by the key-in text and scans every model for shape and text
        /// elements, reading a text origin or shape vertices into p. If the path does not exist, it
        /// shows an error balloon and opens nothing.
        /// </summary>
        public static void Test(string unparsed)
        {
            Application app = Utilities.ComApp;
            string path = unparsed;
            if (!File.Exists(path))
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "The file does not exist: " + path, "", OutputMessageAlert.Balloon);
            }
            else
            {
                // Opened for program access, with the second argument asking for read-only, so the
                // file is not made the active design file.
                MSComBaseLib.DesignFile df = app.OpenDesignFileForProgram(path, true);
                foreach (MSComBaseLib.ModelReference m in df.Models)
                {
                    MSComBaseLib.ElementScanCriteria sc = new MSComBaseLib.ElementScanCriteriaClass();
                    // All types are excluded first, so only the two types added next are returned
                    // by the scan.
                    sc.ExcludeAllTypes();
                    // shapes
                    sc.IncludeType(MSComBaseLib.MsdElementType.msdElementTypeShape);
                    // text
                    sc.IncludeType(MSComBaseLib.MsdElementType.msdElementTypeText);
                    MSComBaseLib.ElementEnumerator ee = m.Scan(sc);
                    // The enumerator's contents are copied into an array, which the loop below
                    // walks.
                    MSComBaseLib.Element[] elements = ee.BuildArrayFromContents();
                    foreach (MSComBaseLib.Element e in elements)
                    {
                        MSComBaseLib.Point3d p;
                        if (e.Type == MSComBaseLib.MsdElementType.msdElementTypeText)
                        {
                            MSComBaseLib.TextElement te;
                            te = e.AsTextElement();
                            p = te.Origin;
                        }
                        else
                        {
                            MSComBaseLib.ShapeElement shape = e.AsShapeElement();
                            MSComBaseLib.Range3d range = shape.Range;
                            if (shape.VerticesCount >= 2)
                            {
                                // get_Vertex is 1-based, so i from 0 to VerticesCount-1 reads
                                // vertices 1 through VerticesCount.
                                for (int i = 0; i < shape.VerticesCount; i++)
                                {
                                    p = shape.get_Vertex(i + 1);
                                }
                            }
                        }
                    }
                }
                // The design file is closed after all its models are scanned.
                df.Close();
            }
        }

        /// <summary>
        /// Creates a sheet model named "Sheet" and attaches the active model to it, with origo as
        /// the placement origin and a 205-degree rotation about Z.
        /// </summary>
        public static void Test2(string unparsed)
        {
            DPoint3d origo = new DPoint3d()
            {
                X = 150536.3942,
                Y = 6921202.9212,
                Z = 0,
            };

            DPoint3d vxNull = new DPoint3d()
            {
                X = 0,
                Y = 0,
                Z = 0,
            };

            // XYRotation rotates in the XY plane, that is, about the Z axis.
            DMatrix3d rotation = DMatrix3d.XYRotation(Angle.FromDegrees(205));

            DgnModel sheetModel = DgnHelper.CreateSheetModel("Sheet", "ISO A3FF", new DRange2d(), 1000, true);

            DgnHelper.AttachModel(sheetModel, DgnHelper.GetActiveModel().ModelName, vxNull, origo, rotation, 2);
        }
        /// <summary>
        /// Passes straight through to ProjectWiseConfig.InitializeVariables.
        /// </summary>
        public static void InitializeVariables(string unparsed)
        {
            ProjectWiseConfig.InitializeVariables();
        }
    }
}
