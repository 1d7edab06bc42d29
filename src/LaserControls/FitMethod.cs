namespace LaserControls
{
    /// <summary>
    /// How a curve is fitted through its points. The value is stored as the layer's SmoothType;
    /// Smooth is the spline under another name.
    /// </summary>
    public enum FitMethod
    {
        Spline = 0,
        Linear = 1,
        Smooth = Spline
    }
}
