namespace ValleVik.ROI
{
    /// <summary>
    /// A ROI of regular shape with full extents along X (Width) and Y (Height).
    /// </summary>
    public interface IGeometricalROI
    {
        double Width { get; }
        double Height { get; }
    }
}
