// Part of the MicroStation stand-in: the COM object model (Bentley.Interop.MicroStationDGN) as the add-in
// uses it. The objects behind these interfaces are in Design.cs.
using System.Collections;
using System.Collections.Generic;

namespace Bentley.Interop.MicroStationDGN
{
    public struct Point2d
    {
        public double X;
        public double Y;
    }

    public struct Point3d
    {
        public double X;
        public double Y;
        public double Z;
    }

    public struct Range3d
    {
        public Point3d Low;
        public Point3d High;
    }

    /// <summary>
    /// A 3x3 matrix by rows.
    /// </summary>
    public struct Matrix3d
    {
        /// <summary>
        /// The nine entries are internal fields here, while the interop assembly's Matrix3d exposes
        /// its rows as the public Point3d fields RowX, RowY and RowZ.
        /// </summary>
        internal double Xx, Xy, Xz, Yx, Yy, Yz, Zx, Zy, Zz;
    }

    public struct GeoPoint3D
    {
        public double Latitude;
        public double Longitude;
    }

    public enum MsdElementType
    {
        msdElementTypeCellHeader = 2,
        msdElementTypeShape = 6,
        msdElementTypeText = 17,
        msdElementTypeTag = 37,
    }

    public enum MsdModelType
    {
        msdModelTypeNormal,
        msdModelTypeSheet,
        msdModelTypeSubstitute,
    }

    [System.Flags]
    public enum MsdAddAttachmentFlags
    {
        msdAddAttachmentElementsVisible = 1,
        msdAddAttachmentFlagTrueScale = 2,
        msdAddAttachmentFlagCoincidentWorld = 4,
    }

    public enum MsdDrawingMode
    {
        msdDrawingModeNormal,
    }

    public interface Application
    {
        ModelReference ActiveModelReference { get; }
        DesignFile ActiveDesignFile { get; }
        CommandState CommandState { get; }
        void RedrawAllViews(MsdDrawingMode DrawMode = MsdDrawingMode.msdDrawingModeNormal);
        DesignFile OpenDesignFileForProgram(string FileName, bool ReadOnly);
        bool Range3dIntersect2(ref Range3d Result, ref Range3d Range0, ref Range3d Range1);
        bool Matrix3dIsXYRotation(ref Matrix3d Matrix, ref double Radians);
        double Point2dDistance(ref Point2d Point1, ref Point2d Point2);
        double Point3dDistance(ref Point3d Point1, ref Point3d Point2);
        void ShowCommand(string Command);
        void ShowPrompt(string Prompt);
        /// <summary>
        /// A cell of the cell libraries in MS_CELLLIST placed at Origin (master units of the
        /// active model); it is not in any model until AddElement.
        /// </summary>
        CellElement CreateCellElement3(string CellName, ref Point3d Origin, bool TrueScale);
    }

    public interface CommandState
    {
        void StartDefaultCommand();
        void StartPrimitive(IPrimitiveCommandEvents PrimitiveCommand, bool flag);
        void SetLocateCursor();
        void EnableAccuSnap();
        Element GetLocatedElement(bool flag);
        Element LocateElement(ref Point3d Point, View View, bool flag);
    }

    public interface IPrimitiveCommandEvents
    {
        void Start();
        void DataPoint(ref Point3d Point, View View);
        void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode);
        void Reset();
        void Cleanup();
        void Keyin(string Keyin);
    }

    public interface View
    {
    }

    public interface DesignFile
    {
        ModelReferences Models { get; }
        string Name { get; }
        Fence Fence { get; }
        void Close();
    }

    public interface ModelReferences : IEnumerable
    {
    }

    public interface ModelReference
    {
        string Name { get; set; }
        string Description { get; set; }
        bool IsActive { get; }
        MsdModelType Type { get; }
        double UORsPerMasterUnit { get; }
        double UORsPerSubUnit { get; }
        Point3d GlobalOrigin { get; }
        DesignFile DesignFile { get; }
        Attachments Attachments { get; }
        ElementCache GraphicalElementCache { get; }
        Levels Levels { get; }
        Range3d Range(bool flag);
        void Refresh();
        ElementEnumerator GetSelectedElements();
        ElementEnumerator Scan(ElementScanCriteria ScanCriteria);
        GeographicCoordinateSystem GetGCS(bool flag);
        void AddElement(Element Element);
    }

    public interface Attachment : ModelReference
    {
        string AttachName { get; }
        string LogicalName { get; }
        double ScaleFactor { get; set; }
        void Rotate(ref Point3d Pivot, double AboutX, double AboutY, double AboutZ, double flag);
        void Rewrite();
        long MdlModelRefP();
    }

    public interface Attachments : IEnumerable
    {
        Attachment Add(string FileSpecification, string ModelName, string LogicalName, string Description,
            ref Point3d MasterOrigin, ref Point3d ReferenceOrigin, bool flag1, bool flag2);
        Attachment AddCoincident1(string FileSpecification, string ModelName, string LogicalName, string Description,
            MsdAddAttachmentFlags Flags);
        void Remove(Attachment Attachment);
        void Refresh();
    }

    public interface ElementCache
    {
        int Count { get; }
    }

    public interface Level
    {
        string Name { get; }
    }

    public interface Levels
    {
        Level this[string name] { get; }
    }

    public interface Fence
    {
        bool IsDefined { get; }
        Element CreateElement();
    }

    public interface GeographicCoordinateSystem
    {
        GeoPoint3D LatLongFromCartesian(ref Point3d Cartesian);
    }

    public interface ElementEnumerator
    {
        bool MoveNext();
        Element Current { get; }
        Element[] BuildArrayFromContents();
    }

    public interface ElementScanCriteria
    {
        void ExcludeAllTypes();
        void IncludeType(MsdElementType Type);
        void ExcludeAllLevels();
        void IncludeLevel(Level Level);
    }

    /// <summary>
    /// Without exclusions every type and level passes; after ExcludeAllTypes or ExcludeAllLevels
    /// only the included ones do.
    /// </summary>
    public class ElementScanCriteriaClass : ElementScanCriteria
    {
        internal HashSet<MsdElementType> Types;
        internal HashSet<string> LevelNames;

        public void ExcludeAllTypes()
        {
            Types = new HashSet<MsdElementType>();
        }

        public void IncludeType(MsdElementType Type)
        {
            if (Types != null)
                Types.Add(Type);
        }

        public void ExcludeAllLevels()
        {
            LevelNames = new HashSet<string>();
        }

        public void IncludeLevel(Level Level)
        {
            if (LevelNames != null)
                LevelNames.Add(Level.Name);
        }
    }

    public interface Element
    {
        MsdElementType Type { get; }
        int GraphicGroup { get; }
        Level Level { get; }
        /// <summary>In master units of its model.</summary>
        Range3d Range { get; }
        bool IsHighlighted { get; set; }
        ModelReference ModelReference { get; }
        bool IsShapeElement();
        TextElement AsTextElement();
        ShapeElement AsShapeElement();
        CellElement AsCellElement();
        TagElement AsTagElement();
        void Move(ref Point3d Offset);
        /// <summary>Rotates about the pivot; angles in radians, only AboutZ turns a plan element.</summary>
        void Rotate(ref Point3d Pivot, double AboutX, double AboutY, double AboutZ);
        void ScaleAll(ref Point3d Origin, double XFactor, double YFactor, double ZFactor);
    }

    public interface ShapeElement : Element
    {
        int VerticesCount { get; }
        Point3d[] GetVertices();
        /// <summary>1-based.</summary>
        Point3d get_Vertex(int Index);
    }

    public interface TextElement : Element
    {
        Point3d Origin { get; }
        string Text { get; }
        Matrix3d Rotation { get; }
    }

    public interface CellElement : Element
    {
        string Name { get; }
        Point3d Origin { get; }
        ElementEnumerator GetSubElements();
    }

    public interface TagElement : Element
    {
        string TagDefinitionName { get; }
        string Value { get; set; }
    }
}
