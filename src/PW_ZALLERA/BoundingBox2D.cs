/*
 * Holds an axis-aligned 2D rectangle as a Bentley DRange2d and answers questions about it: its
 * corners, edges, centre, width and height. The point-list constructors scan every point once to
 * find the smallest and largest X and Y. ExpandToInclude merges another box by range union, and
 * HasOverlap tests two boxes through their range intersection. GetAsRange3d carries the rectangle
 * over to the MicroStation interop Range3d type.
 */
using System.Collections.Generic;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;

namespace PW_ZALLERA
{
    public class BoundingBox2D
    {
        private DRange2d range = new DRange2d();

        public BoundingBox2D(BoundingBox2D geometry2D)
        {
            range = geometry2D.range;
        }

        /// <summary>
        /// The minimums start at double.MaxValue and the maximums at double.MinValue, so the first
        /// point replaces all four. With an empty list they keep those starting values, leaving Low
        /// above High. For the points (1,5) and (4,2) the result is Low (1,2) and High (4,5).
        /// </summary>
        public BoundingBox2D(IEnumerable<Point2d> list)
        {
            range = new DRange2d();
            double lowerx, lowery, upperx, uppery;
            lowerx = lowery = double.MaxValue;
            upperx = uppery = double.MinValue;

            foreach (var pt in list)
            {
                lowerx = pt.X < lowerx ? pt.X : lowerx;
                lowery = pt.Y < lowery ? pt.Y : lowery;
                upperx = pt.X > upperx ? pt.X : upperx;
                uppery = pt.Y > uppery ? pt.Y : uppery;
            }
            range.Low = new DPoint2d(lowerx, lowery);
            range.High = new DPoint2d(upperx, uppery);
        }
        /// <summary>
        /// Same single scan as the Point2d constructor, for DPoint2d input.
        /// </summary>
        public BoundingBox2D(IEnumerable<DPoint2d> list)
        {
            range = new DRange2d();
            double lowerx, lowery, upperx, uppery;
            lowerx = lowery = double.MaxValue;
            upperx = uppery = double.MinValue;

            foreach (var pt in list)
            {
                lowerx = pt.X < lowerx ? pt.X : lowerx;
                lowery = pt.Y < lowery ? pt.Y : lowery;
                upperx = pt.X > upperx ? pt.X : upperx;
                uppery = pt.Y > uppery ? pt.Y : uppery;
            }
            range.Low = new DPoint2d(lowerx, lowery);
            range.High = new DPoint2d(upperx, uppery);
        }

        public DRange2d Range()
        {
            return range;
        }

        /// <summary>
        /// Copies only X and Y of both corners; Z is never assigned here and keeps whatever a new
        /// Range3d holds.
        /// </summary>
        public Range3d GetAsRange3d()
        {
            Range3d rng = new Range3d();
            rng.Low.X = range.Low.X;
            rng.Low.Y = range.Low.Y;
            rng.High.X = range.High.X;
            rng.High.Y = range.High.Y;
            return rng;
        }

        public void ExpandToInclude(BoundingBox2D geometry2D)
        {
            range = DRange2d.FromUnion(this.range, geometry2D.range);
        }

        /// <summary>
        /// True when the intersection of the two ranges is not empty, as DRange2d.IsEmpty decides
        /// it.
        /// </summary>
        public bool  HasOverlap(BoundingBox2D geometry2D)
        {
            return !(DRange2d.FromIntersection(this.range, geometry2D.range).IsEmpty());
        }

        public void  ExpandToInclude(IEnumerable<BoundingBox2D> list)
        {
        }

        public DPoint2d BottomLeftVertex()
        {
            return range.Low;
        }

        public DPoint2d BottomRightVertex()
        {
            return new DPoint2d(range.High.X, range.Low.Y);
        }

        public DPoint2d TopLeftVertex()
        {
            return new DPoint2d(range.Low.X, range.High.Y);
        }

        public DPoint2d TopRightVertex()
        {
            return range.High;
        }

        /// <summary>
        /// Midpoint of the two corners: Low (0,0) and High (10,4) give (5,2).
        /// </summary>
        public DPoint2d Centre()
        {
            return new DPoint2d((range.High.X + range.Low.X) / 2, (range.High.Y + range.Low.Y) / 2);
        }

        public double Bottom()
        {
            return range.Low.Y;
        }

        public double Top()
        {
            return range.High.Y;
        }
        public double Left()
        {
            return range.Low.X;
        }
        public double Right()
        {
            return range.High.X;
        }
        public double Height()
        {
            return range.YSize;
        }
        public double Width()
        {
            return range.XSize;
        }
    }
}
