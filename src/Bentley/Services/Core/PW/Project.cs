/*
 * Models a server project folder, deriving its name and parent from the folder path when built.
 * Child projects, documents and saved searches are queried again on each access rather than
 * stored. Projects builds read-only lists of top-level or child projects, taking each element from
 * Cache.GetProject so every project ID maps to one shared instance.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bentley.Services.Core.PW
{
    public class Project
    {
        /// <summary>
        /// Random per instance; since the cache reuses instances, it stays the same for one project
        /// until Cache.Clear.
        /// </summary>
        public string MyGuid = System.Guid.NewGuid().ToString();

        internal Project(int projectId)
        {
            ProjectId = projectId;
            this.Path = PWWrapper.GetProjectNamePath(ProjectId);
            // Example: path A\B\C gives Name C and parent path A\B, whose ID is looked up below; a
            // path with no backslash has no parent and gets -1.
            Name = Path.Split('\\').Last();

            var splitted = Path.Split('\\').ToList();
            if (splitted.Count == 1)
            {
                ParentId = -1;
            }
            else
            {
                splitted.RemoveAt(splitted.Count - 1);
                string parentPath = splitted.Aggregate((a, b) => a + "\\" + b);

                ParentId = PWWrapper.GetProjectNoFromPathNoCase(parentPath);
            }
        }

        public int ParentId { get; private set; }
        /// <summary>
        /// A ParentId of -1 marks a top-level project and gives null; any other ID is resolved
        /// through the cache.
        /// </summary>
        public Project Parent { get { return ParentId == -1 ? null : Cache.GetProject(ParentId); } }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public Projects ChildProjects { get { return Projects.FromChildren(this.ProjectId); } }
        public Documents Documents { get { return Bentley.Services.Core.PW.Documents.FromProject(this.ProjectId); } }
        public SavedSearches SavedSearches { get { return Cache.GetSavedSearchesByProject(this.ProjectId); } }

        public int ProjectId { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Projects : System.Collections.ObjectModel.ReadOnlyCollection<Project>
    {
        private Projects(IList<Project> list) : base(list) { }

        public static Projects FromTopLevel()
        {
            // The count call makes a selection that GetProjectId reads by index, and all IDs are
            // read before any Project is built, since Project construction makes further server
            // calls.
            int count = PWWrapper.aaApi_SelectTopLevelProjects();

            List<int> projIds = new List<int>();
            for (int i = 0; i < count; i++)
            {
                projIds.Add(PWWrapper.aaApi_GetProjectId(i));
            }

            List<Project> projects = projIds.Select(Cache.GetProject).ToList();

            return new Projects(projects);
        }

        internal static Projects FromChildren(int parentId)
        {
            // Same pattern as FromTopLevel, limited to the direct children of parentId.
            int count = PWWrapper.aaApi_SelectChildProjects(parentId);

            List<int> projIds = new List<int>();
            for (int i = 0; i < count; i++)
            {
                projIds.Add(PWWrapper.aaApi_GetProjectId(i));
            }

            List<Project> projects = projIds.Select(Cache.GetProject).ToList();

            return new Projects(projects);
        }
    }
}
