/*
 * Runs document searches through native code and turns each hit list into a DataTable named
 * Documents. SearchForDocumentsByQueryName finds a saved query through PWWrapper and reads each
 * hit's properties by row index. SearchForDocsWithSpatial flattens its attributes into parallel
 * name and value arrays, then calls the 32-bit or 64-bit export chosen by process bitness. That
 * native search returns a row count, pointers to int arrays that Marshal.Copy reads, and string
 * arrays read at the same index. Both methods build their tables from NewDocumentsTable, so
 * callers see one column set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

public partial class PWSearch
      {
      /// <summary>
      /// The 32-bit declarations load this library and each X64 declaration loads SearchDllX64;
      /// Is64Bit picks which of a pair is called.
      /// </summary>
      private const string SearchDll = "PWSearch.dll";
      private const string SearchDllX64 = "PWSearchX64.dll";

      /// <summary>
      /// Tests the bitness of the running process, not of the operating system, so a 32-bit process
      /// on a 64-bit system still calls the SearchDll exports.
      /// </summary>
      private static bool Is64Bit()
         {
            return Environment.Is64BitProcess;
         }

      /// <summary>
      /// Copies length 32-bit integers from native memory into a new managed array; the pointer
      /// must cover at least that many ints.
      /// </summary>
      private static void MarshalUnmanagedIntArrayToManagedIntArray(IntPtr unmanagedArray, int length, out int[] managedArray)
         {
            managedArray = new int[length];
            Marshal.Copy(unmanagedArray, managedArray, 0, length);
         }

      /// <summary>
      /// The "Documents" table the searches return, with the columns of the file's other searches.
      /// </summary>
      private static System.Data.DataTable NewDocumentsTable()
         {
            // Every column but ProjectId and DocumentId holds text, so update dates and versions
            // are kept as the strings the searches hand back, not parsed.
            System.Data.DataTable dataTable = new System.Data.DataTable("Documents");

            dataTable.Columns.Add("DocumentGUID", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentFileName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentDescription", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentUpdateDate", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentVersion", System.Type.GetType("System.String"));
            dataTable.Columns.Add("ProjectId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("DocumentId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("ProjectPath", System.Type.GetType("System.String"));
            return dataTable;
         }

      /// <summary>
      /// Runs the saved query of that name (the first one when several share it) and returns one
      /// row per hit. A name no query has gives an empty table.
      /// </summary>
      public static System.Data.DataTable SearchForDocumentsByQueryName(string queryName, bool dgnFilesOnly)
         {
            // Zero means not found: the loop below stops at the first match, and a zero left after
            // it skips the search.
            int queryId = 0;
            IntPtr queries = PWWrapper.aaApi_SQueryDataBufferSelectAll();
            int queryCount = PWWrapper.aaApi_DmsDataBufferGetCount(queries);
            for (int i = 0; i < queryCount && queryId == 0; i++)
            {
               // Compares string property 6 of each saved query with queryName by exact,
               // case-sensitive string equality and takes numeric property 1 of that same entry as
               // the id; when entries 0 and 2 both match, the loop ends after entry 0.
               if (PWWrapper.aaApi_DmsDataBufferGetStringProperty(queries, 6, i) == queryName)
                  queryId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(queries, 1, i);
            }
            // The buffer is freed once the id has been copied out as an int, before the search
            // runs.
            PWWrapper.aaApi_DmsDataBufferFree(queries);

            // With no match the native search is not run and iTotalReturned stays 0, so the log
            // still reports 0 matches and the table comes back empty.
            int iTotalReturned = queryId == 0 ? 0 : PWWrapper.aaApi_SelectDocumentsBySavedQuery(queryId);
            BPSUtilities.WriteLog("Returned {0} matches", iTotalReturned);

            System.Data.DataTable dataTable = NewDocumentsTable();

            for (int i = 0; i < iTotalReturned; i++)
            {
               // Properties are read by row index, from 0 to iTotalReturned - 1, with no buffer
               // argument.
               string fileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.FileName, i);
               // With dgnFilesOnly set, only a .dgn extension in any case passes: Plan.DGN is
               // kept, while a name with no extension gives an empty extension and is skipped.
               if (dgnFilesOnly && !Path.GetExtension(fileName).Equals(".dgn", StringComparison.OrdinalIgnoreCase))
                  continue;

               // Only project id, document id and file name are filled; the other columns of the
               // row stay DBNull.
               System.Data.DataRow dataRow = dataTable.NewRow();
               // ProjectID and DocumentID differ in case from the ProjectId and DocumentId
               // columns; DataRow lookup falls back to a case-insensitive match, so the values
               // land in those columns.
               dataRow["ProjectID"] = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.ProjectID, i);
               dataRow["DocumentID"] = PWWrapper.aaApi_GetDocumentId(i);
               dataRow["DocumentFileName"] = fileName;
               dataTable.Rows.Add(dataRow);
            }
            return dataTable;
         }

      /// <summary>
      /// Spatial search: the native search with a lat/long box in place of the text filters.
      /// </summary>
      public static System.Data.DataTable SearchForDocsWithSpatial(int iProjectId,
       bool bSingleVersionOnly,
       string sName,
       bool bFileNameOnly,
       bool bPullNonSpatial,
       bool bUseCurrentFolder,
       string sDescription,
       string sAuthor,
       string sModifiedBy,
       bool bByCreationDate,
       int iRelDateCombo,
       SortedList<string, string> slAttributes,
       double dBottomLeftLatitude,
       double dBottomLeftLongitude,
       double dTopRightLatitude,
       double dTopRightLongitude,
       bool bMatchAllAttributes,
       bool bGoToNextProject)
         {
            // These stay at zero and null if the native call throws, which leads to the
            // empty-table path below.
            IntPtr projectIdsPtr = IntPtr.Zero;
            IntPtr documentIdsPtr = IntPtr.Zero;
            int iTotalReturned = 0;
            string[] documentGUIDAndVersionGUIDs = null;
            string[] documentNames = null;
            string[] documentFileNames = null;
            string[] descriptions = null;
            string[] updateDates = null;
            string[] versions = null;

            // The one caller passes no attributes at all.
            slAttributes = slAttributes ?? new SortedList<string, string>();
            // The attributes become two parallel arrays in the list's sorted key order, so index i
            // of sAttributes and sAttributeValues is one name and value pair; an empty list sends
            // two empty arrays with a count of 0.
            string[] sAttributes = new string[slAttributes.Count];
            string[] sAttributeValues = new string[slAttributes.Count];
            int iAttributeCount = 0;
            foreach (KeyValuePair<string, string> kvp in slAttributes)
            {
               sAttributes[iAttributeCount] = kvp.Key;
               sAttributeValues[iAttributeCount] = kvp.Value;
               iAttributeCount++;
            }
            Debug.WriteLine("Starting query...");
            try
            {
               // Both branches pass the same arguments and differ only in the export library.
               if (Is64Bit())
               {
                  iTotalReturned = PWSearch.SearchForDocumentsWithSpatialX64(iProjectId, bSingleVersionOnly, sName,
                     bFileNameOnly, bPullNonSpatial, bUseCurrentFolder, sDescription, sAuthor, sModifiedBy,
                     bByCreationDate, iRelDateCombo, sAttributes, sAttributeValues, slAttributes.Count,
                     dBottomLeftLatitude, dBottomLeftLongitude, dTopRightLatitude, dTopRightLongitude,
                     bMatchAllAttributes, bGoToNextProject, out projectIdsPtr, out documentIdsPtr,
                     out documentGUIDAndVersionGUIDs, out documentNames, out documentFileNames, out descriptions,
                     out updateDates, out versions);
               }
               else
               {
                  iTotalReturned = PWSearch.SearchForDocumentsWithSpatial(iProjectId, bSingleVersionOnly, sName,
                     bFileNameOnly, bPullNonSpatial, bUseCurrentFolder, sDescription, sAuthor, sModifiedBy,
                     bByCreationDate, iRelDateCombo, sAttributes, sAttributeValues, slAttributes.Count,
                     dBottomLeftLatitude, dBottomLeftLongitude, dTopRightLatitude, dTopRightLongitude,
                     bMatchAllAttributes, bGoToNextProject, out projectIdsPtr, out documentIdsPtr,
                     out documentGUIDAndVersionGUIDs, out documentNames, out documentFileNames, out descriptions,
                     out updateDates, out versions);
               }
            }
            catch (Exception e)
            {
               // A failed native call, such as a missing library or export, is logged and not
               // rethrown; iTotalReturned keeps 0 and the method returns an empty table.
               BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
            }
            BPSUtilities.WriteLog("Returned {0} matches", iTotalReturned);

            System.Data.DataTable dataTable = NewDocumentsTable();

            // DocumentGUID becomes the primary key, so within this table the column must be unique
            // and may not be null.
            DataColumn[] keyColumns = new DataColumn[1];
            keyColumns[0] = dataTable.Columns["DocumentGUID"];
            dataTable.PrimaryKey = keyColumns;

            // A count of zero or less builds no rows and leaves the pointers unread.
            if (iTotalReturned > 0)
            {
               int[] projectIDs = new int[iTotalReturned];
               // Each pointer is read as iTotalReturned ints, so each native id array must hold at
               // least that many entries.
               MarshalUnmanagedIntArrayToManagedIntArray(projectIdsPtr, iTotalReturned, out projectIDs);

               int[] documentIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(documentIdsPtr, iTotalReturned, out documentIDs);

               // Row i joins entry i of every returned array, so the string arrays must also hold
               // at least iTotalReturned elements.
               for (int i = 0; i < iTotalReturned; i++)
               {
                  System.Data.DataRow dataRow = dataTable.NewRow();
                  dataRow["ProjectID"] = projectIDs[i];
                  dataRow["DocumentID"] = documentIDs[i];
                  dataRow["DocumentGUID"] = documentGUIDAndVersionGUIDs[i];
                  dataRow["DocumentName"] = documentNames[i];
                  dataRow["DocumentFileName"] = documentFileNames[i];
                  dataRow["DocumentDescription"] = descriptions[i];
                  dataRow["DocumentUpdateDate"] = updateDates[i];
                  dataRow["DocumentVersion"] = versions[i];

                  try
                  {
                     // Adding fails when the key rule is broken, as for a GUID already in the
                     // table or a null one; that row is logged to the debug output and skipped. If
                     // three hits share a GUID, only the first is kept and the loop goes on.
                     dataTable.Rows.Add(dataRow);
                  }
                  catch (Exception e)
                  {
                     Debug.WriteLine(string.Format("Error: {0}\n{1}", e.Message, e.StackTrace));
                  }
               }
            }

            // Forces a blocking collection of every generation each time the spatial search
            // returns.
            System.GC.Collect();
            return dataTable;
         }

      // Native search entry points, one 64-bit and one 32-bit export each.

      [DllImport(SearchDllX64, CharSet = CharSet.Unicode, EntryPoint = "SearchForDocumentsWithStatesAndDatesAndReturnColumns")]
      private static extern int SearchForDocumentsWithStatesAndDatesAndReturnColumnsX64(int iProjectId, bool bSearchSubFolders,
         string sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
         string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, string sStateList, string sFileUpdatedAfter, string sFileUpdatedBefore, string sDocUpdatedAfter,
         string sDocUpdatedBefore, string[] sAdditionalColumns, int iAdditionalColumnCount, string sDelimiter,
         out IntPtr projectIds, out IntPtr documentIds, out string[] documentGUIDAndVersionGUIDs, out string[] documentNames,
         out string[] documentFileNames, out string[] descriptions, out string[] updateDates, out string[] versions,
         out string[] valuesList);

      /// <summary>
      /// Without EntryPoint the export name is the method name, so each 32-bit declaration's C#
      /// name must match its export exactly.
      /// </summary>
      [DllImport(SearchDll, CharSet = CharSet.Unicode)]
      private static extern int SearchForDocumentsWithStatesAndDatesAndReturnColumns(int iProjectId, bool bSearchSubFolders,
         string sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
         string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, string sStateList, string sFileUpdatedAfter, string sFileUpdatedBefore, string sDocUpdatedAfter,
         string sDocUpdatedBefore, string[] sAdditionalColumns, int iAdditionalColumnCount, string sDelimiter,
         out IntPtr projectIds, out IntPtr documentIds, out string[] documentGUIDAndVersionGUIDs, out string[] documentNames,
         out string[] documentFileNames, out string[] descriptions, out string[] updateDates, out string[] versions,
         out string[] valuesList);

      /// <summary>
      /// Same as the pair above minus the file update date bounds, leaving only document update
      /// dates; as with every X64 declaration, EntryPoint maps the C# name with the X64 suffix onto
      /// the export name without it.
      /// </summary>
      [DllImport(SearchDllX64, CharSet = CharSet.Unicode, EntryPoint = "SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumns")]
      private static extern int SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumnsX64(int iProjectId, bool bSearchSubFolders,
         string sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
         string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, string sStateList, string sDocUpdatedAfter, string sDocUpdatedBefore, string[] sAdditionalColumns,
         int iAdditionalColumnCount, string sDelimiter, out IntPtr projectIds, out IntPtr documentIds,
         out string[] documentGUIDAndVersionGUIDs, out string[] documentNames, out string[] documentFileNames,
         out string[] descriptions, out string[] updateDates, out string[] versions, out string[] valuesList);

      /// <summary>
      /// CharSet.Unicode passes every string parameter as UTF-16 wide characters, so the exports
      /// must take wide strings.
      /// </summary>
      [DllImport(SearchDll, CharSet = CharSet.Unicode)]
      private static extern int SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumns(int iProjectId, bool bSearchSubFolders,
         string sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
         string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, string sStateList, string sDocUpdatedAfter, string sDocUpdatedBefore, string[] sAdditionalColumns,
         int iAdditionalColumnCount, string sDelimiter, out IntPtr projectIds, out IntPtr documentIds,
         out string[] documentGUIDAndVersionGUIDs, out string[] documentNames, out string[] documentFileNames,
         out string[] descriptions, out string[] updateDates, out string[] versions, out string[] valuesList);

      /// <summary>
      /// The plain search has no state list, date bounds or extra columns, and it also returns a
      /// pointer to version sequences beside the id pointers.
      /// </summary>
      [DllImport(SearchDllX64, CharSet = CharSet.Unicode, EntryPoint = "SearchForDocuments")]
      private static extern int SearchForDocumentsX64(int iProjectId, bool bSearchSubFolders, string sFullText,
         bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
         string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, out IntPtr projectIds, out IntPtr documentIds, out IntPtr versionSequences,
         out string[] documentGUIDAndVersionGUIDs, out string[] documentNames, out string[] documentFileNames,
         out string[] descriptions, out string[] updateDates, out string[] versions);

      [DllImport(SearchDll, CharSet = CharSet.Unicode)]
      private static extern int SearchForDocuments(int iProjectId, bool bSearchSubFolders, string sFullText,
         bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
         string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, out IntPtr projectIds, out IntPtr documentIds, out IntPtr versionSequences,
         out string[] documentGUIDAndVersionGUIDs, out string[] documentNames, out string[] documentFileNames,
         out string[] descriptions, out string[] updateDates, out string[] versions);

      /// <summary>
      /// The int iItemType replaces the full-text and attribute-search inputs of
      /// SearchForDocuments; the name, file name, description and attribute filters remain.
      /// </summary>
      [DllImport(SearchDllX64, CharSet = CharSet.Unicode, EntryPoint = "SearchForDocumentsByItemType")]
      private static extern int SearchForDocumentsByItemTypeX64(int iProjectId, bool bSearchSubFolders, int iItemType,
         string sDocumentName, string sFileName, string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId,
         string[] sAttributes, string[] sAttributeValues, int iAttributeCount, out IntPtr projectIds, out IntPtr documentIds,
         out IntPtr versionSequences, out string[] documentGUIDAndVersionGUIDs, out string[] documentNames,
         out string[] documentFileNames, out string[] descriptions, out string[] updateDates, out string[] versions);

      [DllImport(SearchDll, CharSet = CharSet.Unicode)]
      private static extern int SearchForDocumentsByItemType(int iProjectId, bool bSearchSubFolders, int iItemType,
         string sDocumentName, string sFileName, string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId,
         string[] sAttributes, string[] sAttributeValues, int iAttributeCount, out IntPtr projectIds, out IntPtr documentIds,
         out IntPtr versionSequences, out string[] documentGUIDAndVersionGUIDs, out string[] documentNames,
         out string[] documentFileNames, out string[] descriptions, out string[] updateDates, out string[] versions);

      /// <summary>
      /// Same inputs as SearchForDocuments, but the results are pointers to original numbers and
      /// storage ids plus file names and mime types, with no GUIDs, names, descriptions, dates or
      /// versions.
      /// </summary>
      [DllImport(SearchDllX64, CharSet = CharSet.Unicode, EntryPoint = "SearchForDocumentsReturnFileNamesOriginalNos")]
      private static extern int SearchForDocumentsReturnFileNamesOriginalNosX64(int iProjectId, bool bSearchSubFolders,
         string sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
         string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, out IntPtr projectIds, out IntPtr documentIds, out IntPtr versionSequences,
         out IntPtr originalNumbers, out IntPtr storageIds, out string[] documentFileNames, out string[] mimeTypes);

      [DllImport(SearchDll, CharSet = CharSet.Unicode)]
      private static extern int SearchForDocumentsReturnFileNamesOriginalNos(int iProjectId, bool bSearchSubFolders,
         string sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
         string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, out IntPtr projectIds, out IntPtr documentIds, out IntPtr versionSequences,
         out IntPtr originalNumbers, out IntPtr storageIds, out string[] documentFileNames, out string[] mimeTypes);

      /// <summary>
      /// SearchForDocsWithSpatial calls this pair; the latitude and longitude of the bottom-left
      /// and top-right corners take the place of the full-text inputs, and no version sequences
      /// come back.
      /// </summary>
      [DllImport(SearchDllX64, CharSet = CharSet.Unicode, EntryPoint = "SearchForDocumentsWithSpatial")]
      private static extern int SearchForDocumentsWithSpatialX64(int iProjectId, bool bSingleVersionOnly, string sName,
         bool bFileNameOnly, bool bPullNonSpatial, bool bUseCurrentFolder, string sDescription, string sAuthor,
         string sModifiedBy, bool bByCreationDate, int iRelDateCombo, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, double dBottomLeftLatitude, double dBottomLeftLongitude, double dTopRightLatitude,
         double dTopRightLongitude, bool bMatchAllAttributes, bool bGoToNextProject, out IntPtr projectIds,
         out IntPtr documentIds, out string[] documentGUIDAndVersionGUIDs, out string[] documentNames,
         out string[] documentFileNames, out string[] descriptions, out string[] updateDates, out string[] versions);

      /// <summary>
      /// The caller reads the out pointers with Marshal.Copy only when the returned count is above
      /// zero.
      /// </summary>
      [DllImport(SearchDll, CharSet = CharSet.Unicode)]
      private static extern int SearchForDocumentsWithSpatial(int iProjectId, bool bSingleVersionOnly, string sName,
         bool bFileNameOnly, bool bPullNonSpatial, bool bUseCurrentFolder, string sDescription, string sAuthor,
         string sModifiedBy, bool bByCreationDate, int iRelDateCombo, string[] sAttributes, string[] sAttributeValues,
         int iAttributeCount, double dBottomLeftLatitude, double dBottomLeftLongitude, double dTopRightLatitude,
         double dTopRightLongitude, bool bMatchAllAttributes, bool bGoToNextProject, out IntPtr projectIds,
         out IntPtr documentIds, out string[] documentGUIDAndVersionGUIDs, out string[] documentNames,
         out string[] documentFileNames, out string[] descriptions, out string[] updateDates, out string[] versions);
      }
