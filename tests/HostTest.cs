// Test helpers: each test gets a fresh copy of the example datasource and working folder, starts the
// MicroStation stand-in in-process on the example drawing (as stubs/example/start.sh does), runs key-ins
// through Session.Keyin and drives the dialogs they open on a WinForms thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using UStation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class HostTest
{
    protected static readonly string Example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/example"));
    protected static readonly string Work = Path.Combine(Path.GetTempPath(), "pw_zallera_tests");
    protected static readonly string WorkDir = (Work + "/").Replace('/', '\\');
    protected static string Drawing => WorkDir + @"dms00042\plan1.dgn";

    /// <summary>
    /// Lays out the datasource and the working folder anew and starts the host with the add-in on the
    /// drawing. fromProjectWise false leaves PW_WORKDIR undefined, as a session started without ProjectWise.
    /// </summary>
    protected static void Start(bool fromProjectWise = true, Func<string, string> editCfg = null)
    {
        if (Directory.Exists(Work))
            Directory.Delete(Work, true);
        CopyFolder(Path.Combine(Example, "ds"), Path.Combine(Work, "ds"));
        Directory.CreateDirectory(Path.Combine(Work, "dms00042"));
        Directory.CreateDirectory(Path.Combine(Work, "prefs"));
        File.Copy(Path.Combine(Work, "ds/Exempel/files/42/plan1.dgn"), Path.Combine(Work, "dms00042/plan1.dgn"));
        CopyFolder(Path.Combine(Work, "ds/Exempel/files/43"), Path.Combine(Work, "dms00043"));
        string cfg = File.ReadAllText(Path.Combine(Example, "example.cfg"));
        File.WriteAllText(Path.Combine(Work, "test.cfg"), editCfg == null ? cfg : editCfg(cfg));

        Environment.SetEnvironmentVariable("PW_DATASOURCES", Path.Combine(Work, "ds"));
        Environment.SetEnvironmentVariable("PW_DATASOURCE", "Exempel");
        Environment.SetEnvironmentVariable("PW_WORKDIR", fromProjectWise ? WorkDir : null);
        Environment.SetEnvironmentVariable("PW_ZALLERA_BIN", AppDomain.CurrentDomain.BaseDirectory);
        Bentley.Services.Core.PW.Cache.Clear();
        Host.Start(Path.Combine(Work, "test.cfg"), Drawing);
    }

    protected static void Keyin(string keyin) => Session.Instance.Keyin(keyin);

    protected static List<string> Messages => Host.Messages;

    protected static bool Printed(string text) => Host.Messages.Any(m => m.Contains(text));

    protected static List<string> AttachNames =>
        Utilities.ComApp.ActiveModelReference.Attachments.Cast<Attachment>().Select(a => a.AttachName).ToList();

    protected static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    protected static Form OpenForm(string typeName) =>
        System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == typeName);

    /// <summary>
    /// Runs drive once, on the first idle turn of the message loop in which a form of that type is open:
    /// for modal dialogs and message boxes, which block the caller until they close.
    /// </summary>
    protected static void WhenShown(string typeName, Action<Form> drive)
    {
        EventHandler idle = null;
        idle = (s, e) =>
        {
            Form form = OpenForm(typeName);
            if (form == null || !form.Visible)
                return;
            System.Windows.Forms.Application.Idle -= idle;
            drive(form);
        };
        System.Windows.Forms.Application.Idle += idle;
    }

    /// <summary>Answers the next message box with the given button and records its message.</summary>
    protected static void Answer(DialogResult answer, List<string> texts = null) =>
        WhenShown("MessageBoxForm", f => { texts?.Add(MessageText(f)); f.DialogResult = answer; });

    /// <summary>The message of a message box: Mono draws it, so no control holds it.</summary>
    protected static string MessageText(Form box) =>
        (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);

    /// <summary>Runs the test body on a WinForms (STA) thread and closes what it left open.</summary>
    protected static void Ui(Action body)
    {
        Exception failure = null;
        var thread = new Thread(() =>
        {
            try { body(); }
            catch (Exception e) { failure = e; }
            foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                f.Dispose();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (failure != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
    }

    /// <summary>
    /// Ui, with every message box answered OK and its text (Mono draws it; no control holds it) kept
    /// in the list the body gets, so an unexpected box fails the test instead of hanging it.
    /// </summary>
    protected static void UiAnswering(Action<List<string>> body) => Ui(() =>
    {
        var texts = new List<string>();
        EventHandler idle = (s, e) =>
        {
            Form box = OpenForm("MessageBoxForm");
            if (box == null || !box.Visible || box.DialogResult == DialogResult.OK)
                return;
            texts.Add(MessageText(box));
            box.DialogResult = DialogResult.OK;
        };
        System.Windows.Forms.Application.Idle += idle;
        try { body(texts); }
        finally { System.Windows.Forms.Application.Idle -= idle; }
    });

    static void CopyFolder(string from, string to)
    {
        foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(from, to));
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(from, to));
    }
}
