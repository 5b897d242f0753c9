/*
 * Exposes the minimum and maximum X and Y of a two-dimensional extent.
 */
namespace PW_ZALLERA
{
    public interface IBoundable2D
    {
        double MaxX { get; }
        double MaxY { get; }
        double MinX { get; }
        double MinY { get; }
    }
}
