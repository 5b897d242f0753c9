/*
 * Runs document searches through native search entry points and turns their parallel output arrays
 * into a DataTable with one row per match. Each public method flattens its managed filters
 * (attribute pairs, state lists, extra column names) into arrays or strings, calls the X64 entry
 * point when Is64Bit() is true and the other overload otherwise, then copies the unmanaged id
 * arrays into managed arrays with MarshalUnmanagedIntArrayToManagedIntArray. Row i of the table is
 * built from element i of every returned array, so all of them must hold at least iTotalReturned
 * entries. A native call that throws is logged and yields a table with its full column schema but
 * no rows, and every method ends by forcing a garbage collection.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Bentley.Interop.MicroStationDGN;

public partial class PWSearch
      {
      /// <summary>
      /// Searches with a state filter and both file and document update-date bounds, optionally
      /// adding each match's project path and extra named columns that come back as one delimited
      /// string per match. The date strings are handed to the native call unchanged. slAttributes,
      /// listStates and listColumns are all enumerated or copied before the call, so none of them
      /// may be null.
      /// </summary>
      public static System.Data.DataTable SearchForDocumentsWithStatesAndDatesAndReturnColumns(int iProjectId,
       bool bSearchSubFolders,
       string sFullText,
       bool bWholePhrase,
       bool bAnyWords,
       bool bSearchAttributes,
       string sDocumentName,
       string sFileName,
       string sDocumentDescription,
       bool bOriginalsOnly,
       int iEnvironmentId,
       SortedList<string, string> slAttributes,
       List<int> listStates,
       string sFileUpdatedAfter,
       string sFileUpdatedBefore,
       string sDocUpdatedAfter,
       string sDocUpdatedBefore,
       bool bGetPath,
       List<string> listColumns)
         {
            // Outputs start empty; if the native call throws before its result is assigned,
            // iTotalReturned stays 0 and the table below is returned with its columns but no rows.
            IntPtr projectIdsPtr = IntPtr.Zero;
            IntPtr documentIdsPtr = IntPtr.Zero;
            int iTotalReturned = 0;
            string[] documentGUIDAndVersionGUIDs = null;
            string[] documentNames = null;
            string[] documentFileNames = null;
            string[] descriptions = null;
            string[] updateDates = null;
            string[] versions = null;

            // At least one slot is allocated, so an empty attribute filter still passes a
            // one-element array, while the count argument in the call carries the real number;
            // with no attributes that count is 0 and the single slot stays null.
            string[] sAttributes = new string[Math.Max(slAttributes.Count, 1)];
            string[] sAttributeValues = new string[Math.Max(slAttributes.Count, 1)];
            // Extra column names go to the native side in this order, and each match's delimited
            // values are matched back to these names by the same index, so the order must not
            // change between the call and the row loop.
            string[] sAdditionalColumns = listColumns.ToArray();
            int iAdditionalColumnCount = 0;

            // SortedList enumerates in key order, so names and values are passed sorted by
            // attribute name, with pair i of one array matching pair i of the other.
            foreach (KeyValuePair<string, string> kvp in slAttributes)
            {
               sAttributes[iAdditionalColumnCount] = kvp.Key;
               sAttributeValues[iAdditionalColumnCount] = kvp.Value;
               iAdditionalColumnCount++;
            }

            string[] valuesList = null;
            Debug.WriteLine("Starting query...");

            // States are joined with commas, for example [3, 7, 12] becomes "3,7,12"; an empty
            // list gives an empty string.
            string sStateList = string.Empty;
            StringBuilder sbState = new StringBuilder();
            foreach (int state in listStates)
            {
               if (sbState.Length > 0) sbState.Append(",");
               sbState.Append(state);
            }
            sStateList = sbState.ToString();
            
            // The native side joins a match's extra column values with this separator and the same
            // character splits them below, so a value that itself contains it changes the number
            // of pieces.
            string sDelimiter = "^";

            try
            {
               // Both branches take the same arguments in the same order and fill the same out
               // parameters; only the entry point differs by process bitness.
               if (Is64Bit())
               {
                  iTotalReturned = PWSearch.SearchForDocumentsWithStatesAndDatesAndReturnColumnsX64(iProjectId,
                     bSearchSubFolders,
                     sFullText,
                     bWholePhrase,
                     bAnyWords,
                     bSearchAttributes,
                     sDocumentName,
                     sFileName,
                     sDocumentDescription,
                     bOriginalsOnly,
                     iEnvironmentId,
                     sAttributes,
                     sAttributeValues,
                     slAttributes.Count,
                     sStateList,
                     sFileUpdatedAfter,
                     sFileUpdatedBefore,
                     sDocUpdatedAfter,
                     sDocUpdatedBefore,
                     sAdditionalColumns,
                     sAdditionalColumns.Length,
                     sDelimiter,
                     out projectIdsPtr,
                     out documentIdsPtr,
                     out documentGUIDAndVersionGUIDs,
                     out documentNames,
                     out documentFileNames,
                     out descriptions,
                     out updateDates,
                     out versions,
                     out valuesList
                     );
               }
               else
               {
                  // This resolves to the overload with out parameters, not to this method, because
                  // the argument list differs.
                  iTotalReturned = PWSearch.SearchForDocumentsWithStatesAndDatesAndReturnColumns(iProjectId,
                        bSearchSubFolders,
                        sFullText,
                        bWholePhrase,
                        bAnyWords,
                        bSearchAttributes,
                        sDocumentName,
                        sFileName,
                        sDocumentDescription,
                        bOriginalsOnly,
                        iEnvironmentId,
                        sAttributes,
                        sAttributeValues,
                        slAttributes.Count,
                        sStateList,
                        sFileUpdatedAfter,
                        sFileUpdatedBefore,
                        sDocUpdatedAfter,
                        sDocUpdatedBefore,
                        sAdditionalColumns,
                        sAdditionalColumns.Length,
                        sDelimiter,
                        out projectIdsPtr,
                        out documentIdsPtr,
                        out documentGUIDAndVersionGUIDs,
                        out documentNames,
                        out documentFileNames,
                        out descriptions,
                        out updateDates,
                        out versions,
                        out valuesList
                        );
               }
            }
            catch (Exception e)
            {
               // The exception is logged and not rethrown; execution continues and the table is
               // built from whatever the outputs held when the call failed.
               BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
            }
            // The match count goes only to the debug output in this method.
            Debug.WriteLine(string.Format("Returned {0} matches", iTotalReturned));

            System.Data.DataTable dataTable = new System.Data.DataTable("Documents");

            // Fixed columns come first in this order; ProjectPath stays null unless bGetPath is
            // set.
            dataTable.Columns.Add("DocumentGUID", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentFileName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentDescription", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentUpdateDate", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentVersion", System.Type.GetType("System.String"));
            dataTable.Columns.Add("ProjectId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("DocumentId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("ProjectPath", System.Type.GetType("System.String"));

            // Every requested name ends up as a column: a name already present, such as
            // DocumentName, is not added twice, so its extra value later overwrites the base value
            // in that column for the row.
            foreach (string column in listColumns)
            {
               if (!dataTable.Columns.Contains(column)) dataTable.Columns.Add(column, System.Type.GetType("System.String"));
            }

            // DocumentGUID is the primary key, so a row whose GUID is null or already present
            // makes Rows.Add throw; the catch below skips that row and the first row with the GUID
            // is kept.
            DataColumn[] keyColumns = new DataColumn[1];
            keyColumns[0] = dataTable.Columns["DocumentGUID"];
            dataTable.PrimaryKey = keyColumns;

            // A path found here is used as it is; a project id not present is looked up through
            // PWWrapper for that row.
            SortedList<int, string> projectPaths = new SortedList<int, string>();

            // Nothing is read from the output pointers or string arrays unless the native call
            // reported at least one match.
            if (iTotalReturned > 0)
            {
               int[] projectIDs = new int[iTotalReturned];
               // The helper replaces the preallocated array through its out parameter with
               // iTotalReturned ints read from the unmanaged pointer, which must point to at least
               // that many values.
               MarshalUnmanagedIntArrayToManagedIntArray(projectIdsPtr, iTotalReturned, out projectIDs);

               int[] documentIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(documentIdsPtr, iTotalReturned, out documentIDs);

               for (int i = 0; i < iTotalReturned; i++)
               {
                  // NewRow gives a detached row with the table's schema; it joins the table only
                  // at Rows.Add, so a row that fails there leaves no trace.
                  System.Data.DataRow dataRow = dataTable.NewRow();
                  dataRow["DocumentId"] = documentIDs[i];
                  // "ProjectID" finds the ProjectId column because DataTable column lookup falls
                  // back to a case-insensitive match when no exact name exists.
                  dataRow["ProjectID"] = projectIDs[i];
                  dataRow["DocumentGUID"] = documentGUIDAndVersionGUIDs[i];
                  dataRow["DocumentName"] = documentNames[i];
                  dataRow["DocumentFileName"] = documentFileNames[i];
                  dataRow["DocumentDescription"] = descriptions[i];
                  dataRow["DocumentUpdateDate"] = updateDates[i];
                  dataRow["DocumentVersion"] = versions[i];

                  if (bGetPath)
                  {
                     string path = string.Empty;
                     // On a miss TryGetValue sets path to null, which the PWWrapper result then
                     // replaces.
                     if (!projectPaths.TryGetValue(projectIDs[i], out path))
                     {
                        path = PWWrapper.GetProjectNamePath(projectIDs[i]);
                     }
                     dataRow["ProjectPath"] = path;
                  } //getpath

                  // Extra values are used only when valuesList has an entry for every match; a
                  // shorter list leaves the extra columns null on every row.
                  if (valuesList.Length >= iTotalReturned)
                  {
                     //value lists joined together as delimited string
                     if (!string.IsNullOrEmpty(valuesList[i]))
                     {
                        // For columns [A, B], the string "x ^ y" splits into ["x ", " y"], which
                        // are trimmed to "x" and "y" when written.
                        string[] values = valuesList[i].Split(sDelimiter.ToCharArray());
                        //if it was called correctly, there will correspond number of values to the number of columns
                        if (values.Length == sAdditionalColumns.Length)
                        {
                           //contains at least count of columns
                           for (int j = 0; j < sAdditionalColumns.Length; j++)
                           {
                              // Value j goes into requested column j, and the check skips a name
                              // the table does not contain.
                              if (dataTable.Columns.Contains(sAdditionalColumns[j]))
                              {
                                 dataRow[sAdditionalColumns[j]] = values[j].Trim();
                              }
                           }
                        }
                        else
                        {
                           // On a count mismatch, for example three pieces for two columns, none
                           // of this row's extra values are written, yet the row itself is still
                           // added.
                           Debug.WriteLine(string.Format("Additional values length was {0} while list of columns contained {1} values.", values.Length, sAdditionalColumns.Length));
                        }
                     } //!empty
                  } //values count

                  try
                  {
                     // A ConstraintException from the primary key, or any other add failure, is
                     // caught here so that only this row is lost and the loop continues.
                     dataTable.Rows.Add(dataRow);
                  }
                  catch (Exception e)
                  {
                     Debug.WriteLine(string.Format("Error: {0}\n{1}", e.Message, e.StackTrace));
                  }
               }
               //Debug
               StringBuilder sbColumns = new StringBuilder();
               // The column dump is written to the debug output only when there were matches.
               foreach (DataColumn column in dataTable.Columns)
               {
                  sbColumns.Append(column.ColumnName + ";");
               }
               Debug.WriteLine(string.Format("Columns: {0}", sbColumns.ToString()));
            } //total returned
            // A full garbage collection is forced on every call, even when no rows were found,
            // before the table is returned.
            System.GC.Collect();
            return dataTable;
         }
      /// <summary>
      /// Same flow as the search above but without the file update-date bounds; only the document
      /// update dates reach the native call, in the positions just after the state string.
      /// </summary>
      public static System.Data.DataTable SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumns(int iProjectId,
       bool bSearchSubFolders,
       string sFullText,
       bool bWholePhrase,
       bool bAnyWords,
       bool bSearchAttributes,
       string sDocumentName,
       string sFileName,
       string sDocumentDescription,
       bool bOriginalsOnly,
       int iEnvironmentId,
       SortedList<string, string> slAttributes,
       List<int> listStates,
       string sDocUpdatedAfter,
       string sDocUpdatedBefore,
       bool bGetPath,
       List<string> listColumns)
         {
            IntPtr projectIdsPtr = IntPtr.Zero;
            IntPtr documentIdsPtr = IntPtr.Zero;
            int iTotalReturned = 0;
            string[] documentGUIDAndVersionGUIDs = null;
            string[] documentNames = null;
            string[] documentFileNames = null;
            string[] descriptions = null;
            string[] updateDates = null;
            string[] versions = null;

            // With attributes Type=Drawing and Area=North, these arrays become [Area, Type] and
            // [North, Drawing], since SortedList orders its keys.
            string[] sAttributes = new string[Math.Max(slAttributes.Count, 1)];
            string[] sAttributeValues = new string[Math.Max(slAttributes.Count, 1)];
            string[] sAdditionalColumns = listColumns.ToArray();
            int iAdditionalColumnCount = 0;

            // The counter doubles as the write index, so after the loop it equals
            // slAttributes.Count.
            foreach (KeyValuePair<string, string> kvp in slAttributes)
            {
               sAttributes[iAdditionalColumnCount] = kvp.Key;
               sAttributeValues[iAdditionalColumnCount] = kvp.Value;
               iAdditionalColumnCount++;
            }

            string[] valuesList = null;
            Debug.WriteLine("Starting query...");

            // With listStates [5] the result is just "5", with no trailing comma, because a comma
            // is written only before the second and later states.
            string sStateList = string.Empty;
            StringBuilder sbState = new StringBuilder();
            foreach (int state in listStates)
            {
               if (sbState.Length > 0) sbState.Append(",");
               sbState.Append(state);
            }
            sStateList = sbState.ToString();

            string sDelimiter = "^";

            try
            {
               // The X64 and other entry point are chosen per call; both receive the state string,
               // the two document date strings and the extra-column arrays in the same positions.
               if (Is64Bit())
               {
                  iTotalReturned = PWSearch.SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumnsX64(iProjectId,
                     bSearchSubFolders,
                     sFullText,
                     bWholePhrase,
                     bAnyWords,
                     bSearchAttributes,
                     sDocumentName,
                     sFileName,
                     sDocumentDescription,
                     bOriginalsOnly,
                     iEnvironmentId,
                     sAttributes,
                     sAttributeValues,
                     slAttributes.Count,
                     sStateList,
                     sDocUpdatedAfter,
                     sDocUpdatedBefore,
                     sAdditionalColumns,
                     sAdditionalColumns.Length,
                     sDelimiter,
                     out projectIdsPtr,
                     out documentIdsPtr,
                     out documentGUIDAndVersionGUIDs,
                     out documentNames,
                     out documentFileNames,
                     out descriptions,
                     out updateDates,
                     out versions,
                     out valuesList
                     );
               }
               else
               {
                  // Resolves to the out-parameter overload because of the argument list.
                  iTotalReturned = PWSearch.SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumns(iProjectId,
                        bSearchSubFolders,
                        sFullText,
                        bWholePhrase,
                        bAnyWords,
                        bSearchAttributes,
                        sDocumentName,
                        sFileName,
                        sDocumentDescription,
                        bOriginalsOnly,
                        iEnvironmentId,
                        sAttributes,
                        sAttributeValues,
                        slAttributes.Count,
                        sStateList,
                        sDocUpdatedAfter,
                        sDocUpdatedBefore,
                        sAdditionalColumns,
                        sAdditionalColumns.Length,
                        sDelimiter,
                        out projectIdsPtr,
                        out documentIdsPtr,
                        out documentGUIDAndVersionGUIDs,
                        out documentNames,
                        out documentFileNames,
                        out descriptions,
                        out updateDates,
                        out versions,
                        out valuesList
                        );
               }
            }
            catch (Exception e)
            {
               // Failures go to the BPSUtilities log, while the match count below goes only to the
               // debug output.
               BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
            }
            Debug.WriteLine(string.Format("Returned {0} matches", iTotalReturned));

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

            // Extra columns follow the fixed ones in listColumns order, all typed as strings
            // whatever the values look like.
            foreach (string column in listColumns)
            {
               if (!dataTable.Columns.Contains(column)) dataTable.Columns.Add(column, System.Type.GetType("System.String"));
            }

            // With the GUID as the key, the returned table holds at most one row per GUID even if
            // the native call returned more.
            DataColumn[] keyColumns = new DataColumn[1];
            keyColumns[0] = dataTable.Columns["DocumentGUID"];
            dataTable.PrimaryKey = keyColumns;

            SortedList<int, string> projectPaths = new SortedList<int, string>();

            if (iTotalReturned > 0)
            {
               int[] projectIDs = new int[iTotalReturned];
               // projectIdsPtr and documentIdsPtr must each hold iTotalReturned ints, and the
               // string arrays are indexed up to the same count.
               MarshalUnmanagedIntArrayToManagedIntArray(projectIdsPtr, iTotalReturned, out projectIDs);

               int[] documentIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(documentIdsPtr, iTotalReturned, out documentIDs);

               for (int i = 0; i < iTotalReturned; i++)
               {
                  System.Data.DataRow dataRow = dataTable.NewRow();
                  dataRow["DocumentId"] = documentIDs[i];
                  // ProjectID and DocumentId are set from the same index i, so the two arrays must
                  // be in the same match order as the string arrays.
                  dataRow["ProjectID"] = projectIDs[i];
                  dataRow["DocumentGUID"] = documentGUIDAndVersionGUIDs[i];
                  dataRow["DocumentName"] = documentNames[i];
                  dataRow["DocumentFileName"] = documentFileNames[i];
                  dataRow["DocumentDescription"] = descriptions[i];
                  dataRow["DocumentUpdateDate"] = updateDates[i];
                  dataRow["DocumentVersion"] = versions[i];

                  if (bGetPath)
                  {
                     string path = string.Empty;
                     // A hit skips the PWWrapper call entirely and reuses the stored path for this
                     // project id.
                     if (!projectPaths.TryGetValue(projectIDs[i], out path))
                     {
                        path = PWWrapper.GetProjectNamePath(projectIDs[i]);
                     }
                     dataRow["ProjectPath"] = path;
                  } //getpath

                  // When valuesList[i] is null or empty the row simply gets no extra values; the
                  // row is still added below.
                  if (valuesList.Length >= iTotalReturned)
                  {
                     //value lists joined together as delimited string
                     if (!string.IsNullOrEmpty(valuesList[i]))
                     {
                        // Each character of the delimiter string is a separator; with "^" that is
                        // a single character.
                        string[] values = valuesList[i].Split(sDelimiter.ToCharArray());
                        //if it was called correctly, there will correspond number of values to the number of columns
                        if (values.Length == sAdditionalColumns.Length)
                        {
                           //contains at least count of columns
                           for (int j = 0; j < sAdditionalColumns.Length; j++)
                           {
                              if (dataTable.Columns.Contains(sAdditionalColumns[j]))
                              {
                                 // Values are trimmed at both ends, so "  12 " is stored as "12",
                                 // while spaces inside a value are kept.
                                 dataRow[sAdditionalColumns[j]] = values[j].Trim();
                              }
                           }
                        }
                        else
                        {
                           // The mismatch is reported only to the debug output, with both counts
                           // so the two lists can be compared.
                           Debug.WriteLine(string.Format("Additional values length was {0} while list of columns contained {1} values.", values.Length, sAdditionalColumns.Length));
                        }
                     } //!empty
                  } //values count

                  try
                  {
                     // Row-level failures, including key violations, are swallowed so one bad
                     // match does not stop the rest.
                     dataTable.Rows.Add(dataRow);
                  }
                  catch (Exception e)
                  {
                     Debug.WriteLine(string.Format("Error: {0}\n{1}", e.Message, e.StackTrace));
                  }
               }
               //Debug
               StringBuilder sbColumns = new StringBuilder();
               foreach (DataColumn column in dataTable.Columns)
               {
                  sbColumns.Append(column.ColumnName + ";");
               }
               Debug.WriteLine(string.Format("Columns: {0}", sbColumns.ToString()));
            } //total returned
            // Forced collection runs here too, whether or not rows were added.
            System.GC.Collect();
            return dataTable;
         }
      /// <summary>
      /// Plainer search with no state, date or extra-column filters; each match also gets its
      /// version sequence, and with bGetPath paths come from PWWrapper.GetProjectNamePath2.
      /// </summary>
      public static System.Data.DataTable SearchForDocuments(int iProjectId,
       bool bSearchSubFolders,
       string sFullText,
       bool bWholePhrase,
       bool bAnyWords,
       bool bSearchAttributes,
       string sDocumentName,
       string sFileName,
       string sDocumentDescription,
       bool bOriginalsOnly,
       int iEnvironmentId,
       SortedList<string, string> slAttributes,
       bool bGetPath)
         {
            IntPtr projectIdsPtr = IntPtr.Zero;
            IntPtr documentIdsPtr = IntPtr.Zero;
            // A third unmanaged int array comes back here, holding one version sequence per match.
            IntPtr versionSequencesPtr = IntPtr.Zero;
            int iTotalReturned = 0;
            string[] documentGUIDAndVersionGUIDs = null;
            string[] documentNames = null;
            string[] documentFileNames = null;
            string[] descriptions = null;
            string[] updateDates = null;
            string[] versions = null;

            // These arrays are sized exactly to the attribute count, so with no attributes they
            // are zero-length, unlike the one-element arrays in the column-returning searches.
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
               // Both entry points receive the attribute arrays with their count and fill three
               // pointers and six string arrays.
               if (Is64Bit())
               {
                  iTotalReturned = PWSearch.SearchForDocumentsX64(iProjectId,
                     bSearchSubFolders,
                     sFullText,
                     bWholePhrase,
                     bAnyWords,
                     bSearchAttributes,
                     sDocumentName,
                     sFileName,
                     sDocumentDescription,
                     bOriginalsOnly,
                     iEnvironmentId,
                     sAttributes,
                     sAttributeValues,
                     slAttributes.Count,
                     out projectIdsPtr,
                     out documentIdsPtr,
                     out versionSequencesPtr,
                     out documentGUIDAndVersionGUIDs,
                     out documentNames,
                     out documentFileNames,
                     out descriptions,
                     out updateDates,
                     out versions
                     );
               }
               else
               {
                  iTotalReturned = PWSearch.SearchForDocuments(iProjectId,
                        bSearchSubFolders,
                        sFullText,
                        bWholePhrase,
                        bAnyWords,
                        bSearchAttributes,
                        sDocumentName,
                        sFileName,
                        sDocumentDescription,
                        bOriginalsOnly,
                        iEnvironmentId,
                        sAttributes,
                        sAttributeValues,
                        slAttributes.Count,
                        out projectIdsPtr,
                        out documentIdsPtr,
                        out versionSequencesPtr,
                        out documentGUIDAndVersionGUIDs,
                        out documentNames,
                        out documentFileNames,
                        out descriptions,
                        out updateDates,
                        out versions
                        );
               }
            }
            catch (Exception e)
            {
               BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);

               // Any inner exception is written as a second log entry after the message and stack
               // trace.
               if (e.InnerException != null)
                  BPSUtilities.WriteLog("Inner exception: {0}", e.InnerException);
            }
            // The match count is written to the log, including 0 after a failed call.
            BPSUtilities.WriteLog("Returned {0} matches", iTotalReturned);

            System.Data.DataTable dataTable = new System.Data.DataTable("Documents");

            dataTable.Columns.Add("DocumentGUID", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentFileName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentDescription", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentUpdateDate", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentVersion", System.Type.GetType("System.String"));
            // DocumentVersionSequence is an Int32 column filled from the third marshalled array.
            dataTable.Columns.Add("DocumentVersionSequence", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("ProjectId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("DocumentId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("ProjectPath", System.Type.GetType("System.String"));

            // The GUID key means a repeated or null GUID drops that row at Rows.Add.
            DataColumn[] keyColumns = new DataColumn[1];
            keyColumns[0] = dataTable.Columns["DocumentGUID"];
            dataTable.PrimaryKey = keyColumns;

            SortedList<int, string> projectPaths = new SortedList<int, string>();

            if (iTotalReturned > 0)
            {
               int[] projectIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(projectIdsPtr, iTotalReturned, out projectIDs);

               int[] documentIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(documentIdsPtr, iTotalReturned, out documentIDs);

               int[] versionSequences = new int[iTotalReturned];
               // versionSequencesPtr is read the same way as the id pointers and must also hold
               // iTotalReturned ints.
               MarshalUnmanagedIntArrayToManagedIntArray(versionSequencesPtr, iTotalReturned, out versionSequences);

               for (int i = 0; i < iTotalReturned; i++)
               {
                  System.Data.DataRow dataRow = dataTable.NewRow();
                  // "ProjectID" and "DocumentID" reach the ProjectId and DocumentId columns
                  // through case-insensitive column lookup.
                  dataRow["ProjectID"] = projectIDs[i];
                  dataRow["DocumentID"] = documentIDs[i];
                  dataRow["DocumentGUID"] = documentGUIDAndVersionGUIDs[i];
                  dataRow["DocumentName"] = documentNames[i];
                  dataRow["DocumentFileName"] = documentFileNames[i];
                  dataRow["DocumentDescription"] = descriptions[i];
                  dataRow["DocumentUpdateDate"] = updateDates[i];
                  dataRow["DocumentVersion"] = versions[i];
                  dataRow["DocumentVersionSequence"] = versionSequences[i];

                  if (bGetPath)
                  {
                     //PW dll
                     string path = string.Empty;
                     // A hit reuses the stored path; otherwise path is null until
                     // GetProjectNamePath2 replaces it.
                     if (!projectPaths.TryGetValue(projectIDs[i], out path))
                     {
                        path = PWWrapper.GetProjectNamePath2(projectIDs[i]);
                     }
                     dataRow["ProjectPath"] = path;
                  }

                  try
                  {
                     // Only this row is lost if the add fails; the error goes to the debug output.
                     dataTable.Rows.Add(dataRow);
                  }
                  catch (Exception e)
                  {
                     Debug.WriteLine(string.Format("Error: {0}\n{1}", e.Message, e.StackTrace));
                  }
               }
               //Debug
               StringBuilder sbColumns = new StringBuilder();
               foreach (DataColumn column in dataTable.Columns)
               {
                  sbColumns.Append(column.ColumnName + ";");
               }
               Debug.WriteLine(string.Format("Columns: {0}", sbColumns.ToString()));
            }

            // Forced collection before returning, as in the other searches.
            System.GC.Collect();
            return dataTable;
         }
      /// <summary>
      /// Searches by item type instead of full text: there are no full-text or attribute-search
      /// flags, and iItemType goes to the native call as its third argument, taking the value 12
      /// when the caller omits it.
      /// </summary>
      public static System.Data.DataTable SearchForDocumentsByItemType(int iProjectId,
       bool bSearchSubFolders,
       string sDocumentName,
       string sFileName,
       string sDocumentDescription,
       bool bOriginalsOnly,
       int iEnvironmentId,
       SortedList<string, string> slAttributes,
       bool bGetPath,
       int iItemType = 12
         )
         {
            IntPtr projectIdsPtr = IntPtr.Zero;
            IntPtr documentIdsPtr = IntPtr.Zero;
            // As in the plain search, a third unmanaged int array returns one version sequence per
            // match.
            IntPtr versionSequencesPtr = IntPtr.Zero;
            int iTotalReturned = 0;
            string[] documentGUIDAndVersionGUIDs = null;
            string[] documentNames = null;
            string[] documentFileNames = null;
            string[] descriptions = null;
            string[] updateDates = null;
            string[] versions = null;

            // Arrays are sized exactly to slAttributes.Count, so an empty filter passes
            // zero-length arrays with a count of 0.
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
               if (Is64Bit())
               {
                  // iItemType sits between bSearchSubFolders and sDocumentName in both entry
                  // points, so argument order matters when editing either call.
                  iTotalReturned = PWSearch.SearchForDocumentsByItemTypeX64(iProjectId,
                     bSearchSubFolders,
                     iItemType,
                     sDocumentName,
                     sFileName,
                     sDocumentDescription,
                     bOriginalsOnly,
                     iEnvironmentId,
                     sAttributes,
                     sAttributeValues,
                     slAttributes.Count,
                     out projectIdsPtr,
                     out documentIdsPtr,
                     out versionSequencesPtr,
                     out documentGUIDAndVersionGUIDs,
                     out documentNames,
                     out documentFileNames,
                     out descriptions,
                     out updateDates,
                     out versions
                     );
               }
               else
               {
                  iTotalReturned = PWSearch.SearchForDocumentsByItemType(iProjectId,
                        bSearchSubFolders,
                        iItemType,
                        sDocumentName,
                        sFileName,
                        sDocumentDescription,
                        bOriginalsOnly,
                        iEnvironmentId,
                        sAttributes,
                        sAttributeValues,
                        slAttributes.Count,
                        out projectIdsPtr,
                        out documentIdsPtr,
                        out versionSequencesPtr,
                        out documentGUIDAndVersionGUIDs,
                        out documentNames,
                        out documentFileNames,
                        out descriptions,
                        out updateDates,
                        out versions
                        );
               }
            }
            catch (Exception e)
            {
               BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);

               // The inner exception, when present, is logged as its own entry.
               if (e.InnerException != null)
                  BPSUtilities.WriteLog("Inner exception: {0}", e.InnerException);
            }
            // The count is logged even when it is 0 after a failure.
            BPSUtilities.WriteLog("Returned {0} matches", iTotalReturned);

            System.Data.DataTable dataTable = new System.Data.DataTable("Documents");

            dataTable.Columns.Add("DocumentGUID", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentFileName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentDescription", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentUpdateDate", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentVersion", System.Type.GetType("System.String"));
            // The schema matches the plain search, including the Int32 version sequence column.
            dataTable.Columns.Add("DocumentVersionSequence", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("ProjectId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("DocumentId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("ProjectPath", System.Type.GetType("System.String"));

            DataColumn[] keyColumns = new DataColumn[1];
            keyColumns[0] = dataTable.Columns["DocumentGUID"];
            // GUID primary key: a duplicate or null GUID drops the row at Rows.Add.
            dataTable.PrimaryKey = keyColumns;

            SortedList<int, string> projectPaths = new SortedList<int, string>();

            if (iTotalReturned > 0)
            {
               int[] projectIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(projectIdsPtr, iTotalReturned, out projectIDs);

               int[] documentIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(documentIdsPtr, iTotalReturned, out documentIDs);

               int[] versionSequences = new int[iTotalReturned];
               // The version sequence pointer must hold iTotalReturned ints like the two id
               // pointers.
               MarshalUnmanagedIntArrayToManagedIntArray(versionSequencesPtr, iTotalReturned, out versionSequences);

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
                  // Set from the same index i as the other fields, so all arrays must share one
                  // match order.
                  dataRow["DocumentVersionSequence"] = versionSequences[i];

                  if (bGetPath)
                  {
                     //PW dll
                     string path = string.Empty;
                     if (!projectPaths.TryGetValue(projectIDs[i], out path))
                     {
                        // Paths for this search also come from GetProjectNamePath2.
                        path = PWWrapper.GetProjectNamePath2(projectIDs[i]);
                     }
                     dataRow["ProjectPath"] = path;
                  }

                  try
                  {
                     // A failed add affects only this row.
                     dataTable.Rows.Add(dataRow);
                  }
                  catch (Exception e)
                  {
                     Debug.WriteLine(string.Format("Error: {0}\n{1}", e.Message, e.StackTrace));
                  }
               }
               //Debug
               StringBuilder sbColumns = new StringBuilder();
               foreach (DataColumn column in dataTable.Columns)
               {
                  sbColumns.Append(column.ColumnName + ";");
               }
               Debug.WriteLine(string.Format("Columns: {0}", sbColumns.ToString()));
            }

            // Forced collection before the table is returned.
            System.GC.Collect();
            return dataTable;
         }
      /// <summary>
      /// Returns storage details for matches: file names, MIME types, version sequences, original
      /// numbers and storage ids; the GUID, name, description, update date and version columns
      /// exist in the table but this method leaves them null.
      /// </summary>
      public static System.Data.DataTable SearchForDocumentsReturnFileNamesAndOriginalNos(int iProjectId,
       bool bSearchSubFolders,
       string sFullText,
       bool bWholePhrase,
       bool bAnyWords,
       bool bSearchAttributes,
       string sDocumentName,
       string sFileName,
       string sDocumentDescription,
       bool bOriginalsOnly,
       int iEnvironmentId,
       SortedList<string, string> slAttributes,
       bool bGetPath)
         {
            IntPtr projectIdsPtr = IntPtr.Zero;
            IntPtr documentIdsPtr = IntPtr.Zero;
            IntPtr versionSequencesPtr = IntPtr.Zero;
            // Five unmanaged int arrays come back, each holding one value per match, and all are
            // copied before any row is built.
            IntPtr originalNumbersPtr = IntPtr.Zero;
            IntPtr storageIdsPtr = IntPtr.Zero;

            int iTotalReturned = 0;
            // Only file names and MIME types come back as string arrays.
            string[] documentFileNames = null;
            string[] mimeTypes = null;

            // Exactly sized, so no attributes means zero-length arrays and a count of 0.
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
               if (Is64Bit())
               {
                  iTotalReturned = PWSearch.SearchForDocumentsReturnFileNamesOriginalNosX64(iProjectId,
                     bSearchSubFolders,
                     sFullText,
                     bWholePhrase,
                     bAnyWords,
                     bSearchAttributes,
                     sDocumentName,
                     sFileName,
                     sDocumentDescription,
                     bOriginalsOnly,
                     iEnvironmentId,
                     sAttributes,
                     sAttributeValues,
                     slAttributes.Count,
                     out projectIdsPtr,
                     out documentIdsPtr,
                     out versionSequencesPtr,
                     out originalNumbersPtr,
                     out storageIdsPtr,
                     out documentFileNames,
                     out mimeTypes
                     );
               }
               else
               {
                  iTotalReturned = PWSearch.SearchForDocumentsReturnFileNamesOriginalNos(iProjectId,
                        bSearchSubFolders,
                        sFullText,
                        bWholePhrase,
                        bAnyWords,
                        bSearchAttributes,
                        sDocumentName,
                        sFileName,
                        sDocumentDescription,
                        bOriginalsOnly,
                        iEnvironmentId,
                        sAttributes,
                        sAttributeValues,
                        slAttributes.Count,
                        out projectIdsPtr,
                        out documentIdsPtr,
                        out versionSequencesPtr,
                        out originalNumbersPtr,
                        out storageIdsPtr,
                        out documentFileNames,
                        out mimeTypes
                        );
               }
            }
            catch (Exception e)
            {
               BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);

               // The inner exception, when present, is logged as its own entry; unlike the other
               // searches, no match count is logged afterwards.
               if (e.InnerException != null)
                  BPSUtilities.WriteLog("Inner exception: {0}", e.InnerException);
            }

            System.Data.DataTable dataTable = new System.Data.DataTable("Documents");

            dataTable.Columns.Add("DocumentGUID", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentFileName", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentDescription", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentUpdateDate", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentVersion", System.Type.GetType("System.String"));
            dataTable.Columns.Add("DocumentVersionSequence", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("ProjectId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("DocumentId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("ProjectPath", System.Type.GetType("System.String"));
            // Three extra columns hold the original number, storage id and MIME type for each
            // match.
            dataTable.Columns.Add("DocumentOriginalNumber", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("DocumentStorageId", System.Type.GetType("System.Int32"));
            dataTable.Columns.Add("DocumentMimeType", System.Type.GetType("System.String"));

            // The key is the pair ProjectId and DocumentId, not the GUID, which stays null here;
            // two matches with the same pair keep only the first row.
            DataColumn[] keyColumns = new DataColumn[2];
            keyColumns[0] = dataTable.Columns["ProjectId"];
            keyColumns[1] = dataTable.Columns["DocumentId"];
            dataTable.PrimaryKey = keyColumns;

            SortedList<int, string> projectPaths = new SortedList<int, string>();

            if (iTotalReturned > 0)
            {
               int[] projectIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(projectIdsPtr, iTotalReturned, out projectIDs);

               int[] documentIDs = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(documentIdsPtr, iTotalReturned, out documentIDs);

               int[] versionSequences = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(versionSequencesPtr, iTotalReturned, out versionSequences);

               int[] originalNos = new int[iTotalReturned];
               // originalNumbersPtr and storageIdsPtr are read like the other pointers and must
               // each hold iTotalReturned ints.
               MarshalUnmanagedIntArrayToManagedIntArray(originalNumbersPtr, iTotalReturned, out originalNos);

               int[] storageIds = new int[iTotalReturned];
               MarshalUnmanagedIntArrayToManagedIntArray(storageIdsPtr, iTotalReturned, out storageIds);

               for (int i = 0; i < iTotalReturned; i++)
               {
                  System.Data.DataRow dataRow = dataTable.NewRow();
                  // Only the id, file name, sequence, original number, storage id and MIME type
                  // fields are filled for each row.
                  dataRow["ProjectID"] = projectIDs[i];
                  dataRow["DocumentID"] = documentIDs[i];
                  dataRow["DocumentFileName"] = documentFileNames[i];
                  dataRow["DocumentVersionSequence"] = versionSequences[i];
                  dataRow["DocumentOriginalNumber"] = originalNos[i];
                  dataRow["DocumentStorageId"] = storageIds[i];
                  dataRow["DocumentMimeType"] = mimeTypes[i];

                  if (bGetPath)
                  {
                     //PW dll
                     string path = string.Empty;
                     if (!projectPaths.TryGetValue(projectIDs[i], out path))
                     {
                        // Paths come from GetProjectNamePath2, used only when bGetPath is set.
                        path = PWWrapper.GetProjectNamePath2(projectIDs[i]);
                     }
                     dataRow["ProjectPath"] = path;
                  }

                  try
                  {
                     // A duplicate ProjectId and DocumentId pair makes this add throw, and the
                     // catch skips the row.
                     dataTable.Rows.Add(dataRow);
                  }
                  catch (Exception e)
                  {
                     Debug.WriteLine(string.Format("Error: {0}\n{1}", e.Message, e.StackTrace));
                  }
               }
               //Debug
               StringBuilder sbColumns = new StringBuilder();
               foreach (DataColumn column in dataTable.Columns)
               {
                  sbColumns.Append(column.ColumnName + ";");
               }
               Debug.WriteLine(string.Format("Columns: {0}", sbColumns.ToString()));
            }

            // Forced collection runs on every call before the table is returned.
            System.GC.Collect();
            return dataTable;
         }
      }
