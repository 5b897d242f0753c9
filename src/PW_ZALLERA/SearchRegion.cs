/*
 * Collects the shape and text elements that share one graphic group into a search region, and
 * decides whether the region is usable. Assigning Shape records the model's resolution and
 * converts each vertex into the points the region model uses and into units-of-resolution (UOR)
 * points of the active model. It also derives the bounding box and range from those points.
 * Assigning Text or Shape more than once raises the matching "multiple" flag, so IsValid accepts
 * only a region with exactly one text and one shape.
 */
using System;
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace PW_ZALLERA
{
    internal class SearchRegion
    {
        public SearchRegion(int group)
        {
            Group = group;
            NativeMUPoints = new List<Point2d>();
            UorPoints = new List<Point2d>();
        }

        public string ModelFilename { get; set; }
        public bool HasShape { get; set; }
        public bool HasMultipleShapes { get; set; }
        public bool HasText { get; set; }
        public bool HasMultipleTexts { get; set; }

        /// <summary>
        /// Valid only with a non-zero group, at least one point, non-empty text, exactly one text
        /// and exactly one shape.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Group == 0)
                    return false;
                if (NativeMUPoints.Count == 0)
                    return false;
                if (string.IsNullOrEmpty(Text))
                    return false;
                if (HasText == false)
                    return false;
                if (HasShape == false)
                    return false;
                if (HasMultipleTexts == true)
                    return false;
                if (HasMultipleShapes)
                    return false;
                else
                    return true;
            }
        }

        public int Group { get; set; }

        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // A second assignment marks the region as ambiguous; HasText becomes true even for
                // null or empty text, which IsValid rejects separately.
                if (HasText)
                {
                    HasMultipleTexts = true;
                }
                HasText = true;
                _text = value;
            }
        }
        /// <summary>
        /// Set only by the Shape setter, to the shape model's UORs per master unit.
        /// </summary>
        public double Resolution { get; private set; }
        private List<Point2d> _NativeMUPoints;
        public List<Point2d> NativeMUPoints
        {
            get
            {
                return _NativeMUPoints;
            }
            set
            {
                _NativeMUPoints = value;
            }
        }
        private List<Point2d> _UorPoints;
        public List<Point2d> UorPoints
        {
            get
            {
                return _UorPoints;
            }
            set
            {
                _UorPoints = value;
            }
        }
        public BoundingBox2D NativeMUBoundingBox { get; private set; }
        public Point3d TextOrigin { get; set; }
        public Matrix3d TextRotation { get; set; }
        public double DiagonalDistance { get; set; }
        public Range3d ShapeRange { get; private set; }
        public override string ToString()
        {
            return Text;
        }

        public ShapeElement Shape
        {
            set
            {
                // HasShape is set before the conversion, so it stays true, and the point lists may
                // be partly filled, if the conversion throws.
                if (HasShape)
                {
                    HasMultipleShapes = true;
                }
                HasShape = true;
                try
                {
                    double regionResRelToMaster = value.ModelReference.UORsPerMasterUnit;
                    Resolution = regionResRelToMaster;
                    Point3d uorOrigin = value.ModelReference.GlobalOrigin;

                    double nativeMUToLocalUOR = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.UORsPerMasterUnit / regionResRelToMaster;

                    // Each vertex v goes through three steps: v times the active resolution plus
                    // the active origin, then minus the region origin and divided by the region
                    // resolution, then back through the active resolution and origin. With active
                    // resolution 10000, region resolution 1000 and zero origins, (2,3) gives
                    // (20000,30000), then (20,30), then (200000,300000).
                    foreach (Point3d v in value.GetVertices())
                    {
                        Point2d dgnMUPoint = new Point2d() { X = v.X, Y = v.Y };
                        Point2d uorPoint = ToUOR(Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference, dgnMUPoint);
                        dgnMUPoint = ToMU(value.ModelReference, uorPoint);
                        uorPoint = ToUOR(Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference, dgnMUPoint);
                        NativeMUPoints.Add(dgnMUPoint);
                        UorPoints.Add(uorPoint);
                    }
                    // The bounding box and range come from the converted points only, so they are
                    // set only when a shape has been assigned.
                    NativeMUBoundingBox = new BoundingBox2D(NativeMUPoints);
                    ShapeRange = NativeMUBoundingBox.GetAsRange3d();
                }
                catch (Exception ex)
                {
                    DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "SearchRegion.Shape(): " + ex.Message, "");
                }
            }
        }

        /// <summary>
        /// Computes point times the model's UORs per master unit plus the model's global origin.
        /// </summary>
        private Point2d ToUOR(ModelReference model, Point2d uorPoint)
        {
            double modelResolution = model.UORsPerMasterUnit;
            Point3d modelOrigin = model.GlobalOrigin;

            return new Point2d()
            {
                X = (uorPoint.X * modelResolution + modelOrigin.X),
                Y = (uorPoint.Y * modelResolution + modelOrigin.Y)
            };
        }

        /// <summary>
        /// Inverse of ToUOR: subtracts the model's global origin, then divides by its UORs per
        /// master unit.
        /// </summary>
        private static Point2d ToMU(ModelReference model, Point2d muPoint)
        {
            double modelResolution = model.UORsPerMasterUnit;
            Point3d modelOrigin = model.GlobalOrigin;

            return new Point2d()
            {
                X = (muPoint.X - modelOrigin.X) / modelResolution,
                Y = (muPoint.Y - modelOrigin.Y) / modelResolution,
            };
        }
    }
}
