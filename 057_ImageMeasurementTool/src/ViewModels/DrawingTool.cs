namespace ImageMeasurementTool.ViewModels
{
    /// <summary>
    /// What a drag on the image draws: a selection frame or a new shape.
    /// </summary>
    public enum DrawingTool
    {
        Selection,
        Line,
        Rectangle,
        Ellipse,
    }

    /// <summary>
    /// What dragging does to the shape being edited.
    /// </summary>
    public enum EditOperation
    {
        Resize,
        Move,
        Rotate,
    }
}
