// ProjectWise replacement: the client API calls the add-in makes, done for real over a datasource
// folder ($PW_DATASOURCES/<name>/datasource.xml, stored files in files/<projectId>/<file>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

public static class PWWrapper
{
    public enum DocumentProperty { Desc, Version, FileName, ProjectID }

    public enum FetchDocumentFlags { CopyOut }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int UpToDateHandler(int projectId, int documentId);

    [DllImport("dmscli.dll")]
    private static extern void dmscli_setUpToDateHandler(UpToDateHandler handler);

    // Kept in a field so the collector never frees what libdmscli.so calls back.
    private static readonly UpToDateHandler upToDateHandler = IsDocumentCopyUpToDate;

    private static XElement datasource;
    private static string datasourceFolder;
    private static int currentUserId;
    private static int datasourceHandle;
    private static List<XElement> selectedDocuments = new List<XElement>();
    private static List<XElement> selectedProjects = new List<XElement>();
    private static readonly Dictionary<IntPtr, List<object[]>> buffers = new Dictionary<IntPtr, List<object[]>>();
    private static int lastBuffer;

    static PWWrapper()
    {
        dmscli_setUpToDateHandler(upToDateHandler);
    }

    internal static void Open(string name, string userName = null, string password = null)
    {
        string folder = Path.Combine(Environment.GetEnvironmentVariable("PW_DATASOURCES"), name);
        datasource = XElement.Load(Path.Combine(folder, "datasource.xml"));
        datasourceFolder = folder;
        XElement user = datasource.Elements("user").FirstOrDefault(u => userName == null ? (string)u.Attribute("sso") == "true"
            : Text(u, "name") == userName && Text(u, "password") == password);
        currentUserId = user == null ? 0 : Id(user);
        datasourceHandle++;
    }

    private static void Close()
    {
        datasource = null;
        currentUserId = 0;
        selectedDocuments = new List<XElement>();
        selectedProjects = new List<XElement>();
    }

    /// <summary>
    /// The open datasource. Started from ProjectWise (PW_WORKDIR defined) with nothing signed in,
    /// the datasource named in PW_DATASOURCE is opened first; otherwise null when nothing is open.
    /// </summary>
    private static XElement Datasource
    {
        get
        {
            if (datasource == null && Environment.GetEnvironmentVariable("PW_WORKDIR") != null)
                Open(Environment.GetEnvironmentVariable("PW_DATASOURCE"));
            return datasource;
        }
    }

    private static int Id(XElement element)
    {
        return (int)element.Attribute("id");
    }

    private static string Text(XElement element, string attribute)
    {
        return (string)element?.Attribute(attribute) ?? "";
    }

    private static IEnumerable<XElement> AllProjects()
    {
        return Datasource?.Descendants("project") ?? Enumerable.Empty<XElement>();
    }

    private static XElement FindProject(int projectId)
    {
        return AllProjects().FirstOrDefault(p => Id(p) == projectId);
    }

    private static XElement FindDocument(int projectId, int documentId)
    {
        return FindProject(projectId)?.Elements("document").FirstOrDefault(d => Id(d) == documentId);
    }

    private static XElement At(List<XElement> selection, int index)
    {
        return index >= 0 && index < selection.Count ? selection[index] : null;
    }

    private static int SelectDocuments(IEnumerable<XElement> documents)
    {
        selectedDocuments = documents.ToList();
        return selectedDocuments.Count;
    }

    private static int SelectProjects(IEnumerable<XElement> projects)
    {
        selectedProjects = projects.ToList();
        return selectedProjects.Count;
    }

    private static string LocalCopyFolder(int projectId)
    {
        string folder = aaApi_GetWorkingDirectory();
        if (!folder.EndsWith("\\") && !folder.EndsWith("/"))
            folder += "\\";
        return folder + string.Format(projectId > 99999 ? "d{0:0000000}" : "dms{0:00000}", projectId);
    }

    private static string StoredFile(XElement document)
    {
        return Path.Combine(datasourceFolder, "files", Text(document.Parent, "id"), Text(document, "file"));
    }

    private static int IsDocumentCopyUpToDate(int projectId, int documentId)
    {
        XElement document = FindDocument(projectId, documentId);
        if (document == null)
            return 0;
        FileInfo stored = new FileInfo(StoredFile(document));
        FileInfo local = new FileInfo(LocalCopyFolder(projectId) + "\\" + Text(document, "file"));
        bool upToDate = local.Exists && local.Length == stored.Length &&
            (local.LastWriteTimeUtc == stored.LastWriteTimeUtc ||
             File.ReadAllBytes(local.FullName).SequenceEqual(File.ReadAllBytes(stored.FullName)));
        return upToDate ? 1 : 0;
    }

    // Session / API

    public static void aaApi_Initialize(int flags)
    {
    }

    public static bool aaApi_GetAPIVersion(ref int major, ref int minor, ref int build, ref int revision)
    {
        // The numbers come from this assembly's own version, not from an installed ProjectWise
        // client as in the real API.
        Version version = typeof(PWWrapper).Assembly.GetName().Version;
        major = version.Major;
        minor = version.Minor;
        build = version.Build;
        revision = version.Revision;
        return true;
    }

    public static void aaApi_Uninitialize()
    {
        Close();
    }

    public static int aaApi_GetCurrentUserId()
    {
        return Datasource == null ? 0 : currentUserId;
    }

    public static IntPtr aaApi_GetActiveDatasource()
    {
        return Datasource == null ? IntPtr.Zero : new IntPtr(datasourceHandle);
    }

    public static bool aaApi_LogoutByHandle(IntPtr handle)
    {
        if (datasource == null || handle != new IntPtr(datasourceHandle))
            return false;
        Close();
        return true;
    }

    public static string aaApi_GetWorkingDirectory()
    {
        return Environment.GetEnvironmentVariable("PW_WORKDIR") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pw_working") + "/";
    }

    /// <summary>
    /// The ids of a local copy: the project from its dms%05d (or d%07d) folder, the document by its
    /// file name within that project. Ids that cannot be found are left as they are.
    /// </summary>
    public static void mcmMain_GetDocumentIdByFilePath(string path, int flags, ref int projectId, ref int documentId)
    {
        string[] parts = path.Split('\\', '/');
        if (parts.Length < 2)
            return;
        string folder = parts[parts.Length - 2].ToLower();
        string number = folder.StartsWith("dms") ? folder.Substring(3) : folder.StartsWith("d") ? folder.Substring(1) : "";
        XElement project = int.TryParse(number, out int id) ? FindProject(id) : null;
        if (project == null)
            return;
        projectId = id;
        XElement document = project.Elements("document").FirstOrDefault(d =>
            string.Equals(Text(d, "file"), parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase));
        if (document != null)
            documentId = Id(document);
    }

    // Projects

    public static string GetProjectNamePath(int projectId)
    {
        XElement project = FindProject(projectId);
        return project == null ? "" : string.Join("\\", project.AncestorsAndSelf("project").Reverse().Select(p => Text(p, "name")));
    }

    public static string GetProjectNamePath2(int projectId)
    {
        return GetProjectNamePath(projectId);
    }

    public static int GetProjectNoFromPathNoCase(string path)
    {
        string[] names = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        XElement project = AllProjects().FirstOrDefault(p =>
            p.AncestorsAndSelf("project").Reverse().Select(a => Text(a, "name")).SequenceEqual(names, StringComparer.OrdinalIgnoreCase));
        return project == null ? -1 : Id(project);
    }

    public static int aaApi_SelectTopLevelProjects()
    {
        return SelectProjects(Datasource?.Elements("project") ?? Enumerable.Empty<XElement>());
    }

    public static int aaApi_SelectChildProjects(int parentId)
    {
        return SelectProjects(FindProject(parentId)?.Elements("project") ?? Enumerable.Empty<XElement>());
    }

    public static int aaApi_GetProjectId(int index)
    {
        XElement project = At(selectedProjects, index);
        return project == null ? 0 : Id(project);
    }

    // Documents

    public static string GetDocumentNamePath(int projectId, int documentId)
    {
        XElement document = FindDocument(projectId, documentId);
        return document == null ? "" : GetProjectNamePath(projectId) + "\\" + Text(document, "name");
    }

    public static int aaApi_SelectDocument(int projectId, int documentId)
    {
        XElement document = FindDocument(projectId, documentId);
        return SelectDocuments(document == null ? new XElement[0] : new[] { document });
    }

    public static int aaApi_SelectDocumentsByProjectId(int projectId)
    {
        return SelectDocuments(FindProject(projectId)?.Elements("document") ?? Enumerable.Empty<XElement>());
    }

    public static int aaApi_GetDocumentId(int index)
    {
        XElement document = At(selectedDocuments, index);
        return document == null ? 0 : Id(document);
    }

    public static string aaApi_GetDocumentStringProperty(DocumentProperty property, int index)
    {
        XElement document = At(selectedDocuments, index);
        switch (property)
        {
            case DocumentProperty.Desc: return Text(document, "description");
            case DocumentProperty.Version: return Text(document, "version");
            case DocumentProperty.FileName: return Text(document, "file");
            default: return "";
        }
    }

    public static int aaApi_GetDocumentNumericProperty(DocumentProperty property, int index)
    {
        XElement document = At(selectedDocuments, index);
        return document != null && property == DocumentProperty.ProjectID ? Id(document.Parent) : 0;
    }

    /// <summary>
    /// Writes the path of the document's local copy; an unknown document gives empty text.
    /// </summary>
    public static void aaApi_GetDocumentFileName(int projectId, int documentId, StringBuilder fileName, int length)
    {
        XElement document = FindDocument(projectId, documentId);
        fileName.Clear();
        // The length argument is ignored, so the path is never cut to fit the buffer size that the
        // caller passes.
        if (document != null)
            fileName.Append(LocalCopyFolder(projectId) + "\\" + Text(document, "file"));
    }

    /// <summary>
    /// The flags, the working directory, fileName and length are all ignored in this stub. The copy
    /// always goes to the dms folder under aaApi_GetWorkingDirectory, and fileName is left
    /// untouched. The real call fetches into the given working directory when one is passed and
    /// writes the fetched path into fileName.
    /// </summary>
    public static void aaApi_FetchDocumentFromServer(FetchDocumentFlags flags, int projectId, int documentId,
        string workingDirectory, StringBuilder fileName, int length)
    {
        XElement document = FindDocument(projectId, documentId);
        if (document == null)
            return;
        string folder = LocalCopyFolder(projectId);
        string local = folder + "\\" + Text(document, "file");
        Directory.CreateDirectory(folder);
        File.Copy(StoredFile(document), local, true);
        File.SetLastWriteTimeUtc(local, File.GetLastWriteTimeUtc(StoredFile(document)));
    }

    // Saved queries

    private static readonly string[] QueryFields = { "Name", "FileName", "Description", "Version" };
    private static readonly string[] FieldAttributes = { "name", "file", "description", "version" };

    private static IEnumerable<XElement> Queries()
    {
        return Datasource?.Elements("query") ?? Enumerable.Empty<XElement>();
    }

    private static bool Meets(XElement document, XElement criterion)
    {
        string value = Text(document, FieldAttributes[Array.IndexOf(QueryFields, Text(criterion, "field"))]);
        string wanted = Text(criterion, "value");
        if (Text(criterion, "relation") == "like")
            return Regex.IsMatch(value, "^" + Regex.Escape(wanted).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
        return string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Selects the documents of the query's project (and its sub-projects when the query says so)
    /// that meet every criteria group; criteria sharing a group are alternatives.
    /// </summary>
    public static int aaApi_SelectDocumentsBySavedQuery(int queryId)
    {
        XElement query = Queries().FirstOrDefault(q => Id(q) == queryId);
        XElement project = query == null ? null : FindProject((int)query.Attribute("project"));
        if (project == null)
            return SelectDocuments(new XElement[0]);
        var groups = query.Elements("criterion").GroupBy(c => Text(c, "group")).ToList();
        var documents = Text(query, "subprojects") == "true" ? project.Descendants("document") : project.Elements("document");
        return SelectDocuments(documents.Where(d => groups.All(g => g.Any(c => Meets(d, c)))));
    }

    // Data buffers

    private static IntPtr NewBuffer(List<object[]> rows)
    {
        IntPtr buffer = new IntPtr(++lastBuffer);
        buffers.Add(buffer, rows);
        return buffer;
    }

    /// <summary>
    /// Columns: 1 query id, 2 owner user id, 3 parent query id, 4 has criteria, 5 includes
    /// sub-projects, 6 name, 7 description, 8 project id, 9 search object type.
    /// </summary>
    public static IntPtr aaApi_SQueryDataBufferSelectAll()
    {
        return NewBuffer(Queries().Select(q => new object[] {
            Id(q), (int?)q.Attribute("owner") ?? 0, 0, q.Elements("criterion").Any() ? 1 : 0,
            Text(q, "subprojects") == "true" ? 1 : 0, Text(q, "name"), Text(q, "description"),
            (int?)q.Attribute("project") ?? 0, "Document" }).ToList());
    }

    /// <summary>
    /// Columns: 1 query id, 2 criterion id, 3 OR group, 4 flags, 5 property set, 6 property name,
    /// 7 property id, 8 relation (1 equal, 2 like), 9 field type (0 text), 10 field name.
    /// </summary>
    public static IntPtr aaApi_SQueryCriDataBufferSelect(int queryId)
    {
        XElement query = Queries().FirstOrDefault(q => Id(q) == queryId);
        var criteria = query?.Elements("criterion") ?? Enumerable.Empty<XElement>();
        return NewBuffer(criteria.Select((c, i) => new object[] {
            queryId, i + 1, (int?)c.Attribute("group") ?? 0, 0, Guid.Empty, Text(c, "field"),
            Array.IndexOf(QueryFields, Text(c, "field")) + 1, Text(c, "relation") == "like" ? 2 : 1, 0,
            Text(c, "field") }).ToList());
    }

    public static int aaApi_DmsDataBufferGetCount(IntPtr buffer)
    {
        return buffers[buffer].Count;
    }

    public static void aaApi_DmsDataBufferFree(IntPtr buffer)
    {
        buffers.Remove(buffer);
    }

    public static int aaApi_DmsDataBufferGetNumericProperty(IntPtr buffer, int propertyId, int index)
    {
        return (int)buffers[buffer][index][propertyId - 1];
    }

    public static string aaApi_DmsDataBufferGetStringProperty(IntPtr buffer, int propertyId, int index)
    {
        return (string)buffers[buffer][index][propertyId - 1];
    }

    public static Guid aaApi_DmsDataBufferGetGuidProperty(IntPtr buffer, int propertyId, int index)
    {
        return (Guid)buffers[buffer][index][propertyId - 1];
    }
}
