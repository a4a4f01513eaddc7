namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// @CloudBackup - for sending to cloud
    /// </summary>
    public class FileSpecifier
    {
        /// <summary>
        /// Name of file or folder
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Null for folders; content of file otherwise
        /// </summary>
        public byte[] Bytes { get; set; }
    }
}
