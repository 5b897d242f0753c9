// Tests of the modal dialog jobs (CLIP MODELS, RENAME MODELS, STANDARD LEVELSETUP), the Select Project
// dialog, and the rules they rest on: where a clip comes from, the dialog settings file, model names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using PW_ZALLERA;
using SettingsManager;
using UStation;
using Xunit;

public class DialogTests : HostTest
{
    const string ModelShapes = @"PW_WORKDIR:dms00043\modellregioner.dgn";
    const string FenceUors = "(150050000, 6920050000) (150450000, 6920050000) (150450000, 6920350000) (150050000, 6920350000) (150050000, 6920050000)";
    const string OstUors = "(150500000, 6920000000) (151000000, 6920000000) (151000000, 6920600000) (150500000, 6920600000) (150500000, 6920000000)";
    const string VastUors = "(150000000, 6920000000) (150500000, 6920000000) (150500000, 6920600000) (150000000, 6920600000) (150000000, 6920000000)";

    static string SettingsFile => Path.Combine(Work, "prefs/AttachFrame.settings");

    static void NoError() => Assert.DoesNotContain(Messages, m => m.StartsWith("Error"));

    /// <summary>WhenShown, closing the dialog if the drive left it open, so a wrong path fails instead of hanging.</summary>
    static void Drive(string typeName, Action<Form> drive) =>
        WhenShown(typeName, f => { try { drive(f); } finally { if (f.Visible) f.Close(); } });

    /// <summary>Clicks the dialog's Select Shape (model) button, which hides it and starts shape picking.</summary>
    static void PickModelShape(Form clip)
    {
        Find<RadioButton>(clip, "_modelRegionRadioButton").Checked = true;
        Find<Button>(clip, "_selectShapeModButton").PerformClick();
    }

    [Fact]
    public void ClipModelsClipsAttachmentsToTheFence() => UiAnswering(texts =>
    {
        Start();
        Keyin("PW_ZALLERA ATTACH MODELSHAPES");
        Keyin("PW_ZALLERA ATTACH DRAWINGSHAPES");
        Drive("ClippingDialog", f => Find<Button>(f, "_okButton").PerformClick());
        Keyin("PW_ZALLERA CLIP MODELS");
        Assert.Contains("Attachment clipped: " + ModelShapes + " " + FenceUors, Messages);
        Assert.Contains(@"Attachment clipped: PW_WORKDIR:dms00043\ritningsregioner.dgn " + FenceUors, Messages);
        NoError();
    });

    /// <summary>
    /// A picked shape counts only when it is a model region of the model template: the drawing's own
    /// shape with the same graphic group as Väst is refused with a warning; then Väst is picked and used.
    /// </summary>
    [Fact]
    public void ClipModelsToAPickedShape() => UiAnswering(texts =>
    {
        Start();
        Keyin("PW_ZALLERA ATTACH MODELSHAPES");
        Drive("ClippingDialog", PickModelShape);
        Keyin("PW_ZALLERA CLIP MODELS");
        Keyin("xy=150100,6920400");
        Keyin("xy=150100,6920400");
        Assert.Equal("Selected Shape is not a valid Model Region (defined in spatial shape file)", texts.Single());

        PickModelShape(OpenForm("ClippingDialog"));
        Keyin("xy=150100,6920100");
        Keyin("xy=150100,6920100");
        Form clip = OpenForm("ClippingDialog");
        Assert.Equal("Väst", Find<ComboBox>(clip, "_modelRegionComboBox").Text);
        Find<Button>(clip, "_okButton").PerformClick();
        Assert.Equal(new[] { "Attachment clipped: " + ModelShapes + " " + VastUors }, Messages.Where(m => m.StartsWith("Attachment clipped")));
        NoError();
    });

    /// <summary>
    /// Without a fence the fence option is off and the first model region (Öst) is the clip; a fence
    /// option chosen anyway gives "No fence defined" and the dialog stays open with nothing clipped.
    /// </summary>
    [Fact]
    public void ClipModelsWithoutAFence() => UiAnswering(texts =>
    {
        Start(editCfg: cfg =>
        {
            string drawing = Path.Combine(Work, "dms00042/plan1.dgn");
            File.WriteAllText(drawing, Regex.Replace(File.ReadAllText(drawing), "<fence[^>]*/>", ""));
            return cfg;
        });
        Keyin("PW_ZALLERA ATTACH MODELSHAPES");
        bool fenceOffered = true, stayedOpen = false;
        Drive("ClippingDialog", f =>
        {
            var fence = Find<RadioButton>(f, "_fenceRegionRadioButton");
            fenceOffered = fence.Enabled || fence.Checked || !Find<RadioButton>(f, "_modelRegionRadioButton").Checked;
            fence.Checked = true;
            Find<Button>(f, "_okButton").PerformClick();
            stayedOpen = f.Visible && !Messages.Any(m => m.StartsWith("Attachment clipped"));
            Find<RadioButton>(f, "_modelRegionRadioButton").Checked = true;
            Find<Button>(f, "_okButton").PerformClick();
        });
        Keyin("PW_ZALLERA CLIP MODELS");
        Assert.False(fenceOffered);
        Assert.Contains("Information: No fence defined", Messages);
        Assert.True(stayedOpen);
        Assert.Contains("Attachment clipped: " + ModelShapes + " " + OstUors, Messages);
        NoError();
    });

    /// <summary>
    /// With no frame or drawing template and no local regions, local mode leaves no region chosen and
    /// the drawing option stays off when it ends; OK then keeps the dialog open, and the fence clips.
    /// </summary>
    [Fact]
    public void ClipModelsOffersOnlyTheRegionsThereAre() => UiAnswering(texts =>
    {
        Start(editCfg: cfg =>
        {
            string drawing = Path.Combine(Work, "dms00042/plan1.dgn");
            File.WriteAllText(drawing, Regex.Replace(File.ReadAllText(drawing), "<[^>]* gg=[^>]*>", ""));
            return cfg.Replace("PWADM_FRAMES =", "#").Replace("PWADM_DRAWING_TEMPLATE =", "#");
        });
        Keyin("PW_ZALLERA ATTACH MODELSHAPES");
        bool drawingOffered = true, stayedOpen = false;
        Drive("ClippingDialog", f =>
        {
            var local = Find<CheckBox>(f, "_localRegionCheckBox");
            local.Checked = true;
            local.Checked = false;
            drawingOffered = Find<RadioButton>(f, "_drawingRegionRadioButton").Enabled;
            local.Checked = true;
            Find<Button>(f, "_okButton").PerformClick();
            stayedOpen = f.Visible;
            Find<RadioButton>(f, "_fenceRegionRadioButton").Checked = true;
            Find<Button>(f, "_okButton").PerformClick();
        });
        Keyin("PW_ZALLERA CLIP MODELS");
        Assert.False(drawingOffered);
        Assert.True(stayedOpen);
        Assert.Equal(new[] { "Attachment clipped: " + ModelShapes + " " + FenceUors }, Messages.Where(m => m.StartsWith("Attachment clipped")));
        Assert.DoesNotContain(Messages, m => m.Contains("Key-in failed"));
    });

    [Fact]
    public void RenameModelsGivesModell2AValidName() => UiAnswering(texts =>
    {
        Start();
        Drive("NameInternalModelsDialog", f =>
        {
            Find<ListBox>(f, "_currentModelsListBox").SelectedItem = "Modell 2\t";
            Find<ComboBox>(f, "_predefinedNamesComboBox").SelectedItem = "Sektioner";
            Find<TextBox>(f, "_internalModelDescrTextBox").Text = "Tvärsektioner";
            Find<Button>(f, "_assignNameButton").PerformClick();
        });
        Keyin("PW_ZALLERA RENAME MODELS");
        Assert.Contains("Model renamed: Modell 2 -> Sektioner", Messages);
        ModelReference model = Utilities.ComApp.ActiveDesignFile.Models.Cast<ModelReference>().Single(m => m.Name == "Sektioner");
        Assert.Equal("Tvärsektioner", model.Description);
        NoError();
    });

    /// <summary>
    /// The names offered are the file's lines but its comment; a name another model holds is refused
    /// ("not unique") whatever the description; the model holding it changes only its description.
    /// </summary>
    [Fact]
    public void RenameModelsRefusesATakenName() => UiAnswering(texts =>
    {
        Start();
        string[] offered = null;
        Drive("NameInternalModelsDialog", f =>
        {
            var names = Find<ComboBox>(f, "_predefinedNamesComboBox");
            offered = names.Items.Cast<string>().ToArray();
            Find<ListBox>(f, "_currentModelsListBox").SelectedItem = "Modell 2\t";
            names.SelectedItem = "Default";
            var description = Find<TextBox>(f, "_internalModelDescrTextBox");
            description.Text = "Planmodell";
            Find<Button>(f, "_assignNameButton").PerformClick();
            description.Text = "Ny beskrivning";
            Find<Button>(f, "_assignNameButton").PerformClick();
            Find<ListBox>(f, "_currentModelsListBox").SelectedItem = "Default\tPlanmodell";
            description.Text = "Ny beskrivning";
            Find<Button>(f, "_assignNameButton").PerformClick();
        });
        Keyin("PW_ZALLERA RENAME MODELS");
        Assert.Equal(new[] { "Bro", "Default", "Ledningar", "Sektioner", "Väg" }, offered);
        Assert.Equal(new[] { "Selected Model Name (Default) is not unique.", "Selected Model Name (Default) is not unique.",
            "Only Descrition will be updated!" }, texts);
        Assert.DoesNotContain(Messages, m => m.StartsWith("Model renamed"));
        var models = Utilities.ComApp.ActiveDesignFile.Models.Cast<ModelReference>().ToList();
        Assert.Equal("Ny beskrivning", models.Single(m => m.Name == "Default").Description);
        Assert.Equal("", models.Single(m => m.Name == "Modell 2").Description);
        NoError();
    });

    [Fact]
    public void StandardLevelSetupAppliesTheChosenFile() => UiAnswering(texts =>
    {
        Start();
        string[] listed = null;
        Drive("LevelSetupDialog", f =>
        {
            var list = Find<ListBox>(f, "_lvlSetupFilesListBox");
            listed = list.Items.Cast<string>().ToArray();
            list.SelectedItem = "plan.xml";
            Find<Button>(f, "_allViewsButton").PerformClick();
        });
        Keyin("PW_ZALLERA STANDARD LEVELSETUP");
        Assert.Equal(new[] { "standard.xml", "plan.xml", "profil.xml", "projekt.xml" }, listed);
        Assert.Equal(new[] { "vba run CmdApplyLevels " + WorkDir + @"dms00044\plan.xml" }, Host.SentKeyins);
        Assert.True(File.Exists(Path.Combine(Work, "dms00044/plan.xml")));
        NoError();
    });

    /// <summary>Nothing chosen gives a reminder; a file of the drawing's project is fetched from there.</summary>
    [Fact]
    public void StandardLevelSetupNeedsAChoice() => UiAnswering(texts =>
    {
        Start();
        int sentUnchosen = -1;
        Drive("LevelSetupDialog", f =>
        {
            Find<Button>(f, "_singelViewButton").PerformClick();
            sentUnchosen = Host.SentKeyins.Count;
            Find<ListBox>(f, "_lvlSetupFilesListBox").SelectedItem = "projekt.xml";
            Find<Button>(f, "_singelViewButton").PerformClick();
        });
        Keyin("PW_ZALLERA STANDARD LEVELSETUP");
        Assert.Equal(new[] { "Please select a Level Setup file in the list!" }, texts);
        Assert.Equal(0, sentUnchosen);
        Assert.Equal(new[] { "vba run CmdApplyLevels " + WorkDir + @"dms00045\projekt.xml" }, Host.SentKeyins);
        Assert.True(File.Exists(Path.Combine(Work, "dms00045/projekt.xml")));
        NoError();
    });

    [Fact]
    public void SelectProjectDialogGivesThePickedProject() => UiAnswering(texts =>
    {
        Start();
        var dialog = new ProjectSelectionDialog();
        string top = null, below = null;
        Drive("ProjectSelectionDialog", f =>
        {
            TreeNode node = Find<TreeView>(f, "treeView1").Nodes[0];
            top = node.Text;
            node.Expand();
            node = node.Nodes.Cast<TreeNode>().First(n => n.Text == "Ritningar");
            below = string.Join(",", node.Nodes.Cast<TreeNode>().Select(n => n.Text));
            node.TreeView.SelectedNode = node;
            Find<Button>(f, "_okButton").PerformClick();
        });
        Assert.Equal(DialogResult.OK, dialog.ShowDialog());
        Assert.Equal("Vägprojekt", top);
        Assert.Equal("Nivåer", below);
        Assert.Equal(42, dialog.Project.ProjectId);
        Assert.Equal("Ritningar", dialog.Project.Name);
    });

    /// <summary>A settings file read again by Load takes writes by section name; a missing section holds no key.</summary>
    [Fact]
    public void SettingsReadAgainTakeWritesBySectionName() => Ui(() =>
    {
        Start();
        var settings = new UserSettingsManager("AttachFrame");
        settings.CreateSection("Options");
        settings.Save();
        Assert.True(settings.Load());
        Assert.True(settings.SetKeyValue("Clip", "False", "Options"));
        settings.Save();
        Assert.Equal("False", new UserSettingsManager("AttachFrame").GetValue("Clip", "Options"));
        Assert.False(settings.KeyExists("Clip", "Saknas"));
    });

    /// <summary>
    /// Attach Frame writes its choices to _USTN_HOMEPREFS\AttachFrame.settings when it closes and reads
    /// them back when it opens; with no file it starts from its defaults (the region's scale, clip on).
    /// A file that is no XML makes the settings load throw: the dialog does not open, the file stays.
    /// </summary>
    [Fact]
    public void DialogSettingsAreReadBackWhenTheDialogOpensAgain() => UiAnswering(texts =>
    {
        Start();
        Keyin("PW_ZALLERA ATTACH FRAME");
        Form f = OpenForm("AttachFrameDialog");
        Assert.False(File.Exists(SettingsFile));
        Assert.Equal("500", Find<TextBox>(f, "_frameScale").Text);
        Assert.True(Find<CheckBox>(f, "_clipCheckBox").Checked);
        Find<ComboBox>(f, "_drawingRegionComboBox").SelectedIndex = 1;
        Find<TextBox>(f, "_frameScale").Text = "250";
        Find<CheckBox>(f, "_clipCheckBox").Checked = false;
        f.Close();
        Assert.True(File.Exists(SettingsFile));

        Keyin("PW_ZALLERA ATTACH FRAME");
        f = OpenForm("AttachFrameDialog");
        Assert.Equal("South [A3 1:1000]", Find<ComboBox>(f, "_drawingRegionComboBox").Text);
        Assert.Equal("250", Find<TextBox>(f, "_frameScale").Text);
        Assert.False(Find<CheckBox>(f, "_clipCheckBox").Checked);
        f.Close();
        NoError();

        File.WriteAllText(SettingsFile, "no xml");
        Keyin("PW_ZALLERA ATTACH FRAME");
        f = OpenForm("AttachFrameDialog");
        Assert.True(f == null || !f.Visible);
        Assert.Equal("no xml", File.ReadAllText(SettingsFile));
    });
}
