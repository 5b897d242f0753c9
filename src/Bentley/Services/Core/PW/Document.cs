/*
 * Represents one server document whose names, version and description are fetched once at
 * construction, with helpers to fetch a read-only copy and check whether the local copy is
 * current. Documents builds read-only lists either from a project's document selection or from
 * search result rows. Every element comes through Cache.GetDocument, so each project and document
 * pair maps to one shared instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Bentley.DgnPlatformNET;

namespace Bentley.Services.Core.PW
{
    public class Document
    {
        [DllImport(
           "dmscli.dll",
           CharSet = CharSet.Unicode,
           EntryPoint = "aaApi_IsDocumentCopyUpToDate")]
        public static extern bool aaApi_IsDocumentCopyUpToDate(int iProjectId, int iDocumentId);

        internal Document(int projectId, int documentId)
        {
            ProjectId = projectId;
            DocumentId = documentId;
            this.Path = PWWrapper.GetDocumentNamePath(ProjectId, DocumentId);

            // The select call comes first because the property reads that follow take index 0 of
            // that selection; the file name is then read into a 512-character buffer.
            PWWrapper.aaApi_SelectDocument(ProjectId, DocumentId);
            DocDescr = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.Desc, 0);
            DocVersion = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.Version, 0);
        
            StringBuilder sb = new StringBuilder(512);
            PWWrapper.aaApi_GetDocumentFileName(ProjectId, DocumentId, sb, 512);
            FileName = sb.ToString();
            // Name is the part after the last backslash, e.g. C:\work\plan.dgn gives plan.dgn; a
            // file name without backslashes is kept whole.
            Name = FileName.Split('\\').Last();
        }

        public int DocumentId { get; private set; }
        public int ProjectId { get; private set; }
        /// <summary>
        /// Resolved through the cache on each read rather than stored, so it returns the cached
        /// Project for this ID.
        /// </summary>
        public Project Project { get { return Cache.GetProject(ProjectId); } }
        public string Path { get; private set; }
        public string Name { get; private set; }
        public string FileName { get; private set; }
        public string DocVersion { get; private set; }
        public string DocDescr { get; private set; }
        public string AttachmentPath
        {
            get
            {
                string attachPath = null;

                // Example: project 42 and name plan.dgn give PW_WORKDIR:dms00042\plan.dgn, while
                // project 123456 gives PW_WORKDIR:d0123456\plan.dgn; the zero padding sets a
                // minimum width, so longer IDs are kept in full.
                if (ProjectId > 99999) // Assume this is a GUID document in the new 2012 WorkSpace
                    attachPath = string.Format(
                               @"PW_WORKDIR:d{0:0000000}\{1}", ProjectId, Name);
                else // assume standard pre 2012 WorkSpace document
                        attachPath = string.Format(
                              @"PW_WORKDIR:dms{0:00000}\{1}", ProjectId, Name);

                return attachPath;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public void GetReadOnlyCopy()
        {
           // Asks the server for a copy-out of this document by its project and document IDs; the
           // method returns nothing, so the caller gets no result from the call.
           PWWrapper.aaApi_FetchDocumentFromServer(PWWrapper.FetchDocumentFlags.CopyOut,
                   ProjectId, DocumentId, null, null, 0);
        }

        public bool IsLocalCopyUpToDate()
        {
           // While DRANOTRO_OFFLINE is defined, the local copy is always reported as current,
           // without asking the server.
           if (ConfigurationManager.IsVariableDefined("DRANOTRO_OFFLINE"))
                return true;

           return aaApi_IsDocumentCopyUpToDate(ProjectId, DocumentId);
        }
    }

    public class Documents : System.Collections.ObjectModel.ReadOnlyCollection<Document>
    {
        private Documents(IList<Document> list) : base(list) { }

        internal static Documents FromProject(int projectId)
        {
            // The select call returns the row count and fills a selection that GetDocumentId reads
            // by index, so all IDs are collected before Cache.GetDocument runs, since building a
            // new Document makes its own select call.
            int count = PWWrapper.aaApi_SelectDocumentsByProjectId(projectId);

            List<int> docIds = new List<int>();

            for (int i = 0; i < count; i++)
            {
                docIds.Add(PWWrapper.aaApi_GetDocumentId(i));
            }

            List<Document> docs = docIds.Select(documentId => Cache.GetDocument(projectId, documentId)).ToList();

            return new Documents(docs);
        }

        internal static Documents FromSearchResults(System.Data.DataTable results)
        {
            // Both columns are unboxed with an int cast, so they must hold Int32 values or an
            // InvalidCastException is thrown; rows naming the same document yield the same cached
            // instance.
            List<Document> documents =
                results.Rows.Cast<System.Data.DataRow>().Select(dataRow =>
                    Cache.GetDocument(
                        (int)dataRow["ProjectID"],
                        (int)dataRow["DocumentID"])).ToList();
            return new Documents(documents);
        }
    }
}
