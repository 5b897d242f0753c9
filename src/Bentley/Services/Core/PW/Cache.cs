/*
 * Keeps process-wide lookup tables so each project and document is built from the server once per
 * key and then reused until Clear runs. Projects and documents are created lazily on first
 * request. Saved searches are loaded all together from one server buffer the first time any search
 * accessor finds that table empty. Project, Document and SavedSearch reach each other through
 * these getters, so repeated navigation returns the same instances.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bentley.Services.Core.PW
{
    public static class Cache
    {
        private static Dictionary<int, Project> _projectCache = new Dictionary<int, Project>();
        private static Dictionary<int, SavedSearch> _searchCache = new Dictionary<int, SavedSearch>();
        private static Dictionary<string, Document> _documentCache = new Dictionary<string, Document>();

        public static void Clear()
        {
            // Fresh dictionaries replace the old ones, so objects already handed out stay usable
            // but later lookups rebuild them from the server.
            _projectCache = new Dictionary<int, Project>();
            _searchCache = new Dictionary<int, SavedSearch>();
            _documentCache = new Dictionary<string, Document>();
        }

        public static int GetCurrentPWUserID()
        {
            // Asks the server wrapper on every call; the ID is not stored in the cache.
            return (PWWrapper.aaApi_GetCurrentUserId());

        }

        public static int Size
        {
            // Counts entries across all three tables, with each saved search, project and document
            // counted once.
            get { return _projectCache.Count + _searchCache.Count + _documentCache.Count; }
        }

        public static Project GetProject(int projectId)
        {
            if (_projectCache.ContainsKey(projectId))
            {
                return _projectCache[projectId];
            }
            else
            {
                // A miss builds the Project, whose constructor queries the server, and stores it
                // so later calls with the same ID return this instance.
                Project project = new Project(projectId);
                _projectCache.Add(projectId, project);
                return project;
            }
        }

        public static SavedSearch GetSavedSearch(int queryId)
        {
            // An empty table triggers a full load; if the server has no saved searches the table
            // stays empty and each call queries again.
            if (_searchCache.Count == 0)
            {
                LoadAllSavedSearches();
            }

            // An ID not among the loaded searches gives null rather than an exception.
            return _searchCache.ContainsKey(queryId) ? _searchCache[queryId] : null;
        }

        public static Document GetDocument(int projectId, int documentId)
        {
            // Composite key, e.g. project 12 and document 345 give 12|345, so a document is cached
            // per project and document ID pair.
            string key = string.Format("{0}|{1}", projectId, documentId);

            if (_documentCache.ContainsKey(key))
            {
                return _documentCache[key];
            }
            else
            {
                Document document = new Document(projectId, documentId);
                _documentCache.Add(key, document);
                return document;
            }
        }

        private static void LoadAllSavedSearches()
        {
            System.IntPtr resultsPointer = PWWrapper.aaApi_SQueryDataBufferSelectAll();
            int rowCount = PWWrapper.aaApi_DmsDataBufferGetCount(resultsPointer);

            for (int index = 0; index < rowCount; index++)
            {
                // Each SavedSearch copies its row's values into properties while it is built,
                // which is why the buffer can be freed after the loop; a repeated QueryId would
                // make Add throw.
                SavedSearch search = new SavedSearch(resultsPointer, index);
                _searchCache.Add(search.QueryId, search);
            }

            PWWrapper.aaApi_DmsDataBufferFree(resultsPointer);
        }

        internal static SavedSearches GetAllSavedSearches()
        {
            if (_searchCache.Count == 0)
            {
                LoadAllSavedSearches();
            }

            // The list is a snapshot of the values at this moment, so later cache changes do not
            // alter the returned collection.
            List<SavedSearch> searches = _searchCache.Values.ToList();
            return new SavedSearches(searches);
        }

        internal static SavedSearches GetSavedSearchesByProject(int projectId)
        {
            // Make sure all saved searches are loaded before filtering them by project.
            if (_searchCache.Count == 0)
            {
                LoadAllSavedSearches();
            }
            
            // Filtering happens in memory on the loaded searches; a project with none gives an
            // empty collection.
            List<SavedSearch> searches = _searchCache.Values.Where(search => search.ProjectId == projectId).ToList();
            return new SavedSearches(searches);
        }


    }
}
