/*
 * Extension methods that narrow a list of ProjectWise documents and turn the survivors into
 * MicroStation reference attachments on the active model. The filters drop documents by file
 * extension, configured templates, the current document, existing attachments, i-model and overlay
 * suffixes, or lack of overlap with a search region. The attach methods, the region filter and the
 * resolution check all pass each document through IsDocumentOk first, then open its design file
 * through the COM application from Utilities.ComApp, walk its models and close it again.
 * AttachFrameAsReferences ends each attachment with Clip, which hands the polygon to the native
 * mdlRefFile_setClip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;

using MSComBaseLib = Bentley.Interop.MicroStationDGN;
using Bentley.Services.Core.PW;

namespace PW_ZALLERA
{
    /// <summary>
    /// Static so every public method can be called on the list itself, for example
    /// documents.FilterOutNonCADFiles(), and the calls can run one after another on the same list.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Keeps documents whose extension, lowercased and without its dot, appears in
        /// ZALLERA_VALID_CAD_FILE_EXTENSION, or in dgn and dwg when that variable is undefined.
        /// </summary>
        public static void FilterOutNonCADFiles(this List<Document> documents)
        {
            List<string> validFileExtensions = new List<string>();
            List<Document> unWantedDocuments = new List<Document>();

            if (!ConfigurationManager.IsVariableDefined("ZALLERA_VALID_CAD_FILE_EXTENSION"))
            {
                validFileExtensions.Add("dgn");
                validFileExtensions.Add("dwg");
            }
            else
            {
                string extensionString =
                    ConfigurationManager.GetVariable("ZALLERA_VALID_CAD_FILE_EXTENSION");

                // Entries are used exactly as split and are not trimmed or lowercased, so they
                // must be written lowercase and without a dot. "dgn;dwg;dxf" gives three entries,
                // ".DGN" matches nothing, and a trailing ";" adds an empty entry that keeps files
                // with no extension.
                validFileExtensions = extensionString.Split(';').ToList();
            }

            foreach (Document document in documents)
            {
                // For "Plan.DGN", GetExtension gives ".DGN", TrimStart gives "DGN" and ToLower
                // gives "dgn".
                string extension =
                    System.IO.Path.GetExtension(document.Name).TrimStart('.').ToLower(); // Get rid of "."

                if (!validFileExtensions.Contains(extension))
                {
                    // Removal waits until the scan is over, because removing from a List<T> inside
                    // its own foreach throws InvalidOperationException.
                    unWantedDocuments.Add(document);
                }
            }

            foreach (Document unWantedDocument in unWantedDocuments)
                if (documents.Contains(unWantedDocument))
                    documents.Remove(unWantedDocument);
        }

        public static void FilterOutModelAndDrawingTemplates(
            this List<Document> documents)
        {
            // Model Template
            Document documentTemplate = ProjectWiseConfig.ModelTemplate;
            // Null means no template is configured and the list is left as it is; List.Remove
            // drops only the first matching entry.
            if (documentTemplate != null)
                if (documents.Contains(documentTemplate))
                    documents.Remove(documentTemplate);

            // Drawing Template
            documentTemplate = ProjectWiseConfig.DrawingTemplate;
            
            if (documentTemplate != null)
                if (documents.Contains(documentTemplate))
                    documents.Remove(documentTemplate);
        }

        public static void FilterOutCurrentDocument(this List<Document> documents)
        {
            Document currentDocument = ProjectWiseConfig.CurrentDocument;
            // Without a current document there is nothing to exclude, so the list is returned
            // unchanged.
            if (currentDocument == null)
                return;

            if (documents.Contains(currentDocument))
                documents.Remove(currentDocument);
        }

        public static void FilterOutExistingAttachments(this List<Document> documents)
        {
            List<Document> unWantedDocuments = new List<Document>();
            MSComBaseLib.Application app = Utilities.ComApp;
            // Only attachments of the active model are compared, not those of other models in the
            // file.
            MSComBaseLib.Attachments activeModelReferenceAttachments = app.ActiveModelReference.Attachments;

            foreach (MSComBaseLib.Attachment attachment in activeModelReferenceAttachments)
            {
                // Both sides are lowercased, so an AttachName that differs from a document's
                // AttachmentPath only in case still counts as a match.
                string attachmentName = attachment.AttachName.ToLower();
                IEnumerable<Document> matches =
                    documents.Where(document => document.AttachmentPath.ToLower() == attachmentName);

                // A document matched by several attachments is added more than once; after the
                // first removal Contains is false, so the later entries do nothing.
                unWantedDocuments.AddRange(matches);
            }

            foreach (Document unWantedDocument in unWantedDocuments)
                if (documents.Contains(unWantedDocument))
                    documents.Remove(unWantedDocument);
        }

        public static void FilterOutiModelAndOverlayFiles(this List<Document> documents)
        {
            List<Document> unWantedDocuments = new List<Document>();

            foreach (Document document in documents)
            {
                // Compares the last 6 and the last 12 characters of FileName in lowercase, so
                // "Road.I.DGN" ends in ".i.dgn" and "Site.Overlay.dgn" ends in ".overlay.dgn", and
                // both are dropped.
                if (
                    (document.FileName.Substring(document.FileName.Length - 6).ToLower() == ".i.dgn")
                    || (document.FileName.Substring(document.FileName.Length - 12).ToLower() == ".overlay.dgn"))
                    unWantedDocuments.Add(document);
            }

            foreach (Document unWantedDocument in unWantedDocuments)
                if (documents.Contains(unWantedDocument))
                    documents.Remove(unWantedDocument);
        }

        /// <summary>
        /// Keeps a document when at least one normal model with graphical elements has a flattened
        /// range that intersects spatialRange, and drops it otherwise.
        /// </summary>
        public static void FilterOutDocumentsByRegion
           (this List<Document> documents, MSComBaseLib.Range3d spatialRange, double resolution)
        {
            bool hits;
            List<Document> unWantedDocuments = new List<Document>();
            MSComBaseLib.Range3d itemRange = new MSComBaseLib.Range3d();
            MSComBaseLib.Range3d intersectRange = new MSComBaseLib.Range3d();

            int beforeFilterCount = documents.Count;

            foreach (Document document in documents)
            {
                // A document that fails IsDocumentOk is skipped before it can be added to
                // unWantedDocuments, so it stays in the list.
                if (!Extensions.IsDocumentOk(document))
                {
                    continue;
                }

                MSComBaseLib.Application app = Utilities.ComApp;
                MSComBaseLib.DesignFile file = app.OpenDesignFileForProgram(document.FileName, true);

                hits = false;

                // Only normal models count, and models with an empty GraphicalElementCache are
                // passed over.
                foreach (MSComBaseLib.ModelReference modelReference in file.Models)
                    if (modelReference.Type == MSComBaseLib.MsdModelType.msdModelTypeNormal)
                        if (modelReference.GraphicalElementCache.Count > 0)
                        {
                            itemRange = modelReference.Range(false);
                            // Setting both Z values to 0 leaves only the XY extent of the model
                            // for the intersection test.
                            itemRange.Low.Z = 0; itemRange.High.Z = 0;

                            // Both corners pass through DgnHelper.RefPointToActive so that they
                            // are compared with spatialRange in the same terms as the active
                            // model.
                            itemRange.Low = DgnHelper.RefPointToActive(modelReference, itemRange.Low);
                            itemRange.High = DgnHelper.RefPointToActive(modelReference, itemRange.High);

                            // Range3dIntersect2 fills intersectRange with the overlap, but only
                            // its boolean result is used, and the first hit ends the model loop.
                            if (app.Range3dIntersect2(ref intersectRange, ref spatialRange, ref itemRange))
                            {
                                hits = true;
                                break;
                            }
                        }

                // The file is closed whether it hit or not, before the next document is opened.
                file.Close();

                if (!hits)
                {
                    unWantedDocuments.Add(document);
                }
            }
            
            foreach (Document unWantedDocument in unWantedDocuments)
                if (documents.Contains(unWantedDocument))
                    documents.Remove(unWantedDocument);

            // The message appears only when a non-empty list was filtered down to nothing; an
            // empty input list shows nothing.
            if (beforeFilterCount > 0 && documents.Count == 0)
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "No files matched the search region!", "");
        }

        public static LatLong ToLatLong
           (this DPoint2d cartesianPoint, string coordinateSystem)
        {
            MSComBaseLib.Application app = Utilities.ComApp;
            // Scale from master units to UORs of the active model; with 10000 UORs per master
            // unit, X = 10.5 becomes 105000.
            double uorsPerMU = app.ActiveModelReference.UORsPerMasterUnit;

            // Scales master-unit coordinates by UORsPerMasterUnit into UORs before conversion. Z is
            // 0.
            DPoint3d scaled = new DPoint3d(cartesianPoint.X * uorsPerMU, cartesianPoint.Y * uorsPerMU);
            MSComBaseLib.Point3d point; // to scaled uor
            point = new MSComBaseLib.Point3d();
            point.X = scaled.X;
            point.Y = scaled.Y;
            point.Z = scaled.Z;

            // The geographic coordinate system of the active model converts the scaled point into
            // latitude and longitude.
            MSComBaseLib.GeographicCoordinateSystem gcs = app.ActiveModelReference.GetGCS(true);
            MSComBaseLib.GeoPoint3D geoPoint = gcs.LatLongFromCartesian(ref point);

            return new LatLong(geoPoint.Latitude, geoPoint.Longitude);
        }

        /// <summary>
        /// Attaches every normal model of each usable document coincidentally to the active model
        /// and returns the attachments that were created.
        /// </summary>
        public static List<MSComBaseLib.Attachment> AttachAsReferences
           (this IEnumerable<Document> documents)
        {
            // Holds the AttachmentPath of the document being processed, so that the error box can
            // name the file that failed.
            string fileName = "";
            string desc = string.Empty; // aktiv modell

            List<MSComBaseLib.Attachment> attachments = new List<MSComBaseLib.Attachment>();
            // The progress message is replaced with a blank one after the loop so that it does not
            // remain on screen.
            DgnHelper.ShowMessage(OutputMessagePriority.Information, "Attaching references...", "");

            // A single try covers the whole loop, so an exception stops all remaining documents
            // and the attachments made so far are still returned.
            try
            {
                MSComBaseLib.Application app = Utilities.ComApp;
                MSComBaseLib.Attachments activeModelReferenceAttachments = app.ActiveModelReference.Attachments;

                foreach (Document document in documents)
                {
                    if (!IsDocumentOk(document))
                    {
                        continue;
                    }

                    fileName = document.AttachmentPath;
                    string filePath = document.FileName;

                    MSComBaseLib.DesignFile file = app.OpenDesignFileForProgram(filePath, true);

                    foreach (MSComBaseLib.ModelReference modelReference in file.Models)
                    {
                        if (modelReference.Type == MSComBaseLib.MsdModelType.msdModelTypeNormal)
                        {
                            string modelName = modelReference.Name;

                            // Logical name from project id, document name and model name, for
                            // example "42-Bridge.dgn-Default", which gives each attached model a
                            // distinct description.
                            string uniqueNestDescription = document.ProjectId.ToString() + "-" + document.Name + "-" + modelName;
                            // The flags make the elements visible, keep true scale and align
                            // coincident in world coordinates.
                            MSComBaseLib.Attachment attachment = activeModelReferenceAttachments.AddCoincident1
                                (filePath ,modelName, uniqueNestDescription, desc, MSComBaseLib.MsdAddAttachmentFlags.msdAddAttachmentElementsVisible | MSComBaseLib.MsdAddAttachmentFlags.msdAddAttachmentFlagTrueScale | MSComBaseLib.MsdAddAttachmentFlags.msdAddAttachmentFlagCoincidentWorld);
                            attachments.Add(attachment);
                        }
                    }

                    file.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "  File: " + fileName);
            }

            DgnHelper.ShowMessage(OutputMessagePriority.Information, " ", "");

            return attachments;
        }

        /// <summary>
        /// Works like AttachAsReferences, but attaches only those normal models whose flattened
        /// range intersects spatialRange.
        /// </summary>
        public static List<MSComBaseLib.Attachment> AttachReferencesDirect
           (this IEnumerable<Document> documents, MSComBaseLib.Range3d spatialRange, double resolution)
        {
            string fileName = "";
            List<MSComBaseLib.Attachment> attachments = new List<MSComBaseLib.Attachment>();

            MSComBaseLib.Range3d itemRange = new MSComBaseLib.Range3d();
            MSComBaseLib.Range3d intersectRange = new MSComBaseLib.Range3d();

            string desc = string.Empty; // aktiv modell

            try
            {
                MSComBaseLib.Application app = Utilities.ComApp;
                MSComBaseLib.Attachments activeModelReferenceAttachments = app.ActiveModelReference.Attachments;

                foreach (Document document in documents)
                {
                    if (!IsDocumentOk(document))
                    {
                        continue;
                    }

                    // Holds the AttachmentPath of the document being processed, so that the error
                    // box can name the file that failed.
                    fileName = document.AttachmentPath; // For error

                    string filePath = document.FileName;

                    MSComBaseLib.DesignFile file = app.OpenDesignFileForProgram(document.FileName, true);

                    foreach (MSComBaseLib.ModelReference modelReference in file.Models)
                    {
                        if (modelReference.Type == MSComBaseLib.MsdModelType.msdModelTypeNormal)
                        {
                            if (modelReference.GraphicalElementCache.Count > 0)
                            {
                                // The same flattening and conversion as in
                                // FilterOutDocumentsByRegion, but without a break, so every
                                // matching model of the file is attached.
                                itemRange = modelReference.Range(false);
                                itemRange.Low.Z = 0; itemRange.High.Z = 0;

                                itemRange.Low = DgnHelper.RefPointToActive(modelReference, itemRange.Low);
                                itemRange.High = DgnHelper.RefPointToActive(modelReference, itemRange.High);

                                if (app.Range3dIntersect2(ref intersectRange, ref spatialRange, ref itemRange))
                                {
                                    string modelName = modelReference.Name;
                                    string uniqueNestDescription = document.ProjectId.ToString() + "-" + document.Name + "-" + modelName;

                                    MSComBaseLib.Attachment attachment = activeModelReferenceAttachments.AddCoincident1
                                        (filePath, modelName, uniqueNestDescription, desc, MSComBaseLib.MsdAddAttachmentFlags.msdAddAttachmentElementsVisible | MSComBaseLib.MsdAddAttachmentFlags.msdAddAttachmentFlagTrueScale | MSComBaseLib.MsdAddAttachmentFlags.msdAddAttachmentFlagCoincidentWorld);

                                    attachments.Add(attachment);
                                }
                            }
                        }
                    }

                    file.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "  File: " + fileName);
            }

            return attachments;
        }

        /// <summary>
        /// Attaches each usable document once, with an empty model name, at the given origins, then
        /// scales, rotates and clips it; unlike the other attach methods it does not open the
        /// design file.
        /// </summary>
        public static List<MSComBaseLib.Attachment> AttachFrameAsReferences
           (this IEnumerable<Document> documents, MSComBaseLib.Point3d masterOrigin, MSComBaseLib.Point3d referenceOrigin, MSComBaseLib.Matrix3d referenceRotation, List<MSComBaseLib.Point2d> clipRange, double scale)
        {
            List<MSComBaseLib.Attachment> attachments = new List<MSComBaseLib.Attachment>();

            try
            {
                string desc = string.Empty;
                string name = string.Empty;
                MSComBaseLib.Point3d rotationOrigin = new MSComBaseLib.Point3d() { X = 0, Y = 0, Z = 0 };

                MSComBaseLib.Application app = Utilities.ComApp;
                MSComBaseLib.Attachments activeModelReferenceAttachments = app.ActiveModelReference.Attachments;

                foreach (Document document in documents)
                {
                    if (!IsDocumentOk(document))
                    {
                        continue;
                    }

                    string filePath = document.FileName;

                    string proj = document.ProjectId.ToString();
                    string uniqueNestDescription = proj + "-" + document.Name;

                    // Converts the X and Y of referenceOrigin to UORs with DgnHelper and sets Z to
                    // 0; the clip points below are also made relative to this point.
                    MSComBaseLib.Point3d relativeOrigin =
                        new MSComBaseLib.Point3d
                        {
                            X = DgnHelper.MU2UOR_X(referenceOrigin.X),
                            Y = DgnHelper.MU2UOR_Y(referenceOrigin.Y),
                            Z = 0
                        };

                    MSComBaseLib.Attachment attachment = activeModelReferenceAttachments.Add
                        (filePath, name, uniqueNestDescription, desc, ref masterOrigin, ref relativeOrigin, true, true);
                    // The scale is applied before rotating and clipping, and the clip points below
                    // are multiplied by the same factor.
                    attachment.ScaleFactor = scale;

                    double measuredRotation = 0.0;
                    // Matrix3dIsXYRotation writes the rotation angle about Z into
                    // measuredRotation; the rest of the matrix is not applied.
                    app.Matrix3dIsXYRotation(ref referenceRotation, ref measuredRotation);

                    // Rotates about masterOrigin by that angle about Z only, and Rewrite stores
                    // the change before the clip is set.
                    attachment.Rotate(ref masterOrigin, 0, 0, measuredRotation, 1);
                    attachment.Rewrite();

                    List<MSComBaseLib.Point2d> relatedClipRange = new List<MSComBaseLib.Point2d>();
                    foreach (MSComBaseLib.Point2d point in clipRange)
                    {
                        // Example: point (1500, 800) with relativeOrigin (1000, 500) and scale 2
                        // becomes (500, 300), then (1000, 600).
                        MSComBaseLib.Point2d relativePoint = new MSComBaseLib.Point2d() { X = point.X - relativeOrigin.X, Y = point.Y - relativeOrigin.Y };

                        relativePoint.X *= scale;
                        relativePoint.Y *= scale;

                        relatedClipRange.Add(relativePoint);
                    }

                    attachment.Clip(relatedClipRange);

                    attachments.Add(attachment);

                    // The attachment collection of the active model is refreshed after each
                    // document is attached.
                    app.ActiveModelReference.Attachments.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return attachments;
        }

        // Clip points has to be in Active model coordinates
        public static void Clip(this MSComBaseLib.Attachment attachment, List<MSComBaseLib.Point2d> clipPoints)
        {
            // Null or empty input returns silently, and any exception is shown in a message box
            // instead of being passed to the caller.
            try
            {
                if (clipPoints == null) return;
                if (clipPoints.Count == 0) return;
                if (attachment == null) return;

                List<DPoint2d> dPoints = clipPoints
                    .Select(clipPoint => new DPoint2d() { X = clipPoint.X, Y = clipPoint.Y }).ToList();

                // If first point isn't the same as the last point, add the first point to the end of the list. (MicroStation demands that the polygon is closed)
                MSComBaseLib.Application app = Utilities.ComApp;
                MSComBaseLib.Point2d firstPoint = clipPoints[0];
                MSComBaseLib.Point2d lastPoint = clipPoints[clipPoints.Count - 1];
                // The closing check compares the first and last input points with a tolerance of
                // 0.000001; a square given as four corners is sent as five vertices.
                if (app.Point2dDistance(ref firstPoint, ref lastPoint) > 0.000001)
                    dPoints.Add(new DPoint2d() { X = dPoints[0].X, Y = dPoints[0].Y });

                DPoint2d[] verts = dPoints.ToArray();
                // ref verts[0] gives the native function a pointer to the start of the contiguous
                // DPoint2d array, and the count passed includes any closing vertex.
                long status = Extensions.mdlRefFile_setClip((IntPtr)attachment.MdlModelRefP(), ref verts[0], dPoints.Count);

                // A non-zero status is reported as an error and the attachment is not rewritten;
                // zero stores the clip.
                if (status != 0)
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "mdlRefFile_setClip() failed with status " + status.ToString(), "");
                else
                    attachment.Rewrite();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Compares GlobalOrigin and UORsPerMasterUnit of every normal or substitute model in each
        /// usable document with those of the active model, and returns false if any differs.
        /// </summary>
        public static bool VerifyResolution(this List<Document> documents, bool verbose)
        {
            MSComBaseLib.Application app = Utilities.ComApp;
            MSComBaseLib.Point3d activeGlobalOrigin = app.ActiveModelReference.GlobalOrigin;
            double activeUorsPerMaster = app.ActiveModelReference.UORsPerMasterUnit;

            // In verbose mode the final result is also shown as a balloon.
            OutputMessageAlert alert = verbose ? OutputMessageAlert.Balloon : OutputMessageAlert.None;

            // An empty list, or one where every document is skipped, stays true.
            bool success = true;

            if (verbose)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "----- Checking resolution -----", "");
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "Master GlobalOrigin: " + activeGlobalOrigin.X.ToString() + ", " + activeGlobalOrigin.Y.ToString() + ", " + activeGlobalOrigin.Z.ToString(), "");
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "Master UorsPerMaster: " + activeUorsPerMaster.ToString(), "");
            }

            try
            {
                foreach (Document document in documents)
                {
                    if (!IsDocumentOk(document))
                    {
                        continue;
                    }

                    string fileName = document.FileName;
                    MSComBaseLib.DesignFile file = app.OpenDesignFileForProgram(document.FileName, true);

                    foreach (MSComBaseLib.ModelReference modelReference in file.Models)
                    {
                        if ((modelReference.Type == MSComBaseLib.MsdModelType.msdModelTypeNormal) || (modelReference.Type == MSComBaseLib.MsdModelType.msdModelTypeSubstitute))
                        {
                            // Both comparisons are exact, with no tolerance, and a mismatch does
                            // not end the loop, so in verbose mode every differing file is
                            // reported.
                            if (!activeGlobalOrigin.Equals(modelReference.GlobalOrigin))
                            {
                                if (verbose)
                                    DgnHelper.ShowMessage(OutputMessagePriority.Information, fileName + " GlobalOrigin: " + modelReference.GlobalOrigin.X.ToString() + ", " + modelReference.GlobalOrigin.Y.ToString() + ", " + modelReference.GlobalOrigin.Z.ToString(), "");

                                success = false;
                            }

                            if (modelReference.UORsPerMasterUnit != activeUorsPerMaster)
                            {
                                if (verbose)
                                    DgnHelper.ShowMessage(OutputMessagePriority.Information, fileName + " UorsPerMaster: " + modelReference.UORsPerMasterUnit.ToString(), "");

                                success = false;
                            }
                        }
                    }

                    file.Close();
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "VerifyResolution: " + ex.Message, "");
                // Any exception, including one raised while opening a file, counts as a failed
                // check.
                success = false;
            }

            if (success)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "All relevant files has the same settings.", "", alert);
            }
            else
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Information, "One or more files has different settings than the master file.", "", alert);
                // The beep adds a sound signal whenever the check fails.
                System.Console.Beep();
            }

            return success;
        }

        /// <summary>
        /// Makes sure a local copy exists, and returns false with a message box when it cannot be
        /// obtained or when an existing copy is empty; each rejected document opens its own modal
        /// box.
        /// </summary>
        public static bool IsDocumentOk(Document document)
        {
            // Copy can't exists => Document doesn't exists.
            if (!File.Exists(document.FileName))
            {
                // With no local file, one read-only fetch is tried and the path is checked again.
                document.GetReadOnlyCopy();

                if(!File.Exists(document.FileName))
                {
                    MessageBox.Show("File does not exists: " + document.FileName);
                    return false;
                }
            }
            else
            {
                // Download local copy if local copy is outdated
                if (!document.IsLocalCopyUpToDate())
                {
                    // Only an outdated copy is fetched again; an up-to-date copy is used as it is.
                    document.GetReadOnlyCopy();
                }

                // Some files has size 0 which gives error when trying to open.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(document.FileName);
                // An existing local file of 0 bytes is rejected because such files cause an error
                // when opened.
                if(fileInfo.Length == 0)
                {
                    MessageBox.Show("File size is 0kb : " + document.FileName);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Native clip call used by Clip; it receives the model reference of the attachment, the
        /// first vertex by reference and the number of vertices.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("stdmdlbltin.dll")]
        private static extern int mdlRefFile_setClip(IntPtr modelRef, ref DPoint2d points, int nverts);

        /// <summary>
        /// Native entry points that load and unload an MDL program by name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("stdmdlbltin.dll")]
        public static extern int mdlSystem_loadMdlProgram(string pathP, string taskIdP, string pArgument);

        [System.Runtime.InteropServices.DllImport("stdmdlbltin.dll")]
        public static extern int mdlSystem_unloadMdlProgram(string pName);

        /// <summary>
        /// Win32 GetShortPathName writes the short form of path into shortPath, up to
        /// shortPathLength characters, and returns its length.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetShortPathName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string path, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]  System.Text.StringBuilder shortPath, int shortPathLength);
    }
} // end namespace PW_ZALLERA
