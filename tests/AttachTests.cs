// ATTACH FILES, ATTACH FILES2 and ATTACH FRAME: one test per job, then the rules they rest on (region kinds,
// the preview dialog, the document filters, the saved searches offered, frame size and scale from a region's
// text, Attach Frame's missing-input checks).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Xunit;

/// <summary>
/// Each test calls Start, sometimes with an editCfg function that may first rewrite work files and
/// then returns the changed configuration text. It opens a dialog by key-in, drives its controls,
/// and checks AttachNames and the printed messages. Most tests end by asserting that no key-in
/// failed.
/// </summary>
public class AttachTests : HostTest
{
    /// <summary>
    /// These are the type names that OpenForm and WhenShown look up. ATTACH FILES2 opens a form
    /// whose name, FrmAttach, is written inline instead.
    /// </summary>
    const string Files = "AttachmentSelectionDialog", Frame = "AttachFrameDialog", Preview = "AttachmentPreviewDialog";

    /// <summary>
    /// The command gets the application's key-in prefix. Tests assert that OpenForm gives null once
    /// a dialog has closed, so the returned form is only usable while the dialog stays open.
    /// </summary>
    static Form Open(string keyin, string form)
    {
        Keyin("PW_ZALLERA " + keyin);
        return OpenForm(form);
    }

    static void Select(Form form, string combo, string text)
    {
        var box = Find<ComboBox>(form, combo);
        // Single throws when no item, or more than one item, has this text. A misspelt region name
        // therefore fails here instead of silently keeping the previous selection.
        box.SelectedItem = box.Items.Cast<object>().Single(o => o.ToString() == text);
    }

    /// <summary>
    /// Item texts are returned in display order, so expected lists must match that order too.
    /// </summary>
    static List<string> Items(Form form, string combo) => Find<ComboBox>(form, combo).Items.Cast<object>().Select(o => o.ToString()).ToList();

    static void Click(Form form, string button) => Find<Button>(form, button).PerformClick();

    /// <summary>Answers the next preview: records the listed names, unchecks some, then presses the button.</summary>
    static void OnPreview(List<string> listed, string button = "_okButton", params string[] uncheck) => WhenShown(Preview, p =>
    {
        // The handler is registered before the click that shows the preview, so it acts on that
        // preview. It fills listed in the list view's order.
        foreach (ListViewItem item in Find<ListView>(p, "_documentListView").Items)
        {
            listed.Add(item.Text);
            // An item stays checked unless it is named in uncheck. With no names given, every
            // listed document stays checked.
            item.Checked = !uncheck.Contains(item.Text);
        }
        Click(p, button);
    });

    /// <summary>File names of the active model's references, in order of attaching.</summary>
    static List<string> Attached => AttachNames.Select(Path.GetFileName).ToList();

    /// <summary>
    /// Multiline makes ^ and $ match at every line, so each line beginning with the key followed by
    /// " =" becomes empty. The key is used as a regex pattern unescaped and must be followed by
    /// exactly one space.
    /// </summary>
    static string Drop(string cfg, string key) => Regex.Replace(cfg, "^" + key + " =.*$", "", RegexOptions.Multiline);

    /// <summary>
    /// A failing command shows up only as a "Key-in failed" message, so tests check the messages
    /// for it.
    /// </summary>
    static void NoKeyinFailed() => Assert.DoesNotContain(Messages, m => m.Contains("Key-in failed"));

    [Fact]
    public void AttachFiles_ModelRegionAttachesAndClipsItsReferences() => Ui(() =>
    {
        Start();
        Form form = Open("ATTACH FILES", Files);
        Select(form, "_modelRegionComboBox", "Öst");
        var listed = new List<string>();
        OnPreview(listed);
        Click(form, "_okButton");

        // The preview saw only the one document inside the region Öst.
        Assert.Equal(new[] { "ref-ledningar.dgn" }, listed);
        Assert.Equal(new[] { @"PW_WORKDIR:dms00042\ref-ledningar.dgn" }, AttachNames);
        Assert.True(Printed(@"Attachment clipped: PW_WORKDIR:dms00042\ref-ledningar.dgn (150500000, 6920000000) (151000000, 6920000000) (151000000, 6920600000)"));
        // A null here shows the dialog closed after OK.
        Assert.Null(OpenForm(Files));
        NoKeyinFailed();
    });

    [Fact]
    public void AttachFiles2_DefinesTheFoldersOfTheSavedSearchsDocuments() => Ui(() =>
    {
        Start();
        Form form = Open("ATTACH FILES2", "FrmAttach");
        var list = Find<ListBox>(form, "listBox_Documents");
        Assert.Equal(new[] { "plan1.dgn", "ref-vag-norr.dgn", "ref-vag-norr.i.dgn" }, list.Items.Cast<string>());

        // Switching the search refills the same list box; the new search gives five documents.
        Find<ComboBox>(form, "comboBox_SavedSearches").SelectedIndex = 1;   // Alla referenser
        Assert.Equal(5, list.Items.Count);
        Click(form, "button_Ok");

        // The variable holds the drawing's folder followed by a backslash and a semicolon.
        Assert.Equal(Path.GetDirectoryName(Drawing) + @"\;", ConfigurationManager.GetVariable("ZALLERA_DISCIPLIN_PWLIST"));
        // A document of the chosen search was fetched into its folder under the work directory.
        Assert.True(File.Exists(Path.Combine(Work, "dms00042/ref-bro.dgn")));
        Assert.Null(OpenForm("FrmAttach"));
        NoKeyinFailed();
    });

    [Fact]
    public void AttachFrame_NorthPlacesFrameReferencesTitleBlockAndSheet() => Ui(() =>
    {
        Start();
        Form form = Open("ATTACH FRAME", Frame);
        // The first drawing region is preselected; its text carries the frame size and scale.
        Assert.Equal("North [A1 1:500]", Find<ComboBox>(form, "_drawingRegionComboBox").Text);
        OnPreview(new List<string>());
        Click(form, "_okButton");

        // The frame file is attached first, then the reference found in the region.
        Assert.Equal(new[] { @"PW_WORKDIR:dms00043\ramar.dgn", @"PW_WORKDIR:dms00042\ref-vag-norr.dgn" }, AttachNames);
        // Scale 500 comes from the "1:500" in the region text.
        Assert.True(Printed(@"Attachment scaled: PW_WORKDIR:dms00043\ramar.dgn scale 500"));
        Assert.True(Printed(@"Attachment clipped: PW_WORKDIR:dms00042\ref-vag-norr.dgn (150000000, 6920300000) (150420500, 6920300000)"));
        Assert.Contains(Messages, m => m.StartsWith("Element added to model Default: Cell Titelblock")
            && m.Contains("Name=\"plan1.dgn\"") && m.Contains("Description=\"Planritning väg 1\"") && m.Contains("Version=\"A\""));
        // The sheet model is named after the frame size, A1.
        Assert.True(Printed("Model created: ISO A1 Sheet (Sheet)"));
        Assert.Contains(Messages, m => m.StartsWith("Model info set: ISO A1 Sheet") && m.Contains("sheet \"ISO A1\" 841 x 594 Meter"));
        Assert.Null(OpenForm(Frame));
        NoKeyinFailed();
    });

    /// <summary>
    /// Each row gives the region kind, the region text, whether to preview, the expected attached
    /// names separated by spaces, and the expected clip points or null for no clip.
    /// </summary>
    [Theory]
    [InlineData("none", null, false, "ref-vag-norr.dgn ref-ledningar.dgn ref-karta.dgn ref-bro.dgn", null)]
    [InlineData("drawing", "South [A3 1:1000]", false, "ref-ledningar.dgn", "(150600000, 6920000000) (150897000, 6920000000)")]
    [InlineData("local", "[Utsnitt A3 1:200] Detalj B", true, "ref-ledningar.dgn", "(150700000, 6920100000) (150784000, 6920100000)")]
    public void AttachFiles_RegionKinds(string kind, string region, bool preview, string attached, string clip) => Ui(() =>
    {
        Start();
        Form form = Open("ATTACH FILES", Files);
        // Local regions are chosen through a check box, not a third radio button.
        if (kind == "none")
            Find<RadioButton>(form, "_noRegionRadioButton").Checked = true;
        if (kind == "drawing")
        {
            Find<RadioButton>(form, "_drawingRegionRadioButton").Checked = true;
            Select(form, "_drawingRegionComboBox", region);
        }
        if (kind == "local")
        {
            Find<CheckBox>(form, "_localRegionCheckBox").Checked = true;
            // Turning on local regions refills the model region combo with the local regions.
            Assert.Equal(new[] { "[Lokal region] Detalj A", "[Utsnitt A3 1:200] Detalj B" }, Items(form, "_modelRegionComboBox"));
            Select(form, "_modelRegionComboBox", region);
        }
        // The preview box is set explicitly in every row. A preview answer is registered only when
        // the box is on, since otherwise no preview is expected.
        Find<CheckBox>(form, "_previewResultsCheckBox").Checked = preview;
        if (preview)
            OnPreview(new List<string>());
        Click(form, "_okButton");

        // Split(' ') works here because none of the file names contain spaces.
        Assert.Equal(attached.Split(' '), Attached);
        if (clip == null)
        {
            Assert.DoesNotContain(Messages, m => m.StartsWith("Attachment clipped"));
            // With no region, all four documents are attached unclipped, and the resolution
            // difference is printed.
            Assert.True(Printed("has different resolution | Default has 100 UorsPerMaster"));
        }
        else
            Assert.True(Printed(@"Attachment clipped: PW_WORKDIR:dms00042\ref-ledningar.dgn " + clip));
        NoKeyinFailed();
    });

    /// <summary>With no drawing template and no local regions, local mode falls back to no region and the drawing option stays off.</summary>
    [Fact]
    public void AttachFiles_OffersOnlyTheRegionsThereAre() => Ui(() =>
    {
        Start(editCfg: cfg =>
        {
            string drawing = Path.Combine(Work, "dms00042/plan1.dgn");
            // This strips every tag carrying a gg= attribute from the drawing, so it has no local
            // regions; the drawing template key is dropped as well.
            File.WriteAllText(drawing, Regex.Replace(File.ReadAllText(drawing), "<[^>]* gg=[^>]*>", ""));
            return Drop(cfg, "PWADM_DRAWING_TEMPLATE");
        });
        Form form = Open("ATTACH FILES", Files);
        var local = Find<CheckBox>(form, "_localRegionCheckBox");
        local.Checked = true;
        // With no local region to show, local mode switches to no region.
        Assert.True(Find<RadioButton>(form, "_noRegionRadioButton").Checked);
        local.Checked = false;
        Assert.False(Find<RadioButton>(form, "_drawingRegionRadioButton").Enabled);
        // Unchecking local mode returns to model region because the drawing option is disabled.
        Assert.True(Find<RadioButton>(form, "_modelRegionRadioButton").Checked);
        form.Close();
    });

    /// <summary>A region search through ProjectWise that fails is reported and keeps the dialog open.</summary>
    [Fact]
    public void AttachFiles_FailedSpatialSearchKeepsTheDialogOpen() => UiAnswering(texts =>
    {
        // Turning spatial regions on makes OK run the ProjectWise region search, which reports the
        // message below.
        Start(editCfg: cfg => cfg.Replace("PWADM_PW_SPATIALREGIONS = false", "PWADM_PW_SPATIALREGIONS = true"));
        Form form = Open("ATTACH FILES", Files);
        Click(form, "_okButton");
        Assert.Equal("Spatial searches are not implemented for MicroStation CONNECT.", texts.First());
        Assert.Empty(AttachNames);
        // The ?. gives null once the dialog has closed, and Assert.True fails on null.
        Assert.True(OpenForm(Files)?.Visible);
        NoKeyinFailed();
    });

    [Fact]
    public void AttachFiles_ShapePickedWithXySelectsTheModelRegion() => Ui(() =>
    {
        Start();
        // The model template is attached first, so its region shapes can be picked.
        Keyin("PW_ZALLERA ATTACH MODELSHAPES");
        Form form = Open("ATTACH FILES", Files);
        Find<CheckBox>(form, "_previewResultsCheckBox").Checked = false;

        // A shape of the drawing itself is no model region: warned, the dialog comes back.
        Click(form, "_selectShapeModButton");
        // The dialog hides while a shape is being picked.
        Assert.False(form.Visible);
        var warnings = new List<string>();
        // The warning box is answered with OK, and its text is collected.
        Answer(DialogResult.OK, warnings);
        // The first xy picks the shape and the second accepts it.
        Keyin("xy=150750,6920300");
        Keyin("xy=150750,6920300");
        Assert.Contains(warnings, w => w.Contains("not a valid Model Region"));

        // The region Väst of the attached model template, picked and accepted: the dialog comes back
        // with it selected and the other choices kept.
        form = OpenForm(Files);
        Assert.True(form.Visible);
        Click(form, "_selectShapeModButton");
        Keyin("xy=150200,6920100");
        Keyin("xy=150200,6920100");
        form = OpenForm(Files);
        Assert.Equal("Väst", Find<ComboBox>(form, "_modelRegionComboBox").Text);
        Assert.True(Find<RadioButton>(form, "_modelRegionRadioButton").Checked);
        // The preview choice made before picking survives the round trip.
        Assert.False(Find<CheckBox>(form, "_previewResultsCheckBox").Checked);

        Click(form, "_okButton");
        // modellregioner.dgn comes first because ATTACH MODELSHAPES attached it before the dialog
        // ran.
        Assert.Equal(new[] { "modellregioner.dgn", "ref-vag-norr.dgn" }, Attached);
        Assert.True(Printed(@"Attachment clipped: PW_WORKDIR:dms00042\ref-vag-norr.dgn (150000000, 6920000000) (150500000, 6920000000)"));
        NoKeyinFailed();
    });

    [Fact]
    public void AttachFiles_PreviewCancelAttachesNothingAndOkOnlyTheChecked() => Ui(() =>
    {
        Start();
        Form form = Open("ATTACH FILES", Files);
        Find<RadioButton>(form, "_noRegionRadioButton").Checked = true;
        // Cancelling the preview attaches nothing and leaves the same dialog instance open for
        // another try.
        OnPreview(new List<string>(), "_cancelButton");
        Click(form, "_okButton");
        Assert.Empty(AttachNames);
        Assert.Same(form, OpenForm(Files));

        // ref-bro.dgn and ref-karta.dgn are unchecked, so only the remaining two are attached, in
        // listed order.
        OnPreview(new List<string>(), "_okButton", "ref-bro.dgn", "ref-karta.dgn");
        Click(form, "_okButton");
        Assert.Equal(new[] { "ref-vag-norr.dgn", "ref-ledningar.dgn" }, Attached);
        NoKeyinFailed();
    });

    [Fact]
    public void AttachFiles_DocumentFilters() => Ui(() =>
    {
        // ref-bro.dgn stands as the model template; only dwg files count as CAD files.
        Start(editCfg: cfg =>
        {
            // The copy puts ref-bro.dgn where the model template path now points.
            File.Copy(Path.Combine(Work, "ds/Exempel/files/42/ref-bro.dgn"), Path.Combine(Work, "dms00042/ref-bro.dgn"));
            return Drop(cfg, "PWADM_MODEL_TEMPLATE_LEVEL").Replace(@"dms00043\modellregioner.dgn", @"dms00042\ref-bro.dgn")
                + "\nZALLERA_VALID_CAD_FILE_EXTENSION = dwg\n";
        });

        // Templates and i-models are left out.
        Form form = Open("ATTACH FILES", Files);
        Find<RadioButton>(form, "_noRegionRadioButton").Checked = true;
        var listed = new List<string>();
        OnPreview(listed);
        Click(form, "_okButton");
        // Sorting is needed because the listing order is not part of this check.
        Assert.Equal(new[] { "ref-karta.dgn", "ref-ledningar.dgn", "ref-vag-norr.dgn" }, listed.OrderBy(n => n));
        Assert.Equal(3, Attached.Count);

        // The current document is left out; an existing attachment is listed but not attached again.
        form = Open("ATTACH FILES", Files);
        Select(form, "_searchesComboBox", "Vägar");
        Find<RadioButton>(form, "_noRegionRadioButton").Checked = true;
        listed.Clear();
        OnPreview(listed);
        Click(form, "_okButton");
        Assert.Equal(new[] { "ref-vag-norr.dgn" }, listed);
        // ref-vag-norr.dgn was already attached, so the count stays at 3.
        Assert.Equal(3, Attached.Count);

        // With a region, files of other than the valid CAD extensions are left out.
        form = Open("ATTACH FILES", Files);
        Find<RadioButton>(form, "_drawingRegionRadioButton").Checked = true;
        Select(form, "_drawingRegionComboBox", "North [A1 1:500]");
        listed.Clear();
        OnPreview(listed);
        Click(form, "_okButton");
        // With a region, only dwg counts as a CAD file, so every .dgn document is dropped.
        Assert.Empty(listed);
        NoKeyinFailed();
    });

    [Fact]
    public void SavedSearches_GlobalAndOwnWithTheDisciplineDefault() => Ui(() =>
    {
        // The discipline default becomes Vägar, which both dialogs must then preselect.
        Start(editCfg: cfg => cfg.Replace("PWADM_DISCIPLINE_SEARCH = Alla referenser", "PWADM_DISCIPLINE_SEARCH = Vägar"));
        foreach (var dialog in new[] { ("ATTACH FILES", Files), ("ATTACH FRAME", Frame) })
        {
            Form form = Open(dialog.Item1, dialog.Item2);
            Assert.Equal(new[] { "Alla referenser", "Vägar" }, Items(form, "_searchesComboBox"));
            Assert.Equal("Vägar", Find<ComboBox>(form, "_searchesComboBox").Text);
            form.Close();
        }
    });

    [Fact]
    public void AttachFrame_FrameSizeAndScaleFromTheRegionText() => Ui(() =>
    {
        Start();
        Form form = Open("ATTACH FRAME", Frame);
        var size = Find<ComboBox>(form, "_frameSizeComboBox");
        var scale = Find<TextBox>(form, "_frameScale");
        // Comparing tuples checks the size and the scale in one assertion.
        Assert.Equal(("[Placering- och klippinfo] A1", "500"), (size.Text, scale.Text));

        Select(form, "_drawingRegionComboBox", "South [A3 1:1000]");
        Assert.Equal(("[Placering- och klippinfo] A3", "1000"), (size.Text, scale.Text));

        // Local regions: the level name is the bracketed text; "Lokal region" has no scale.
        Find<CheckBox>(form, "_localRegionCheckBox").Checked = true;
        Assert.Equal("[Lokal region] Detalj A", Find<ComboBox>(form, "_drawingRegionComboBox").Text);
        // "Lokal region" has no "1:", so this is printed and the scale keeps its previous value,
        // 1000.
        Assert.True(Printed("Selected region does not contain scale prefix [1:]: [Lokal region] Detalj A"));
        Assert.Equal("1000", scale.Text);

        Select(form, "_drawingRegionComboBox", "[Utsnitt A3 1:200] Detalj B");
        // "[Utsnitt A3 1:200]" gives frame size A3 and scale 200.
        Assert.Equal(("[Placering- och klippinfo] A3", "200"), (size.Text, scale.Text));
        form.Close();
    });

    [Theory]
    [InlineData("PWADM_DRAWING_TEMPLATE", null, "Select a Region!")]
    [InlineData("PWADM_FRAMES", null, "Select a Frame size!")]
    [InlineData(null, "1:500", "The Scale must be a whole number!")]
    public void AttachFrame_MissingInputKeepsTheDialogOpen(string dropKey, string scale, string message) => Ui(() =>
    {
        // A null dropKey leaves the configuration unchanged; the third row fails on the scale
        // alone.
        Start(editCfg: cfg => dropKey == null ? cfg : Drop(cfg, dropKey));
        Form form = Open("ATTACH FRAME", Frame);
        if (scale != null)
            Find<TextBox>(form, "_frameScale").Text = scale;
        var texts = new List<string>();
        // The answer is registered before OK, so the message box raised by the click is collected.
        Answer(DialogResult.OK, texts);
        Click(form, "_okButton");

        Assert.Contains(texts, t => t.Contains(message));
        Assert.Empty(AttachNames);
        Assert.True(OpenForm(Frame)?.Visible);
        NoKeyinFailed();
    });
}
