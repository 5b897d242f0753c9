using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Linq;
using System.Text;

using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.Services.Core.PW;
using Bentley.GeometryNET;

namespace PW_ZALLERA
{
    /// <summary>
    /// Configuration values relating to ProjectWise projects and documents.
    /// </summary>
    /// <remarks>This class contains the string identifiers of configuration variables.
    /// Look up the static methods for convenience acces to the values.
    /// Variables with "Project" in their name contains a ProjectWise project ID
    /// Variables with "Document" in their name contains a ProjectWise document ID
    /// </remarks>
    static class ProjectWiseConfig
    {
        private const string SearchProjectVariable = "PWADM_SEARCH_PROJECT_ID";
        private const string DefaultSearchVariable = "PWADM_DISCIPLINE_SEARCH";
        private const string ModelTemplateProjectVariable = "PWADM_MODEL_TEMPLATE_PROJECTID";
        private const string ModelTemplateDocumentVariable = "PWADM_MODEL_TEMPLATE_DOCUMENTID";
        private const string ModelTemplateLevelVariable = "PWADM_MODEL_TEMPLATE_LEVEL";
        private const string DrawingTemplateProjectVariable = "PWADM_DRAWING_TEMPLATE_PROJECTID";
        private const string DrawingTemplateDocumentVariable = "PWADM_DRAWING_TEMPLATE_DOCUMENTID";
        private const string RegionDataDocumentVariable = "PWADM_REGION_DATA_DOCUMENTID";
        private const string RegionDataProjectVariable = "PWADM_REGION_DATA_PROJECTID";
        private const string DrawingTemplateLevelVariable = "PWADM_DRAWING_TEMPLATE_LEVEL";
        private const string CoordinateSystemVariable = "PWADM_COORDINATE_SYSTEM";
        private const string FrameProjectVariable = "PWADM_FRAMES_PROJECTID";
        private const string FrameDocumentVariable = "PWADM_FRAMES_DOCUMENTID";
        private const string HelpProjectVariable = "PWADM_HELP_PROJECTID";
        private const string HelpDocumentVariable = "PWADM_HELP_DOCUMENTID";
        private const string TitleBlockCellsVariable = "PWADM_TITLEBLOCK_CELLS";
        private const string DefaultLevelSetupFolderId = "PWADM_DEFAULT_LEVEL_SETUP";
        private const string ProjectLevelSetupFolderId = "PWADM_PROJECT_LEVEL_SETUP";
        private const string ValidModelNamesDocumentId = "PWADM_VALID_MODELNAMES_DOCUMENTID";
        private const string ValidModelNamesProjectId = "PWADM_VALID_MODELNAMES_PROJECTID";
        private const string CheckCurrentModelName = "PWADM_CHECK_MODELNAMES";
        private const string PwSpatialRegions = "PWADM_PW_SPATIALREGIONS";

        private const string DrawingStringFormatVariable = "PWADM_DRAWING_STRING_FORMAT";
        private const string DefaultDrawingStringFormat = "FORMAT 1:SCALE";

        public static string UsePwSpatialRegions
        {
            get { return StringFromVariable(PwSpatialRegions); }
        }

        public static string CheckCurrentModelNameSwitch
        {
            get { return StringFromVariable(CheckCurrentModelName); }
        }
        /// <summary>
        /// When using discipline search, this variable can be used to override the default search for a new
        /// discipline. ''  or $(PWADM_DEFAULT_DISCIPLINE) at search means all regions found in file, else the
        /// defined LEVEL or regioncode from connection.xml.
        /// </summary>
        public static string DefaultSearchForDiscipline
        {
            get { return StringFromVariable(DefaultSearchVariable); }
        }

        /// <summary>
        /// Format string used when inserting strings from XML files
        /// </summary>
        public static string DrawingStringFormat
        {
            get
            {
                string ret = StringFromVariable(DrawingStringFormatVariable);
                // An undefined or empty variable falls back to "FORMAT 1:SCALE".
                return ret.Length > 0 ? ret : DefaultDrawingStringFormat;
            }
        }

        /// <summary>
        /// Gets the ProjectWise document associated with the current Microstation drawing.
        /// </summary>
        public static Document CurrentDocument
        {
            get
            {
                // The path is lowercased first, so the folder prefix test and the name comparison
                // below are both case-insensitive.
                string activeFile = Session.Instance.GetActiveDgnFile().GetFileName().ToLower();
                string filename = Path.GetFileName(activeFile);
                // Only the immediate parent folder is used. A working folder named "dms" or "d"
                // followed by digits is read as holding the project ID, e.g. "...\dms1234\a.dgn"
                // gives project 1234.
                string parentDir = Path.GetFileName(Path.GetDirectoryName(activeFile));
                // A folder name of 3 characters or fewer is rejected, so "dms" alone or a short
                // "d12" never reaches the parse.
                if (parentDir != null && parentDir.Length > 3)
                {
                    string dmsDirNumber = "";
                    // "dms" is tested before "d" because every "dms" folder also starts with "d".
                    // Swapping the order would leave "ms1234", which fails to parse.
                    if (parentDir.StartsWith("dms"))
                    {
                        dmsDirNumber = parentDir.Substring(3);
                    }
                    else if (parentDir.StartsWith("d"))
                    {
                        dmsDirNumber = parentDir.Substring(1);
                    }

                    if (dmsDirNumber.Length > 0)
                    {
                        string fileNameWoExt = Path.GetFileNameWithoutExtension(filename);
                        int projectId;
                        // A non-numeric remainder such as "docs" falls through and returns null
                        // rather than throwing.
                        if (int.TryParse(dmsDirNumber, out projectId))
                        {
                            Project proj = Cache.GetProject(projectId);
                            // A document matches with or without its extension, so "a.dgn" is
                            // found whether it is stored as "a.dgn" or "a". The first match wins
                            // if both exist.
                            return proj.Documents.FirstOrDefault((Document document) => (document.Name.ToLower() == filename || document.Name.ToLower() == fileNameWoExt));
                        }
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Gets the ProjectWise project associated with the current drawing.
        /// </summary>
        public static Project CurrentProject
        {
            get { return CurrentDocument?.Project; }
        }

        /// <summary>
        /// Gets the project with filename templates.
        /// </summary>
        public static Project SearchProject
        {
            get { return ProjectFromVariable(SearchProjectVariable); }
        }

        /// <summary>
        /// Gets the project document with sheet/model naming statements in an embedded .xml file.
        /// </summary>
        public static Document ModelTemplate
        {
            get { return DocumentFromVariables(ModelTemplateProjectVariable, ModelTemplateDocumentVariable); }
        }

        /// <summary>
        /// Gets the files in project to be used as region database for sheets.
        /// </summary>
        public static Document DrawingTemplate
        {
            get { return DocumentFromVariables(DrawingTemplateProjectVariable, DrawingTemplateDocumentVariable); }
        }

        /// <summary>
        /// Gets the files in project to be used as frame sizes and info for frame insert.
        /// </summary>
        public static Document FrameTemplate
        {
            get { return DocumentFromVariables(FrameProjectVariable, FrameDocumentVariable); }
        }

        /// <summary>
        /// Get .xml file with valid model names as specified by the project.
        /// </summary>
        public static List<String> ValidModelNames
        {
            get
            {
                var doc = DocumentFromVariables(ValidModelNamesProjectId, ValidModelNamesDocumentId);
                if (doc == null)
                    return null;
                // Always update the local cache
                if (!File.Exists(doc.FileName))
                {
                    doc.GetReadOnlyCopy();
                }
                else
                {
                    if (!doc.IsLocalCopyUpToDate())
                    {
                        doc.GetReadOnlyCopy();
                    }
                }

                if (doc != null)
                {
                    string[] modelNames = null;
                    {
                        if (DgnHelper.IsCfgVariableDefined("PW_WORKDIR"))
                        {
                            var pwWorkDir = ConfigurationManager.GetVariable("PW_WORKDIR");
                            // AttachmentPath carries a "PW_WORKDIR:" prefix that must be swapped
                            // for the configured working folder before the file system can open
                            // it. Without PW_WORKDIR defined, nothing is read and the property
                            // returns null.
                            var replaceWorkDir = doc.AttachmentPath.Replace("PW_WORKDIR:", pwWorkDir);
                            // One model name per line. The system ANSI code page is used, so a
                            // file saved in another encoding may misread non-ASCII names.
                            modelNames = System.IO.File.ReadAllLines(replaceWorkDir, System.Text.Encoding.Default);
                        }
                    }
                    if (modelNames != null)
                    {
                        // Convert string[] to List<string>;
                        var validModelNamesList = new List<string>(modelNames);
                        // The names are sorted ordinally by the current culture, so callers get a
                        // stable order regardless of the file's order.
                        validModelNamesList.Sort();
                        return validModelNamesList;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the region names and shapes found in the project ModelTemplate document.
        /// </summary>
        public static List<SearchRegion> ModelTemplateRegions
        {
            get { return SearchRegions(ModelTemplate, ModelTemplateLevelVariable); }
        }

        /// <summary>
        /// Gets the region names and shapes found in the project DrawingTemplate document.
        /// </summary>
        public static List<SearchRegion> DrawingTemplateRegions
        {
            get { return SearchRegions(DrawingTemplate, DrawingTemplateLevelVariable); }
        }

        public static List<SearchRegion> LocalTemplateRegions
        {
            get { return SearchLocalRegions(); }
        }

        /// <summary>
        /// Gets the cell names used as title blocks (internal cell names).
        /// Contents are one name per line string.
        /// </summary>
        public static string TitleBlockCells
        {
            get { return StringFromVariable(TitleBlockCellsVariable); }
        }

        /// <summary>
        /// Gets the ReadMe.txt file from the project.
        /// </summary>
        public static Document HelpFile
        {
            get
            {
                var doc = DocumentFromVariables(HelpProjectVariable, HelpDocumentVariable);
                if (doc == null)
                    return null;
                // Always update the local cache
                if (!File.Exists(doc.FileName))
                {
                    doc.GetReadOnlyCopy();
                }
                else
                {
                    if (!doc.IsLocalCopyUpToDate())
                    {
                        doc.GetReadOnlyCopy();
                    }
                }
                return doc;
            }
        }

        /// <summary>
        /// Gets the xml file from the project shared files.
        /// </summary>
        public static Document RegionDataXmlFile
        {
            get
            {
                var doc = DocumentFromVariables(RegionDataProjectVariable, RegionDataDocumentVariable);
                if (doc == null)
                    return null;
                // Always update the local cache
                if (!File.Exists(doc.FileName))
                {
                    doc.GetReadOnlyCopy();
                }
                else
                {
                    if (!doc.IsLocalCopyUpToDate())
                    {
                        doc.GetReadOnlyCopy();
                    }
                }
                return doc;
            }
        }

        public static List<FrameRegion> DrawingFrameSizes
        {
            get { return GetFrameSizesInFile(FrameTemplate); }
        }

        public static string CoordinateSystem
        {
            get { return StringFromVariable(CoordinateSystemVariable); }
        }
        #region Read ConfigurationManager helper methods

        /// <summary>
        /// Gets the value of the specified configuration variable.
        /// </summary>
        /// <param name="variableName">Name of the configuration variable</param>
        /// <returns>int -1 if the variable isn't defined or the assigned value is invalid.
        /// Else returns the assigned number.</returns>
        private static int IntFromVariable(string variableName)
        {
            // Returns -1 both for an undefined variable and for a value that does not parse, so
            // callers cannot tell the two apart.
            if (!ConfigurationManager.IsVariableDefined(variableName))
                return -1;
            int idOutput;
            string stringOutput = ConfigurationManager.GetVariable(variableName);
            return (int.TryParse(stringOutput, out idOutput)) ? idOutput : -1;
        }

        /// <summary>
        /// Gets the value of the specified configuration variable.
        /// </summary>
        /// <param name="variableName">Name of the configuration variable</param>
        /// <returns>string.Empty if variable doesn't exist or doesn't have a value.
        /// Else returns the value assigned to the variable.</returns>
        private static string StringFromVariable(string variableName)
        {
            if (!ConfigurationManager.IsVariableDefined(variableName))
                return string.Empty;
            // An undefined variable yields string.Empty, never null, so callers can test Length
            // directly.
            return ConfigurationManager.GetVariable(variableName);
        }

        /// <summary>
        /// Gets the project specified by the variable value in projectVariable.
        /// </summary>
        /// <param name="projectVariable">Variable name defined with a value of
        /// a ProjectWise project ID</param>
        /// <returns>A Project or null if the variable doesn't exist or is invalid</returns>
        private static Project ProjectFromVariable(string projectVariable)
        {
            if (!ConfigurationManager.IsVariableDefined(projectVariable))
            {
                return null;
            }
            else
            {
                int projectIdValue;
                string projectIdValueString = ConfigurationManager.GetVariable(projectVariable);
                // A non-numeric ID returns null with no message, unlike DocumentFromVariables,
                // which reports every failure.
                return (int.TryParse(projectIdValueString, out projectIdValue)) ? Cache.GetProject(projectIdValue) : null;
            }
        }

        /// <summary>
        /// Gets the document specified by the variable values in
        /// projectVariable and documentVariable.
        /// </summary>
        /// <param name="projectVariable">Variable name defined with a value of
        /// a ProjectWise project ID</param>
        /// <param name="documentVariable">Variable name defined with a value of
        /// a ProjectWise document ID</param>
        /// <returns>A Document or null if one of the variables don't exist or are invalid</returns>
        private static Document DocumentFromVariables(string projectVariable, string documentVariable)
        {
            // Each failure is reported in the message center and returns null. The project ID is
            // checked before the document variable is read.
            if (!ConfigurationManager.IsVariableDefined(projectVariable))
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "DocumentFromVariables: Variable " + projectVariable + " not defined.", "", OutputMessageAlert.None);
                return null;
            }
            int projectIdValue;
            string projectIdValueString = ConfigurationManager.GetVariable(projectVariable);
            if (!int.TryParse(projectIdValueString, out projectIdValue)) 
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "DocumentFromVariables: " + projectVariable + " does not contain a valid number (" + projectIdValueString + ")", "", OutputMessageAlert.None);
                return null;
            }
 
            if (!ConfigurationManager.IsVariableDefined(documentVariable))
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "DocumentFromVariables: Variable " + documentVariable + " not defined.", "", OutputMessageAlert.None);
                return null;
            }
            int documentIdValue;
            string documentIdValueString = ConfigurationManager.GetVariable(documentVariable);
            if (!int.TryParse(documentIdValueString, out documentIdValue)) 
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "DocumentFromVariables: " + documentVariable + " does not contain a valid number (" + documentIdValueString + ")", "", OutputMessageAlert.None);
                return null;
            }
            Document ret = Cache.GetDocument(projectIdValue, documentIdValue);
            // A document that resolves to the drawing currently open is returned as null, so
            // callers never open, copy or scan the active file as if it were a template. Note that
            // CurrentDocument is evaluated again on every call.
            return ret == CurrentDocument ? null : ret;
        }

        /// <summary>
        /// Gets the document with the given id from the fixed
        /// default LevelSetup project.
        /// </summary>
        /// <returns>A Document or null if the variable doesn't exist or is invalid</returns>
        public static Document LevelSetupFilesInDefaultProject(int documentId)
        {
            if (!ConfigurationManager.IsVariableDefined(DefaultLevelSetupFolderId))
            {
                return null;
            }
            int projectIdValue;
            string projectIdValueString = ConfigurationManager.GetVariable(DefaultLevelSetupFolderId);
            // A non-numeric project ID returns null silently.
            if (!int.TryParse(projectIdValueString, out projectIdValue)) return null;
            Document ret = Cache.GetDocument(projectIdValue, documentId);
            return ret == CurrentDocument ? null : ret;
        }


        /// <summary>
        /// Gets the document with the given id from the
        /// project LevelSetup project.
        /// </summary>
        /// <returns>A Document or null if the variable doesn't exist or is invalid</returns>
        public static Document LevelSetupFilesInCurrentProject(int documentId)
        {
            if (!ConfigurationManager.IsVariableDefined(ProjectLevelSetupFolderId))
            {
                return null;
            }
            int projectIdValue;
            string projectIdValueString = ConfigurationManager.GetVariable(ProjectLevelSetupFolderId);
            if (!int.TryParse(projectIdValueString,out projectIdValue)) return null;
            Document ret = Cache.GetDocument(projectIdValue, documentId);
            return ret == CurrentDocument ? null : ret;
        }

        /// <summary>
        /// Parse a template PW document to find regions and their enclosing shapes.
        /// </summary>
        /// <param name="templateDocument">A document containing shapes with a region number label a GraphicGruop.</param>
        /// <param name="levelVariable">Name of the configuration variable holding the level to search</param>
        /// <returns>A list of SearchRegions that can be applied to a file</returns>
        private static List<SearchRegion> SearchRegions(Document templateDocument, string levelVariable)
        {
            if (templateDocument == null)
                return null;

            string level = string.Empty;
            if (ConfigurationManager.IsVariableDefined(levelVariable))
            {
                level = ConfigurationManager.GetVariable(levelVariable);
            }

            // Always update the local cache
            if (!File.Exists(templateDocument.FileName))
            {
                templateDocument.GetReadOnlyCopy();
            }
            else
            {
                if (!templateDocument.IsLocalCopyUpToDate())
                {
                    templateDocument.GetReadOnlyCopy();
                }
            }

            if (!File.Exists(templateDocument.FileName))
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Warning, "File does not exists: " + templateDocument.FileName, "", OutputMessageAlert.Dialog);
                return null;
            }
            var connectorApp = Utilities.ComApp;
            // The template is opened in program mode, read-only, so it is never shown to the user
            // and is not locked for writing.
            DesignFile currentDesignFile = connectorApp.OpenDesignFileForProgram(templateDocument.FileName, true);

            // Generate a dictionary of text and surrounding shapes with matching graphics group number from the templateDocument
            Dictionary<int, SearchRegion> regionDict = new Dictionary<int, SearchRegion>(); // (groupNbr, coordinates)
            try
            {
                // Every model in the template is scanned into one dictionary. Elements sharing a
                // graphic group number across models are merged into the same region.
                foreach (ModelReference aModel in currentDesignFile.Models)
                {
                    ElementScanCriteria sc = new ElementScanCriteriaClass();
                    sc.ExcludeAllTypes();
                    sc.IncludeType(MsdElementType.msdElementTypeShape);
                    sc.IncludeType(MsdElementType.msdElementTypeText);
                    // With no level configured, all levels are scanned and the level name is prefixed
                    // to the region text. With a level, only that level is scanned and the plain text
                    // is used.
                    if (!string.IsNullOrEmpty(level))
                    {
                        sc.ExcludeAllLevels();
                        // The level name must exist in every model, or the Levels indexer lookup
                        // fails.
                        sc.IncludeLevel(aModel.Levels[level]);
                    }

                    var elems = aModel.Scan(sc);
                    var elements = elems.BuildArrayFromContents();
                    foreach (var elem in elements)
                    {
                        var graphicGroup = elem.GraphicGroup;

                        // A region is keyed by graphic group, so a text and its surrounding shape are
                        // paired only when they share the group number. A later element of the same
                        // type in a group overwrites the earlier one.
                        if (!regionDict.ContainsKey(graphicGroup))
                        {
                            regionDict.Add(graphicGroup, new SearchRegion(graphicGroup));
                        }
                        if (elem.Type == MsdElementType.msdElementTypeText)
                        {
                            var text = elem.AsTextElement();
                            regionDict[graphicGroup].Text = string.IsNullOrEmpty(level)
                                ? string.Format("[{0}] {1}", text.Level.Name, text.Text)
                                : text.Text;
                            // The text origin is converted from the template model into active model
                            // coordinates, so it can be placed in the open drawing.
                            regionDict[graphicGroup].TextOrigin = DgnHelper.RefPointToActive(aModel, text.Origin);
                            regionDict[graphicGroup].TextRotation = text.Rotation;
                        }
                        else
                        {
                            var shapeElm = elem.AsShapeElement();
                            regionDict[graphicGroup].Shape = shapeElm;
                            regionDict[graphicGroup].ModelFilename = aModel.DesignFile.Name;

                            // Search regions are rectangles aligned with axis
                            {
                                // The distance is reset before measuring, so a second shape in the
                                // same group never keeps a larger value from the first.
                                regionDict[graphicGroup].DiagonalDistance = 0;
                                if(shapeElm.VerticesCount >= 2)
                                {
                                    var firstVertex = shapeElm.get_Vertex(2);
                                    for (int i = 0; i < shapeElm.VerticesCount; i++)
                                    {
                                        var nextVertex = shapeElm.get_Vertex(i + 1);

                                        if(connectorApp.Point3dDistance(ref firstVertex, ref nextVertex) > regionDict[graphicGroup].DiagonalDistance)
                                        {
                                            regionDict[graphicGroup].DiagonalDistance = connectorApp.Point3dDistance(ref firstVertex, ref nextVertex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Make sure we close the DesignFile. If not, this prevents the interrupted file from being opened again later
                currentDesignFile.Close();
            }

            // The counter is shared across all groups, so unnamed regions get "001", "002" and so
            // on in dictionary order.
            var anonymous_region_nbr = 0;
            // Use temporary region names for missing region names
            foreach (var each in regionDict)
            {
                if(each.Value.Text == null)
                {
                    // A region with a shape but no text still gets a name, so it can pass IsValid
                    // and be listed.
                    each.Value.Text = (++anonymous_region_nbr).ToString("D3");
                }
            }
            var validRegions = regionDict.Values.Where(region => region.IsValid).ToList();
            // An empty result is returned as null, never as an empty list. Callers must test for
            // null.
            return validRegions.Count > 0 ? validRegions : null;
        }

        /// <summary>
        /// Same grouping as SearchRegions but on the active model. No file is opened and no level
        /// filter applies. The text origin is already in active coordinates, so it is not
        /// converted.
        /// </summary>
        private static List<SearchRegion> SearchLocalRegions()
        {
            Dictionary<int, SearchRegion> localRegions = new Dictionary<int, SearchRegion>();
            var connectorApp = Utilities.ComApp;

            ElementScanCriteria sc = new ElementScanCriteriaClass();
            sc.ExcludeAllTypes();
            sc.IncludeType(MsdElementType.msdElementTypeShape);
            sc.IncludeType(MsdElementType.msdElementTypeText);

            ElementEnumerator elems = connectorApp.ActiveModelReference.Scan(sc);
            var elements = elems.BuildArrayFromContents();
            foreach (Element elem in elements)
            {
                int graphicGroup = elem.GraphicGroup;

                if (!localRegions.ContainsKey(graphicGroup))
                {
                    localRegions.Add(graphicGroup, new SearchRegion(graphicGroup));
                }
                if (elem.Type == MsdElementType.msdElementTypeText)
                {
                    var text = elem.AsTextElement();
                    localRegions[graphicGroup].Text = string.Format("[{0}] {1}", text.Level.Name, text.Text);
                    localRegions[graphicGroup].TextOrigin = text.Origin;
                    localRegions[graphicGroup].TextRotation = text.Rotation;
                }
                else
                {
                    var shapeElm = elem.AsShapeElement();
                    localRegions[graphicGroup].Shape = shapeElm;
                    localRegions[graphicGroup].ModelFilename = connectorApp.ActiveModelReference.DesignFile.Name;

                    // Search regions are rectangles aligned with axis
                    {
                        localRegions[graphicGroup].DiagonalDistance = 0;
                        if (shapeElm.VerticesCount >= 2)
                        {
                            var firstVertex = shapeElm.get_Vertex(2);
                            for (int i = 0; i < shapeElm.VerticesCount; i++)
                            {
                                var nextVertex = shapeElm.get_Vertex(i + 1);

                                if (connectorApp.Point3dDistance(ref firstVertex, ref nextVertex) > localRegions[graphicGroup].DiagonalDistance)
                                {
                                    localRegions[graphicGroup].DiagonalDistance = connectorApp.Point3dDistance(ref firstVertex, ref nextVertex);
                                }
                            }
                        }
                    }
                }
            }
            var validRegions = localRegions.Values.Where(region => region.IsValid).ToList();
            // As above, no valid region gives null, not an empty list.
            return validRegions.Count > 0 ? validRegions : null;
        }

        /// <summary>
        /// Parse a template PW document to find frame sizes and origin points.
        /// </summary>
        /// <param name="templateDocument">A document containing frame shapes with a frame size label a GraphicGruop.
        /// CellElements named TitleBlockOrigin holds the origin point for matching Shape elements.</param>
        /// <returns>A list of FrameRegions that can be applied to a file</returns>
        private static List<FrameRegion> GetFrameSizesInFile(Document templateDocument)
        {
            if (templateDocument == null)
                return null;

            // Always update the local cache
            if (!File.Exists(templateDocument.FileName))
            {
                templateDocument.GetReadOnlyCopy();
            }
            else
            {
                if (!templateDocument.IsLocalCopyUpToDate())
                {
                    templateDocument.GetReadOnlyCopy();
                }
            }

            if (!File.Exists(templateDocument.FileName))
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "File does not exists: " + templateDocument.FileName, "", OutputMessageAlert.Dialog);
                return null;
            }
            var connectorApp = Utilities.ComApp;
            DesignFile currentDesignFile = connectorApp.OpenDesignFileForProgram(templateDocument.FileName, true);

            // Generate a dictionary of text and surrounding shapes with matching graphics group number from the templateDocument
            var regionDict = new Dictionary<int, FrameRegion>(); // (groupNbr, FrameSize)
            foreach (ModelReference aModel in currentDesignFile.Models)
            {
                ElementScanCriteria sc = new ElementScanCriteriaClass();
                sc.ExcludeAllTypes();
                sc.IncludeType(MsdElementType.msdElementTypeShape);
                sc.IncludeType(MsdElementType.msdElementTypeText);
                sc.IncludeType(MsdElementType.msdElementTypeCellHeader);

                ElementEnumerator elems = aModel.Scan(sc);
                var elements = elems.BuildArrayFromContents();
                foreach (Element elem in elements)
                {
                    // Only cells named "TitleBlockOrigin" and text or shapes on the level
                    // "Placering- och klippinfo" take part. Everything else is skipped before a
                    // group entry is created.
                    if (elem.Type == MsdElementType.msdElementTypeCellHeader)
                    {
                        var cell = elem.AsCellElement();
                        if (cell.Name != "TitleBlockOrigin")
                            continue;
                    }
                    else if (elem.Type == MsdElementType.msdElementTypeText || elem.Type == MsdElementType.msdElementTypeShape)
                    {
                        if (elem.Level.Name != "Placering- och klippinfo")
                            continue;
                    }

                    var graphicGroup = elem.GraphicGroup;

                    if (!regionDict.ContainsKey(graphicGroup))
                    {
                        regionDict.Add(graphicGroup, new FrameRegion(graphicGroup));
                    }
                    if (elem.Type == MsdElementType.msdElementTypeText)
                    {
                        var text = elem.AsTextElement();
                        regionDict[graphicGroup].Text = string.Format("[{0}] {1}", text.Level.Name, text.Text);
                        regionDict[graphicGroup].FormatName = text.Text;
                        var p = text.Origin;
                        // Z is dropped so the frame label lies in the XY plane whatever the
                        // template's elevation.
                        p.Z = 0;
                        regionDict[graphicGroup].TextOrigin = p;
                    }
                    else if (elem.Type == MsdElementType.msdElementTypeCellHeader)
                    {
                        var cell = elem.AsCellElement();
                        regionDict[graphicGroup].TitleBlockOrigin = cell.Origin;
                        // The flag marks that a title block origin was found, since a default
                        // origin point cannot be told apart from a real one at zero.
                        regionDict[graphicGroup].ValidTitleBlockOrigin = true;
                    }
                    else
                    {
                        var shape = elem.AsShapeElement();
                        regionDict[graphicGroup].Shape = shape;

                        // Frame sizes are rectangles aligned with axis (low, high, ignore Z)
                        // This is only used to find the closest frame size when formats are found and nothing is selected in Mstn.
                        {
                            var range = shape.Range;
                            // Uses the diagonal of the shape's range box. For example, a 420 by
                            // 297 rectangle gives about 514.4.
                            regionDict[graphicGroup].DiagonalDistance = connectorApp.Point3dDistance(ref range.High, ref range.Low);
                        }
                    }
                }
            }
            // Make sure we close the DesignFile. If not, this prevents the interrupted file from being opened again later
            currentDesignFile.Close();

            // Filter out non frame sizes and return
            {
                var validFrameSizes = regionDict.Values.Where(frameSize => frameSize.IsValid).ToList();
                // Frames failing IsValid are dropped, and an empty result returns null.
                return validFrameSizes.Count > 0 ? validFrameSizes : null;
            }
        }
        #endregion

        /// <summary>
        /// Method for selecting a value in a comboBox, and if the string isn't found,
        /// put the value in Text property.
        /// </summary>
        public static void SelectStringInComboBox(ComboBox targetCtrl, string value)
        {
            // FindStringExact is case-insensitive, so "a1" selects an item "A1".
            int idx = targetCtrl.FindStringExact(value);
            if (idx == -1)
            {
                // The selection is cleared before Text is set, so the typed value is not replaced
                // by a stale selected item.
                targetCtrl.SelectedIndex = -1;
                targetCtrl.Text = value;
                return;
            }
            targetCtrl.SelectedIndex = idx;
        }

        /// <summary>
        /// Method for selecting a value in a listBox, and if the string isn't found,
        /// put the value in Text property.
        /// </summary>
        public static void SelectStringInListBox(ListBox targetCtrl, string value)
        {
            int idx = targetCtrl.FindStringExact(value);
            if (idx == -1)
            {
                targetCtrl.SelectedIndex = -1;
                targetCtrl.Text = value;
                return;
            }
            targetCtrl.SelectedIndex = idx;
        }

        /// <summary>
        /// Call to initialize variables at add-in start
        /// </summary>
        static public void InitializeVariables()
        {
           // The search entry defines only a project ID, so null is passed for the document
           // variable.
           InitializeConfigurationVariable(SearchKey, SearchProjectVariable, null);
           InitializeConfigurationVariable(ModelTemplateKey, ModelTemplateProjectVariable, ModelTemplateDocumentVariable);
           InitializeConfigurationVariable(DrawingTemplateKey, DrawingTemplateProjectVariable, DrawingTemplateDocumentVariable);
           InitializeConfigurationVariable(FrameKey, FrameProjectVariable, FrameDocumentVariable);
           InitializeConfigurationVariable(ValidModelnamesKey, ValidModelNamesProjectId, ValidModelNamesDocumentId);
           InitializeConfigurationVariable(RegionDataKey, RegionDataProjectVariable, RegionDataDocumentVariable);
        }

        // Config variable keys from connection.xml
        private const string SearchKey = "PWADM_SEARCH";
        private const string ModelTemplateKey = "PWADM_MODEL_TEMPLATE";
        private const string DrawingTemplateKey = "PWADM_DRAWING_TEMPLATE";
        private const string FrameKey = "PWADM_FRAMES";
        private const string ValidModelnamesKey = "PWADM_VALID_MODELNAMES";
        private const string RegionDataKey = "PWADM_REGION_DATA";

        static bool InitializeConfigurationVariable(string configKey, string projectIdVarName, string documentIdVarName = null)
        {
            // Reads the PW path defined by the key, checks it, then writes the derived project and
            // document IDs into the *_PROJECTID and *_DOCUMENTID variables read by the properties
            // above. This must run before those properties are used.
            var configValue = ConfigurationManager.GetVariable(configKey);
            if (string.IsNullOrWhiteSpace(configValue))
            {
                var message = $"Failed to read config variable: {configKey}. Skipping setting variables {projectIdVarName} {documentIdVarName}.";
                MessageCenter.Instance.ShowMessage(MessageType.Error, message, message, MessageAlert.None);
                return false;
            }

            if (!PWUtils.IsValidPWPath(configValue))
            {
                var message = $"{configValue} is not a valid PW path. Skipping setting variables {projectIdVarName} {documentIdVarName}.";
                MessageCenter.Instance.ShowMessage(MessageType.Error, message, message, MessageAlert.None);
                return false;
            }

            var (projectId, docId) = PWUtils.GetIDsFromPath(configValue);

            // A valid path can still fail to resolve. A project ID of -1 stops before any variable
            // is defined.
            if(projectId == -1)
            {
                var message = $"Failed to retrieve projectId of {configValue}. Skipping setting variables {projectIdVarName} {documentIdVarName}.";
                MessageCenter.Instance.ShowMessage(MessageType.Error, message, message, MessageAlert.None);
                return false;
            }
            
            ConfigurationManager.DefineVariable(projectIdVarName, projectId.ToString());
            // The document variable is defined only when a name was given and the path resolved to
            // a document. A project-only path leaves it untouched.
            if (documentIdVarName != null && docId != -1)
                ConfigurationManager.DefineVariable(documentIdVarName, docId.ToString());
            return true;
        }        
    }
}
