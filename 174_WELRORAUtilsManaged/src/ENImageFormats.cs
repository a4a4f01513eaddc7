namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Picture file formats, named as their file extension. Callers look for pictures in the
    /// order declared here.
    /// </summary>
    public enum ENImageFormats
    {
        png,
        jpg,
        bmp,
        wmf
    }
}
