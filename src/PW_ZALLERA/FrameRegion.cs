/*
 * Holds what is recorded for a frame search region: a format name, a title block origin, and a
 * flag saying whether that origin is valid.
 */
using Bentley.Interop.MicroStationDGN;

namespace PW_ZALLERA
{
    class FrameRegion : SearchRegion
    {
        public string FormatName { get; set; }
        public Point3d TitleBlockOrigin { get; set; }
        public bool ValidTitleBlockOrigin { get; set; }

        public FrameRegion(int group) : base(group) { }
    }
}
