// Part of the MicroStation stand-in: Bentley.DgnPlatformNET (configuration variables, design files and models
// as DgnFile / DgnModel views of the objects in Design.cs, sheet models and their attachments, messages).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using UStation;

namespace Bentley.DgnPlatformNET
{
    /// <summary>
    /// The process environment plus the host's cfg file; an undefined variable reads as "".
    /// </summary>
    public static class ConfigurationManager
    {
        static Dictionary<string, string> variables;

        static Dictionary<string, string> Variables
        {
            get
            {
                if (variables == null)
                    Reset(null);
                return variables;
            }
        }

        /// <summary>
        /// Reads the environment, then the cfg: "NAME = value" lines, '#' comments, $(NAME)
        /// expanded with the values defined so far.
        /// </summary>
        internal static void Reset(string cfgFile)
        {
            variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
                variables[(string)entry.Key] = (string)entry.Value;
            if (cfgFile == null)
                return;
            foreach (string raw in File.ReadAllLines(Host.LocalPath(cfgFile)))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("#") || equals < 1)
                    continue;
                variables[line.Substring(0, equals).Trim()] = Session.ExpandEmbeddedVariables(line.Substring(equals + 1).Trim());
            }
        }

        /// <summary>"NAME:rest" with NAME a defined variable gives its value + rest.</summary>
        internal static string ResolveFileSpec(string fileSpec)
        {
            int colon = fileSpec.IndexOf(':');
            if (colon > 1 && IsVariableDefined(fileSpec.Substring(0, colon)))
                return GetVariable(fileSpec.Substring(0, colon)) + fileSpec.Substring(colon + 1);
            return fileSpec;
        }

        public static bool IsVariableDefined(string name)
        {
            return Variables.ContainsKey(name);
        }

        public static string GetVariable(string name)
        {
            string value;
            return Variables.TryGetValue(name, out value) ? value : "";
        }

        public static void DefineVariable(string name, string value)
        {
            Variables[name] = value;
        }
    }

    public enum StatusInt
    {
        Success,
        Error,
    }

    public enum DgnModelStatus
    {
        Success,
        DuplicateModelName,
    }

    public enum DgnModelType
    {
        Normal,
        Sheet,
    }

    public enum DgnSaveReason
    {
        DgnHandlerOther,
        UpdatingData,
    }

    public enum DgnLibSelector
    {
        Loaded,
    }

    public enum TextElementJustification
    {
        LeftMiddle,
        CenterMiddle,
        RightMiddle,
    }

    public enum NotifyTextAttributes
    {
        None,
    }

    public enum OutputMessageAlert
    {
        None,
        Dialog,
        Balloon,
    }

    public enum OutputMessagePriority
    {
        Error,
        Warning,
        Information,
        Debug,
    }

    public class NotifyMessageDetails
    {
        internal readonly OutputMessagePriority Priority;
        internal readonly string Brief;
        internal readonly string Detailed;

        public NotifyMessageDetails(OutputMessagePriority priority, string briefMessage, string detailedMessage,
            NotifyTextAttributes textAttributes, OutputMessageAlert alert)
        {
            Priority = priority;
            Brief = briefMessage;
            Detailed = detailedMessage;
        }
    }

    public static class NotificationManager
    {
        public static void OutputMessage(NotifyMessageDetails details)
        {
            // This only prints a line, and the alert and text attributes passed to
            // NotifyMessageDetails are dropped, so Dialog or Balloon opens nothing here, unlike
            // MicroStation, which shows the message that way.
            Host.Message(details.Priority.ToString(), details.Brief, details.Detailed);
        }
    }

    public struct ModelId
    {
        internal int Value;

        public static implicit operator int(ModelId id)
        {
            return id.Value;
        }
    }

    public class ModelIndex
    {
        internal ModelIndex(ModelImpl model)
        {
            Name = model.ModelName;
            ModelType = model.ModelType == MsdModelType.msdModelTypeSheet ? DgnModelType.Sheet : DgnModelType.Normal;
        }

        public DgnModelType ModelType { get; private set; }

        public string Name { get; private set; }
    }

    public class ModelIndexCollection : IEnumerable<ModelIndex>
    {
        readonly List<ModelIndex> indexes;

        internal ModelIndexCollection(IEnumerable<ModelIndex> indexes)
        {
            this.indexes = indexes.ToList();
        }

        public IEnumerator<ModelIndex> GetEnumerator()
        {
            return indexes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DgnDocumentMoniker
    {
        internal string FileName;
    }

    public class DgnDocument
    {
        internal string FileName;

        public DgnDocumentMoniker GetMoniker()
        {
            return new DgnDocumentMoniker { FileName = FileName };
        }
    }

    /// <summary>The stand-in's files hold no text styles.</summary>
    public class DgnTextStyle
    {
        public string Name { get; private set; }
    }

    /// <summary>The stand-in loads no DGN libraries.</summary>
    public class DgnLibIterator : IEnumerable<DgnFile>
    {
        public DgnLibIterator(DgnLibSelector selector)
        {
        }

        public IEnumerator<DgnFile> GetEnumerator()
        {
            return Enumerable.Empty<DgnFile>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The stand-in has no line style resources.</summary>
    public class LsSystemMap
    {
        public static LsSystemMap GetSystemMap()
        {
            return new LsSystemMap();
        }

        public IEnumerable<LsMapEntry> GetLsMapEntries()
        {
            return Enumerable.Empty<LsMapEntry>();
        }
    }

    public class LsMapEntry
    {
        public string StyleName { get; private set; }
    }

    /// <summary>The DgnPlatform view of a design file of Design.cs.</summary>
    public class DgnFile
    {
        internal readonly DesignImpl Design;

        internal DgnFile(DesignImpl design)
        {
            Design = design;
        }

        public string GetFileName()
        {
            return Design.Path;
        }

        public bool IsReadOnly
        {
            get { return Design.Path.Length > 0 && new FileInfo(Host.LocalPath(Design.Path)).IsReadOnly; }
        }

        /// <summary>The new model takes its units and origin from the seed, else from the default model.</summary>
        public DgnModel CreateNewModel(out DgnModelStatus status, string name, DgnModelType type, bool is3d, DgnModel seedModel)
        {
            if (Design.ModelList.Any(m => m.ModelName == name))
            {
                status = DgnModelStatus.DuplicateModelName;
                return null;
            }
            ModelImpl seed = seedModel != null ? seedModel.Model : Design.DefaultModel;
            var model = new ModelImpl
            {
                Design = Design,
                Id = Design.NextModelId++,
                ModelName = name,
                ModelType = type == DgnModelType.Sheet ? MsdModelType.msdModelTypeSheet : MsdModelType.msdModelTypeNormal,
                Is3d = is3d,
                UorPerMaster = seed.UorPerMaster,
                UorPerSub = seed.UorPerSub,
                Origin = seed.Origin
            };
            Design.ModelList.Add(model);
            Host.Print("Model created: " + name + " (" + type + ")");
            status = DgnModelStatus.Success;
            return model.Dgn;
        }

        /// <summary>
        /// Empty in this stub: no pending changes are written to the design file, whereas
        /// DgnPlatform's ProcessChanges commits them to the file.
        /// </summary>
        public void ProcessChanges(DgnSaveReason reason)
        {
        }

        public StatusInt DeleteModel(DgnModel model)
        {
            if (!Design.ModelList.Remove(model.Model))
                return StatusInt.Error;
            Host.Print("Model deleted: " + model.ModelName);
            return StatusInt.Success;
        }

        public ViewGroupCollection GetViewGroups()
        {
            return Design.ViewGroups;
        }

        public ModelIndexCollection GetModelIndexCollection()
        {
            return new ModelIndexCollection(Design.ModelList.Select(m => new ModelIndex(m)));
        }

        /// <summary>A negative id when no model has the name.</summary>
        public ModelId FindModelIdByName(string name)
        {
            ModelImpl model = Design.ModelList.FirstOrDefault(m => m.ModelName == name);
            return new ModelId { Value = model == null ? -1 : model.Id };
        }

        public DgnModel FindLoadedModelById(ModelId id)
        {
            ModelImpl model = Design.ModelList.FirstOrDefault(m => m.Id == id.Value);
            return model == null ? null : model.Dgn;
        }

        public DgnDocument GetDocument()
        {
            return new DgnDocument { FileName = Design.Path };
        }

        public IEnumerable<DgnTextStyle> GetTextStyles()
        {
            return Enumerable.Empty<DgnTextStyle>();
        }
    }

    /// <summary>The DgnPlatform view of a model of Design.cs.</summary>
    public class DgnModel
    {
        internal readonly ModelImpl Model;

        internal DgnModel(ModelImpl model)
        {
            Model = model;
        }

        public ModelInfo GetModelInfo()
        {
            return new ModelInfo(Model);
        }

        /// <summary>
        /// The info argument is never read: ModelInfo's setters already wrote into the model, so
        /// this only prints the model's state, whereas in DgnPlatform the edited ModelInfo takes
        /// effect through this call.
        /// </summary>
        public void SetModelInfo(ModelInfo info)
        {
            SheetDefinition sheet = Model.Sheet;
            Host.Print("Model info set: " + Model.ModelName + " description \"" + Model.ModelDescription + "\" annotation scale "
                + Model.AnnotationScale.ToString(CultureInfo.InvariantCulture) + " sheet " + sheet.Describe());
        }

        public bool Is3d { get { return Model.Is3d; } }

        public bool IsDefault { get { return Model.IsDefault; } }

        public string ModelName { get { return Model.ModelName; } }

        public IEnumerable<DgnAttachment> GetDgnAttachments()
        {
            return Model.DgnAttachments.ToList();
        }

        public StatusInt DeleteDgnAttachment(DgnAttachment attachment)
        {
            if (!Model.DgnAttachments.Remove(attachment))
                return StatusInt.Error;
            Host.Print("Attachment removed from model " + Model.ModelName + ": " + attachment.Describe());
            return StatusInt.Success;
        }

        /// <summary>
        /// Empty in this stub: no referenced files or models are loaded, unlike DgnPlatform, which
        /// reads and loads the model's attachments here.
        /// </summary>
        public void ReadAndLoadDgnAttachments(DgnAttachmentLoadOptions options)
        {
        }

        public DgnAttachment CreateDgnAttachment(DgnDocumentMoniker moniker, string modelName)
        {
            var attachment = new DgnAttachment { Holder = Model, FileName = moniker.FileName, ModelName = modelName };
            Model.DgnAttachments.Add(attachment);
            Host.Print("Attachment added to model " + Model.ModelName + ": " + attachment.Describe());
            return attachment;
        }
    }

    /// <summary>Reads and sets the values of its model; the sheet definition is given as a copy and set back whole.</summary>
    public class ModelInfo
    {
        readonly ModelImpl model;

        internal ModelInfo(ModelImpl model)
        {
            this.model = model;
        }

        public double UorPerMaster { get { return model.UorPerMaster; } }

        public DPoint3d GlobalOrigin { get { return new DPoint3d(model.Origin.X, model.Origin.Y, model.Origin.Z); } }

        public SheetDefinition GetSheetDefinition()
        {
            return model.Sheet.Copy();
        }

        public void SetSheetDefinition(SheetDefinition sheet)
        {
            model.Sheet = sheet.Copy();
        }

        public string Description { set { model.ModelDescription = value; } }

        public double AnnotationScaleFactor { set { model.AnnotationScale = value; } }
    }

    public class SheetDefinition
    {
        string formName = "";
        double width, height;
        UnitDefinition units;

        public string FormName { set { formName = value; } }

        public double PlotScaleFactor { get; set; } = 1;

        public void SetSize(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        public void SetUnits(UnitDefinition units)
        {
            this.units = units;
        }

        internal SheetDefinition Copy()
        {
            return (SheetDefinition)MemberwiseClone();
        }

        internal string Describe()
        {
            return string.Format(CultureInfo.InvariantCulture, "\"{0}\" {1} x {2} {3} plot scale {4}", formName, width, height,
                units == null ? "" : units.Name, PlotScaleFactor);
        }
    }

    public class UnitDefinition
    {
        internal string Name;

        public static UnitDefinition GetByName(string name, bool flag)
        {
            return new UnitDefinition { Name = name };
        }
    }

    public class DgnAttachmentLoadOptions
    {
        public DgnAttachmentLoadOptions(bool flag1, bool flag2, bool flag3)
        {
        }
    }

    /// <summary>An attachment of a DgnModel (sheet models); printed when written to its model.</summary>
    public class DgnAttachment
    {
        public enum ScaleMode
        {
            MasterUnit,
        }

        internal ModelImpl Holder;
        internal string FileName;
        internal string ModelName;
        string description = "";
        int nestDepth;
        double displayScale = 1;
        DMatrix3d rotation = DMatrix3d.XYRotation(Angle.FromRadians(0));
        DPoint3d masterOrigin;
        DPoint3d refOrigin;

        public string LogicalName { get; set; } = "";

        public string AttachDescription { set { description = value; } }

        public int NestDepth { set { nestDepth = value; } }

        public double DisplayScale { set { displayScale = value; } }

        /// <summary>
        /// Empty in this stub: the lock is not stored, unlike DgnPlatform, where it controls
        /// whether elements of the attachment can be located.
        /// </summary>
        public void SetLocateLock(bool value)
        {
        }

        /// <summary>
        /// Empty in this stub: the lock is not stored, unlike DgnPlatform, where it controls
        /// snapping to the attachment.
        /// </summary>
        public void SetSnapLock(bool value)
        {
        }

        /// <summary>
        /// Empty in this stub: the mode is not kept and does not show in WriteToModel's printed
        /// line.
        /// </summary>
        public void SetScaleMode(ScaleMode mode)
        {
        }

        public void SetRotMatrix(DMatrix3d rotation)
        {
            this.rotation = rotation;
        }

        public void SetMasterOrigin(DPoint3d origin)
        {
            masterOrigin = origin;
        }

        public void SetRefOrigin(DPoint3d origin)
        {
            refOrigin = origin;
        }

        public void WriteToModel(bool flag)
        {
            Host.Print("Attachment written to model " + Holder.ModelName + ": " + Describe() + string.Format(CultureInfo.InvariantCulture,
                " description \"{0}\" nest depth {1} scale {2} rotation {3} degrees master origin ({4}) reference origin ({5})",
                description, nestDepth, displayScale, rotation.XYDegrees, Text(masterOrigin), Text(refOrigin)));
        }

        internal string Describe()
        {
            return FileName + " model " + ModelName + " logical " + LogicalName;
        }

        static string Text(DPoint3d p)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", p.X, p.Y, p.Z);
        }
    }

    public class ViewGroup
    {
        internal readonly string Name;

        /// <summary>
        /// The model and both flags are ignored; only the name is kept, for
        /// ViewGroupCollection.FindByName.
        /// </summary>
        public ViewGroup(DgnModel model, bool flag1, string name, bool flag2)
        {
            Name = name;
        }

        /// <summary>
        /// Empty in this stub: nothing is written to the design file, unlike DgnPlatform, which
        /// saves the view group at once.
        /// </summary>
        public void WriteImmediatelyToFile()
        {
        }
    }

    public class ViewGroupCollection
    {
        readonly List<ViewGroup> groups = new List<ViewGroup>();

        internal ViewGroupCollection()
        {
        }

        public void Add(ViewGroup viewGroup)
        {
            groups.Add(viewGroup);
        }

        public ViewGroup FindByName(string name)
        {
            return groups.FirstOrDefault(g => g.Name == name);
        }
    }

    /// <summary>The one view: it shows the whole active model.</summary>
    public class Viewport
    {
        /// <summary>
        /// A fixed 0 in this stub, which has one view; in MicroStation this is the number of the
        /// view the viewport shows.
        /// </summary>
        public int ViewNumber { get { return 0; } }

        public ViewInformation GetViewInformation()
        {
            ModelImpl model = Host.ActiveModel;
            Range3d range = model.Range(false);
            Point3d low = Geo.ToUor(model, range.Low), high = Geo.ToUor(model, range.High);
            return new ViewInformation
            {
                Origin = new DPoint3d(low.X, low.Y, low.Z),
                Delta = new DVector3d { X = high.X - low.X, Y = high.Y - low.Y, Z = high.Z - low.Z }
            };
        }
    }

    public class ViewInformation
    {
        public DPoint3d Origin { get; internal set; }

        public DVector3d Delta { get; internal set; }
    }

    public class TransformInfo
    {
        internal readonly DTransform3d Transform;

        public TransformInfo(DTransform3d transform)
        {
            Transform = transform;
        }
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    public class Element
    {
        internal List<DPoint3d> Points = new List<DPoint3d>();

        public void ApplyTransform(TransformInfo transform)
        {
            Points = Points.Select(p => transform.Transform.Multiply(p)).ToList();
        }
    }
}
