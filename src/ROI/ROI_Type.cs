namespace ValleVik.ROI
{
    /// <summary>
    /// Shape of a ROI. The number is stored in ImageTool ROI files.
    /// </summary>
    public enum ROI_Type
    {
        Rectangle = 0,
        Circle = 1,
        Ellipse = 2,
        Trace = 3
    }
}
