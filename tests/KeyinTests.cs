// One test for each key-in job, run as the program joins them: the host started on the example drawing,
// the key-in sent through Session.Keyin, its dialog driven through its controls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using UStation;
using Xunit;

/// <summary>
/// Each test wraps its body in Ui, so dialogs opened by key-ins run on an STA thread, and calls
/// Start for a fresh working folder; tests share the static Host, Session and environment
/// variables, so they rely on the assembly-wide setting that turns off parallel test runs.
/// </summary>
public class KeyinTests : HostTest
{
    /// <summary>
    /// Attachment names as the host records them: the PW_WORKDIR prefix plus a backslash path.
    /// AttachNames is compared to these in the order the attachments were made.
    /// </summary>
    const string ModelTemplate = @"PW_WORKDIR:dms00043\modellregioner.dgn";
    const string DrawingTemplate = @"PW_WORKDIR:dms00043\ritningsregioner.dgn";
    const string LocalModels = @"PW_WORKDIR:dms00042\plan1.dgn";

    /// <summary>
    /// Matches anywhere in Messages since the last Start or Clear, so an earlier failed key-in in
    /// the same test also counts.
    /// </summary>
    static bool Failed => Printed("Key-in failed");

    /// <summary>Both templates and the drawing's own "Modell 2" attached.</summary>
    static void AttachThree()
    {
        // The key-ins run in the same order as the expected array, because Assert.Equal on
        // sequences also compares order.
        Keyin("PW_ZALLERA ATTACH MODELSHAPES");
        Keyin("PW_ZALLERA ATTACH DRAWINGSHAPES");
        Keyin("PW_ZALLERA ATTACH LOCALMODELS");
        Assert.Equal(new[] { ModelTemplate, DrawingTemplate, LocalModels }, AttachNames);
    }

    /// <summary>
    /// Meant to be called from a WhenShown callback on FrmLogin; the click runs the login at once,
    /// so the caller can read f.Visible right after to see whether the dialog stayed open.
    /// </summary>
    static void FillLogin(Form f, string datasource, string password = "hemligt")
    {
        Find<TextBox>(f, "textBoxDatasource").Text = datasource;
        Find<TextBox>(f, "textBoxUser").Text = "pwuser";
        Find<TextBox>(f, "textBoxPassword").Text = password;
        Find<Button>(f, "buttonLogin").PerformClick();
    }

    [Fact]
    public void Version() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA VERSION");
        // Only the fixed prefix is checked, since the text after "built " is not fixed here.
        Assert.Contains(Messages, m => m.Contains("Version: 1.0, built "));
    });

    [Fact]
    public void StartOutsideProjectWiseShowsLoginAtLoad() => Ui(() =>
    {
        bool shown = false;
        // Registered before Start, because without PW_WORKDIR the login dialog opens during Start
        // itself and blocks it; a handler added after Start would come too late.
        WhenShown("FrmLogin", f => { shown = true; Find<Button>(f, "buttonCancel").PerformClick(); });
        Start(fromProjectWise: false);
        Assert.True(shown);
        Assert.Null(OpenForm("FrmLogin"));
        Assert.False(Printed("Logged into Datasource"));
    });

    [Fact]
    public void StartFromProjectWiseInitializesVariables() => Ui(() =>
    {
        Start();
        // Project 42 is the drawing's folder (files/42 copied to dms00042) and 43 the templates'
        // folder (files/43 copied to dms00043); each template gets its own document id there.
        var expected = new Dictionary<string, string>
        {
            ["PWADM_SEARCH_PROJECT_ID"] = "42",
            ["PWADM_MODEL_TEMPLATE_PROJECTID"] = "43", ["PWADM_MODEL_TEMPLATE_DOCUMENTID"] = "1",
            ["PWADM_DRAWING_TEMPLATE_PROJECTID"] = "43", ["PWADM_DRAWING_TEMPLATE_DOCUMENTID"] = "2",
            ["PWADM_FRAMES_PROJECTID"] = "43", ["PWADM_FRAMES_DOCUMENTID"] = "3",
            ["PWADM_VALID_MODELNAMES_PROJECTID"] = "43", ["PWADM_VALID_MODELNAMES_DOCUMENTID"] = "4",
            ["PWADM_REGION_DATA_PROJECTID"] = "43", ["PWADM_REGION_DATA_DOCUMENTID"] = "5",
        };
        foreach (var pair in expected)
            Assert.Equal(pair.Value, ConfigurationManager.GetVariable(pair.Key));
        // Messages carry a severity prefix such as "Error: " or "Information: ", so this catches
        // any error printed during startup.
        Assert.DoesNotContain(Messages, m => m.StartsWith("Error"));
    });

    [Fact]
    public void LoginKeepsDialogOpenOnWrongDatasourceOrPasswordThenLogsIn() => Ui(() =>
    {
        Start();
        // Each flag starts at the value that fails its assertion, so the test fails if the
        // callback never runs.
        bool openAfterWrong = false, openAfterRight = true;
        WhenShown("FrmLogin", f =>
        {
            FillLogin(f, "Finns inte");
            FillLogin(f, "Exempel", "fel");
            openAfterWrong = f.Visible;
            FillLogin(f, "Exempel");
            openAfterRight = f.Visible;
        });
        // Returns only after FrmLogin closes, which the WhenShown callback does on the last
        // FillLogin.
        Keyin("PW_ZALLERA LOGIN");
        Assert.True(openAfterWrong);
        Assert.True(Printed("Error: Login: "));
        Assert.True(Printed("Error: Error User ID = 0"));
        Assert.False(openAfterRight);
        Assert.True(Printed("Information: Logged into Datasource Exempel with Username pwuser successfully."));
    });

    [Fact]
    public void Logout() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA LOGOUT");
        Assert.True(Printed("Information: Utloggad från ProjectWise"));
        Assert.False(Printed("Error"));
    });

    [Theory]
    [InlineData("MODELSHAPES", ModelTemplate)]
    [InlineData("DRAWINGSHAPES", DrawingTemplate)]
    public void AttachTemplateTogglesIt(string kind, string attachName) => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA ATTACH " + kind);
        Assert.Equal(new[] { attachName }, AttachNames);
        Keyin("PW_ZALLERA ATTACH " + kind);
        Assert.Empty(AttachNames);
        // "Default" is the active model of the example drawing, from which the attachment is
        // removed.
        Assert.True(Printed("Attachment removed from model Default: " + attachName));
    });

    [Fact]
    public void AttachLocalModelsAttachesModel2Once() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA ATTACH LOCALMODELS");
        // The drawing attaches its own model "Modell 2", with "-Modell 2" appended to the path as
        // the logical name; the second key-in finds that logical name already attached and adds
        // nothing.
        Assert.True(Printed(@"Attachment added to model Default: PW_WORKDIR:dms00042\plan1.dgn model Modell 2 logical PW_WORKDIR:dms00042\plan1.dgn-Modell 2"));
        Keyin("PW_ZALLERA ATTACH LOCALMODELS");
        Assert.Equal(new[] { LocalModels }, AttachNames);
        Assert.True(Printed(@"Information: Internal model already attached: PW_WORKDIR:dms00042\plan1.dgn-Modell 2"));
    });

    [Fact]
    public void OpenHelpFileCopiesItOutAndOpensIt() => Ui(() =>
    {
        Start();
        // The copy Start made is removed first, so the assertion shows the key-in fetched the file
        // itself; File.Delete does not throw if the file is already gone.
        string local = Path.Combine(Work, "dms00043/ReadMe.txt");
        File.Delete(local);
        Keyin("PW_ZALLERA OPEN HELPFILE");
        Assert.True(File.Exists(local));
        // The help file is opened through a single key-in sent to the host: "%" followed by the
        // quoted Windows-style local path.
        Assert.Equal(new[] { "% \"" + WorkDir + @"dms00043\ReadMe.txt" + "\"" }, Host.SentKeyins);
    });

    [Fact]
    public void CreateFrameRunsTheMacro() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA CREATE FRAME");
        Assert.Equal(new[] { "vba run CmdPlaceUtsnitt" }, Host.SentKeyins);
    });

    [Fact]
    public void DetachAllAsksFirst() => Ui(() =>
    {
        Start();
        AttachThree();
        var texts = new List<string>();
        // Answer registers a one-shot handler that removes itself after the first box, so the
        // second DETACH ALL needs its own Answer with Yes.
        Answer(DialogResult.No, texts);
        Keyin("PW_ZALLERA DETACH ALL");
        Assert.Equal(3, AttachNames.Count);
        Assert.Equal("Are you sure you wish to detach ALL references?", texts.Single());
        Answer(DialogResult.Yes);
        Keyin("PW_ZALLERA DETACH ALL");
        Assert.Empty(AttachNames);
    });

    /// <summary>
    /// MODELS detaches the local model attachment and TEMPLATES the two template attachments; the
    /// array holds what must remain.
    /// </summary>
    [Theory]
    [InlineData("MODELS", new[] { ModelTemplate, DrawingTemplate })]
    [InlineData("TEMPLATES", new[] { LocalModels })]
    public void DetachModelsOrTemplates(string mode, string[] left) => Ui(() =>
    {
        Start();
        AttachThree();
        Keyin("PW_ZALLERA DETACH " + mode);
        Assert.Equal(left, AttachNames);
        Assert.False(Failed);
    });

    [Theory]
    [InlineData("MODELS", new[] { ModelTemplate })]
    [InlineData("TEMPLATES", new[] { LocalModels })]
    public void DetachModelsOrTemplatesWithoutADrawingTemplate(string mode, string[] left) => Ui(() =>
    {
        // Replacing the key with "#" turns the drawing template line into one starting with "#",
        // so only the model template and the local model can be attached.
        Start(editCfg: cfg => cfg.Replace("PWADM_DRAWING_TEMPLATE =", "#"));
        Keyin("PW_ZALLERA ATTACH MODELSHAPES");
        Keyin("PW_ZALLERA ATTACH LOCALMODELS");
        Keyin("PW_ZALLERA DETACH " + mode);
        Assert.Equal(left, AttachNames);
        Assert.False(Failed);
    });

    [Fact]
    public void ClearCacheEmptiesIt() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA ATTACH MODELSHAPES");
        // Start clears the cache before the host starts, so a non-zero size here comes from
        // fetching the template.
        Assert.NotEqual(0, Bentley.Services.Core.PW.Cache.Size);
        Keyin("PW_ZALLERA CLEAR CACHE");
        Assert.Equal(0, Bentley.Services.Core.PW.Cache.Size);
    });

    [Fact]
    public void VerifyResolutionWarnsOfATemplateWithAnotherResolution() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA VERIFY RESOLUTION");
        Assert.True(Printed("Information: All relevant files has the same settings."));
        // The stored template changes; the add-in fetches the newer copy before checking it.
        string stored = Path.Combine(Work, "ds/Exempel/files/43/modellregioner.dgn");
        // Only the stored copy in the datasource changes, not the one in dms00043; 100 against the
        // drawing's 1000 must show up as a difference.
        File.WriteAllText(stored, File.ReadAllText(stored).Replace("uorPerMaster=\"1000\"", "uorPerMaster=\"100\""));
        // Cleared so the assertions below can only match lines printed by the second check.
        Messages.Clear();
        Keyin("PW_ZALLERA VERIFY RESOLUTION");
        Assert.True(Printed(@"Information: " + WorkDir + @"dms00043\modellregioner.dgn UorsPerMaster: 100"));
        Assert.True(Printed("Information: One or more files has different settings than the master file."));

        // A template that cannot be read counts as different too.
        File.WriteAllText(stored, "no xml");
        Messages.Clear();
        Keyin("PW_ZALLERA VERIFY RESOLUTION");
        // The unreadable template yields an error line, yet the check goes on and still prints its
        // summary.
        Assert.True(Printed("Error: VerifyResolution: "));
        Assert.True(Printed("Information: One or more files has different settings than the master file."));
    });

    [Fact]
    public void InitializeVariablesFollowsTheConfiguration() => Ui(() =>
    {
        Start();
        // Redefined after startup: the model template now points at ramar.dgn, document id 3 in
        // project 43, and the search folder at dms00043, project 43 instead of 42.
        ConfigurationManager.DefineVariable("PWADM_MODEL_TEMPLATE", WorkDir + @"dms00043\ramar.dgn");
        ConfigurationManager.DefineVariable("PWADM_SEARCH", WorkDir + "dms00043");
        Keyin("PW_ZALLERA INITIALIZE VARIABLES");
        Assert.Equal("3", ConfigurationManager.GetVariable("PWADM_MODEL_TEMPLATE_DOCUMENTID"));
        Assert.Equal("43", ConfigurationManager.GetVariable("PWADM_SEARCH_PROJECT_ID"));
    });

    [Fact]
    public void TestScansAFileOrReportsItMissing() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA TEST " + Path.Combine(Work, "dms00043/modellregioner.dgn"));
        Assert.False(Printed("Error"));
        // A missing file is reported as a normal error, not as a failed key-in.
        Keyin("PW_ZALLERA TEST /tmp/finns-inte.dgn");
        Assert.True(Printed("Error: The file does not exist: /tmp/finns-inte.dgn"));
        Assert.False(Failed);
    });

    [Fact]
    public void Test2AttachesActiveModelToNewSheet() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA TEST2");
        Assert.True(Printed("Model created: Sheet (Sheet)"));
        Assert.True(Printed(@"Attachment written to model Sheet: " + WorkDir + @"dms00042\plan1.dgn model Default logical Drawings"));
        Assert.False(Failed);
    });

    [Fact]
    public void Test3ShowsFirstVertexOfSelectedShapes() => Ui(() =>
    {
        Start();
        string drawing = Path.Combine(Work, "dms00042/plan1.dgn");
        // Marks shapes on the two levels as selected by editing the working drawing's text;
        // Host.Start is then called alone to reload it, since Start would recreate the working
        // folder and lose the edit.
        File.WriteAllText(drawing, File.ReadAllText(drawing).Replace("<shape level=\"Lokal region\"", "<shape selected=\"true\" level=\"Lokal region\"")
            .Replace("<shape level=\"Utsnitt", "<shape selected=\"true\" level=\"Utsnitt"));
        Host.Start(Path.Combine(Work, "test.cfg"), Drawing);
        Keyin("PW_ZALLERA TEST3");
        // Exactly two vertex lines, in this order, one for each selected shape.
        Assert.Equal(new[] { "Information: X=150050Y=6920350", "Information: X=150700Y=6920100" }, Messages.Where(m => m.StartsWith("Information: X=")));
    });

    /// <summary>A template or its id missing from the configuration: the job reports it and does nothing.</summary>
    [Theory]
    [InlineData("PWADM_MODEL_TEMPLATE =", "ATTACH MODELSHAPES", "Error: Document for Model Regions not found.")]
    [InlineData("PWADM_DRAWING_TEMPLATE =", "ATTACH DRAWINGSHAPES", "Error: Document for Drawing Regions not found.")]
    [InlineData("PWADM_HELP_DOCUMENTID", "OPEN HELPFILE", "Error: Document for Help File not found.")]
    [InlineData("PWADM_FRAMES =", "VERIFY RESOLUTION", "Error: Document for Frames not found.")]
    public void MissingTemplateIsReported(string key, string job, string message) => Ui(() =>
    {
        // Prefixing the key with "#" hides it from the configuration; PWADM_HELP_DOCUMENTID has no
        // " =" so every occurrence of it is prefixed.
        Start(editCfg: cfg => cfg.Replace(key, "#" + key));
        Keyin("PW_ZALLERA " + job);
        Assert.True(Printed(message));
        Assert.Empty(AttachNames);
        // No attachment and no sent key-in show that the job stopped after reporting the missing
        // document.
        Assert.Empty(Host.SentKeyins);
        Assert.False(Failed);
    });

    /// <summary>A configuration key InitializeVariables cannot use: its message, and its ids left undefined.</summary>
    [Theory]
    [InlineData("/tmp/annanstans/ramar.dgn", "/tmp/annanstans/ramar.dgn is not a valid PW path.")]
    [InlineData(null, "Failed to read config variable: PWADM_FRAMES.")]
    [InlineData(@"$(PW_WORKDIR)dms00043\..\ds\Exempel\files\43\ramar.dgn", "Failed to retrieve projectId of ")]
    public void UnusableConfigurationVariableIsReported(string value, string message) => Ui(() =>
    {
        // The exact line in example.cfg; the three cases set a path outside PW_WORKDIR, remove the
        // line, or point through ".." at the datasource's stored file.
        const string key = @"PWADM_FRAMES = $(PW_WORKDIR)dms00043\ramar.dgn";
        Start(editCfg: cfg => cfg.Replace(key, value == null ? "" : "PWADM_FRAMES = " + value));
        // No key-in is sent: these messages come from the variable setup that Start triggers when
        // the host loads.
        Assert.True(Printed("Error: " + message));
        Assert.True(Printed("Skipping setting variables PWADM_FRAMES_PROJECTID PWADM_FRAMES_DOCUMENTID."));
        Assert.False(ConfigurationManager.IsVariableDefined("PWADM_FRAMES_PROJECTID"));
        Assert.False(ConfigurationManager.IsVariableDefined("PWADM_FRAMES_DOCUMENTID"));
        // The model template ids are still set, so one unusable key only skips its own pair of
        // variables.
        Assert.Equal("1", ConfigurationManager.GetVariable("PWADM_MODEL_TEMPLATE_DOCUMENTID"));
    });
}
