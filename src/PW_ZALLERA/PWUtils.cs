/*
 * Wraps the ProjectWise API for the MicroStation add-in: it logs a session in and out, checks that
 * references and template documents use the same units-of-resolution as the active model, attaches
 * the active file's other models as references, and maps file-system paths to ProjectWise IDs.
 * Login initializes the API and logs in to a datasource; Logout and the path lookups work on
 * whatever datasource is active, so they depend on a successful Login or on ProjectWise having
 * started the session. The static fields are shared add-in state. Every problem is reported
 * through DgnHelper.ShowMessage, and only GetIDsFromPath lets exceptions escape.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.Services.Core.PW;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Extensions = PW_ZALLERA.Extensions;

namespace PW_ZALLERA
{
    public static class PWUtils
    {
        /// <summary>
        /// Assigned by Login when the PWSession constructor succeeds; it stays assigned even if the
        /// user-ID check then logs the datasource out.
        /// </summary>
        public static PWSession myPWSession = null;
        /// <summary>
        /// Set once in the add-in's Run: true when the PW_WORKDIR configuration variable is
        /// defined, false otherwise.
        /// </summary>
        public static Boolean IsStartedFromPW;


        /////////////////////////////////////////////////////
        // Method to login into ProjectWise
        /////////////////////////////////////////////////////
        public static bool Login(string dataSource, string user, string password)
        {
            string lDataSource = "";
            string lUser = "";
            string lPassword = "";

            bool retVal = false;

            // The caller's values are used only when all three are non-empty; otherwise built-in
            // values are used, but only on one specific machine name, and any other machine
            // returns false before the API is initialized.
            if (dataSource != null && dataSource.Length > 0 &&
                 user != null && user.Length > 0 &&
                 password != null && password.Length > 0)
            {
                lDataSource = dataSource;
                lUser = user;
                lPassword = password;
            }
            else
            {
                string name = DgnHelper.GetCfgVariable("COMPUTERNAME", false);

                if (name.Equals("DEV-PC-2020"))
                {
                    // Server domain-txt!
                    lDataSource = "PW-Example";
                    lUser = @"EXAMPLEDOMAIN\pwuser";
                    lPassword = "<password>";
                }
                else
                    return false;
            }

            /// Method/class usage examples and troubleshooting support issues - https://communities.bentley.com/products/projectwise/f/projectwise-integration/206260/method-class-usage-examples-and-troubleshooting-support-issues
            // check to see if ProjectWise is running

            PWWrapper.aaApi_Initialize(0);
            int pVersionMajor = 0;
            int pVersionMinor = 0;
            int pVersionBuild = 0;
            int pVersionRevision = 0;
            // A failed version query is treated as ProjectWise not being available, so the API is
            // uninitialized again and false is returned.
            if (!PWWrapper.aaApi_GetAPIVersion(ref pVersionMajor, ref pVersionMinor, ref pVersionBuild, ref pVersionRevision))
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Error GetVersion", "");
                PWWrapper.aaApi_Uninitialize();
                return retVal;
            }
            // If ProjectWise is running, then continue.....
            //
            string strPWVer = "ProjectWise Explorer Version " + pVersionMajor.ToString() + "." + pVersionMinor.ToString() + "." + pVersionBuild.ToString() + "." + pVersionRevision.ToString();
            DgnHelper.ShowMessage(OutputMessagePriority.Information, strPWVer, "");
            try
            {
                myPWSession = new PWSession(lDataSource, lUser, lPassword);
                int userID = PWWrapper.aaApi_GetCurrentUserId();
                // A user ID of 0 after the session is created means no user is logged in, so the
                // active datasource is logged out and the API uninitialized before returning
                // false.
                if (userID == 0)
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "Error User ID = 0", "");
                    PWWrapper.aaApi_LogoutByHandle(PWWrapper.aaApi_GetActiveDatasource());
                    PWWrapper.aaApi_Uninitialize();
                    return retVal;
                }

                string teststr = "Logged into Datasource " + lDataSource + " with Username " + lUser + " successfully.";

                DgnHelper.ShowMessage(OutputMessagePriority.Information, teststr, "");
                retVal = true;
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Login: " + ex.Message, "");
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Login: " + ex.StackTrace, "");
                // Once the session constructor throws, the API is uninitialized so a later Login
                // starts from a clean initialization.
                PWWrapper.aaApi_Uninitialize();
            }
            return retVal;
        }
        /////////////////////////////////////////////////////
        // Method to logout from ProjectWise
        /////////////////////////////////////////////////////
        public static void Logout()
        {
            // Logs out of the active datasource and only then uninitializes; if the logout call
            // returns false, the method returns early and the API stays initialized.
            try
            {
                if (!PWWrapper.aaApi_LogoutByHandle(PWWrapper.aaApi_GetActiveDatasource()))
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "Error aaApi_LogoutByHandle", "");
                    return;
                }
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "Utloggad från ProjectWise", "");
                PWWrapper.aaApi_Uninitialize();
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Logout: " + ex.Message, "");
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Logout: " + ex.StackTrace, "");
            }
        }

        /// <summary>
        /// Checks if the file has different resolution from the active model
        /// </summary>
        /// <param name="attachment"></param>
        public static void CheckResolution(Bentley.Interop.MicroStationDGN.Attachment attachment)
        {
            // The two resolutions are compared by exact double equality and a mismatch only raises
            // a balloon warning; for example, 10000 on the attachment against 1000 in the active
            // model gives a warning, and nothing is changed.
            double fileRsPerUOR = attachment.UORsPerMasterUnit;
            double activeModelUOR = DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster;
            if (fileRsPerUOR != activeModelUOR)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Warning, "The reference " + attachment.Name + " has different resolution",
                    attachment.Name + " has " + fileRsPerUOR + " UorsPerMaster, activ file has " + activeModelUOR + " UorsPerMaster",
                    OutputMessageAlert.Balloon);
            }
        }

        /// <summary>
        /// Loads mdl, drawing and frame template and checks if their resolution matches the current file resolution.
        /// </summary>
        /// <returns>true if the resolutions are equal</returns>
        public static bool VerifyResolutionForAttachments(bool verbose)
        {
            // Gathers the model, drawing and frame templates, skips any that are missing or are
            // the current document itself, and returns whatever the Documents extension
            // VerifyResolution reports for the rest.
            Document mdlTemplateDoc = ProjectWiseConfig.ModelTemplate;
            Document drwTemplateDoc = ProjectWiseConfig.DrawingTemplate;
            Document frmTemplateDoc = ProjectWiseConfig.FrameTemplate;

            // A missing template is reported as an error but does not stop the check; it is simply
            // left out of the list.
            if (mdlTemplateDoc == null)
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Document for Model Regions not found.", "");
            else
                if (mdlTemplateDoc == ProjectWiseConfig.CurrentDocument)
                mdlTemplateDoc = null;

            if (drwTemplateDoc == null)
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Document for Drawing Regions not found.", "");
            else
                if (drwTemplateDoc == ProjectWiseConfig.CurrentDocument)
                drwTemplateDoc = null;

            if (frmTemplateDoc == null)
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Document for Frames not found.", "");
            else
                if (frmTemplateDoc == ProjectWiseConfig.CurrentDocument)
                frmTemplateDoc = null;


            // Fill a list with Documents to check resolution on
            List<Document> Documents = new List<Document>();
            if (mdlTemplateDoc != null) Documents.Add(mdlTemplateDoc);
            if (drwTemplateDoc != null) Documents.Add(drwTemplateDoc);
            if (frmTemplateDoc != null) Documents.Add(frmTemplateDoc);

            return Documents.VerifyResolution(verbose);
           }

        /// <summary>
        /// Attaches every model of the active design file other than the active one as a reference
        /// to the active model, at zero master and reference origins, unless an attachment with the
        /// same logical name already exists.
        /// </summary>
        public static void AttachLocalModels()
        {
            Document doc = ProjectWiseConfig.CurrentDocument;
            if (doc == null)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "AttachLocalModels: Cannot get current document", "");
                return;
            }
            string filePath = doc.AttachmentPath;
            try
            {
                string description = string.Empty;
                Bentley.Interop.MicroStationDGN.Point3d masterOrigin = new Bentley.Interop.MicroStationDGN.Point3d()
                {
                    X = 0,
                    Y = 0,
                    Z = 0
                };
                Bentley.Interop.MicroStationDGN.Point3d referenceOrigin = new Bentley.Interop.MicroStationDGN.Point3d()
                {
                    X = 0,
                    Y = 0,
                    Z = 0
                };
                Application app = Utilities.ComApp;
                Attachments attaches = app.ActiveModelReference.Attachments;
                foreach (ModelReference modelRef in app.ActiveDesignFile.Models)
                {
                    if (!modelRef.IsActive)
                    {
                        // The logical name is the document's attachment path, a dash and the model
                        // name, e.g. path a.dgn and model Sheet1 give "a.dgn-Sheet1"; it is the
                        // key used to detect an earlier attachment.
                        string logicalName = doc.AttachmentPath + "-" + modelRef.Name;
                        bool atypFinns = false;
                        // The whole attachment list is scanned for each model, so the cost grows
                        // with models times attachments.
                        foreach (Attachment aref in attaches)
                        {
                            if (aref.LogicalName == logicalName)
                            {
                                atypFinns = true;
                            }
                        }
                        if (atypFinns == false)
                        {
                            attaches.Add(filePath, modelRef.Name, logicalName,
                                description, ref masterOrigin, ref referenceOrigin, true, true);
                        }
                        else
                        {
                            DgnHelper.ShowMessage(OutputMessagePriority.Information, "Internal model already attached: " + logicalName, "");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Attachments added before an exception remain in place; only the message is
                // reported.
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "AttachLocalModels: " + ex.Message, "");
            }
        }

        /// <summary>
        /// Returns -1 for any ID the lookup leaves unset; for a directory the version ID always
        /// stays -1.
        /// </summary>
        public static (int entityId, int versionId) GetIDsFromPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Path cannot be null or empty", nameof(path));

            int entityId = -1;
            int versionId = -1;

            // Check if the path is a directory
            if (File.GetAttributes(path).HasFlag(FileAttributes.Directory))
            {
                entityId = GetIdFromDmsDirectoryPath(path);
            }
            else
            {
                // The wrapper fills both IDs by reference from the document's local file path.
                PWWrapper.mcmMain_GetDocumentIdByFilePath(path, 1, ref entityId, ref versionId);
            }

            return (entityId, versionId);
        }

        public static bool IsValidPWPath(string path)
        {
            // The working directory is normalized to backslashes, because a path that uses forward
            // slashes would otherwise fail the prefix test.
            string workingDir = PWWrapper.aaApi_GetWorkingDirectory().Replace("/", @"\");

            // The prefix test ignores case but the "dms" test does not; e.g. with working
            // directory C:/pw/work, the path c:\PW\work\dms00421\a.dgn passes both.
            return path.StartsWith(workingDir, StringComparison.InvariantCultureIgnoreCase) && path.Contains("dms");
        }

        public static int GetIdFromDmsDirectoryPath(string dmsPath)
        {
            // Takes the name of the folder of the path and strips its first three characters;
            // the rest must parse as an integer, else -1.
            DirectoryInfo directoryInfo = new DirectoryInfo(dmsPath);
            dmsPath = directoryInfo.Name;
            // The folder name must have at least three characters, or Remove throws; e.g.
            // "dms00421" leaves "00421", which parses to 421, while a non-numeric remainder gives
            // -1.
            dmsPath = dmsPath.Remove(0, 3);
            return int.TryParse(dmsPath, out int directoryId) ? directoryId : -1;
        }
    }
}
