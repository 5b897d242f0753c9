/*
 * Represents one stored server query, read from a row of a saved-search buffer, and runs it to get
 * matching documents. Search results come back as a table whose rows Documents.FromSearchResults
 * turns into cached Document objects. Criteria rows are fetched only when first asked for and then
 * kept on the instance. SavedSearches wraps lists produced by Cache, which loads every saved
 * search in a single pass.
 */
using System;
using System.Collections.Generic;
using PW_ZALLERA;
using Bentley.DgnPlatformNET;


namespace Bentley.Services.Core.PW
{
    public class SavedSearch
    {
        private SearchCriteria _searchCriteria;

        internal SavedSearch(IntPtr bufferPointer, int index)
        {
            // Columns 1 to 9 of the given row are read in turn, and the two flag columns become
            // true for any nonzero value; values are copied here, so the buffer may be freed once
            // construction is done.
            QueryId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 1, index);
            UserId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 2, index);
            ParentQueryId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 3, index);
            HasCriteria = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 4, index) != 0;
            HasSubItems = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 5, index) != 0;
            Name = PWWrapper.aaApi_DmsDataBufferGetStringProperty(bufferPointer, 6, index);
            Description = PWWrapper.aaApi_DmsDataBufferGetStringProperty(bufferPointer, 7, index);
            ProjectId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(bufferPointer, 8, index);
            SearchObjectType = PWWrapper.aaApi_DmsDataBufferGetStringProperty(bufferPointer, 9, index);
        }

        public int QueryId { get; private set; }
        public int UserId { get; private set; }
        public int ParentQueryId { get; private set; }
        public bool HasCriteria { get; private set; }
        public bool HasSubItems { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public int ProjectId { get; private set; }
        public Project Project { get { return Cache.GetProject(ProjectId); } }
        public string SearchObjectType { get; private set; }
        internal SearchCriteria SearchCriteria
        {
            // Loads the criteria on first access and keeps them, so later reads reuse the same
            // collection without another server query.
            get { return _searchCriteria ?? (_searchCriteria = SearchCriteria.FromSearch(QueryId)); }
        }

        public override string ToString()
        {
            return Name;
        }

        public Documents Execute()
        {
           const bool bDGNFilesOnly = false;
           // The search is looked up by Name rather than QueryId and is not limited to DGN files;
           // the row count goes to a debug message before the rows become Documents.
           System.Data.DataTable query_results = PWSearch.SearchForDocumentsByQueryName(Name, bDGNFilesOnly);
           DgnHelper.ShowMessage(OutputMessagePriority.Debug, "Saved search [" + Name + "] found " +
                   query_results.Rows.Count.ToString() + " files", "", Bentley.DgnPlatformNET.OutputMessageAlert.None);
            return Documents.FromSearchResults(query_results);
        }

        public Documents Execute(LatLong bottomLeft, LatLong topRight)
        {
            System.Windows.Forms.MessageBox.Show("Spatial searches are not implemented for MicroStation CONNECT.");
            return null;
        }

        /// <summary>
        /// Runs a spatial search inside the given project, bounded by the two corners, whose
        /// latitude and longitude are each passed on. Every other filter is passed as empty, false,
        /// zero or null, so only the project and the area narrow the result. A null project or
        /// corner throws NullReferenceException.
        /// </summary>
        public static Documents ExecuteCustomSpatial(Project project, LatLong bottomLeft, LatLong topRight)
        {
            bool singleVersionOnly = false;
            string name = "";
            bool fileNameOnly = false;
            bool pullNonSpatial = false;
            bool useCurrentFolder = false;
            string descr = "";
            string sAuthor = "";
            string modifiedBy = "";
            bool byCreationDate = false;
            int relDateCombo = 0;
            SortedList<string, string> customAttribs = null;
            bool matchAllAttribs = false;
            bool goToNextProject = false;

            // The following code actually executes the spatial part of the seacrch using PW C API's
            System.Data.DataTable query_results = PWSearch.SearchForDocsWithSpatial(project.ProjectId, singleVersionOnly, name,
                fileNameOnly, pullNonSpatial, useCurrentFolder, descr, sAuthor, modifiedBy, byCreationDate, relDateCombo,
                customAttribs, bottomLeft.Latitude, bottomLeft.Longitude, topRight.Latitude, topRight.Longitude,
                matchAllAttribs, goToNextProject);

            return Documents.FromSearchResults(query_results);
        }
    }

    public class SavedSearches : System.Collections.ObjectModel.ReadOnlyCollection<SavedSearch>
    {
        internal SavedSearches(IList<SavedSearch> list) : base(list) { }

        public static SavedSearches AllSavedSearches()
        {
            // Goes through the cache, so the first call loads all saved searches from the server
            // and later calls reuse them.
            return Cache.GetAllSavedSearches();
        }
    }
}
