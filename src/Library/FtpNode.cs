/*
 * Holds one server entry's name, size, path and kind.
 */
namespace PriraTor.Connectors.Ftp.Library
{
    public class FtpNode
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string Path { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsSymbolicLink { get; set; }

        /// <summary>
        /// Null for directories and links; otherwise the path's extension with its dot, e.g.
        /// ".csv", or "" when there is none.
        /// </summary>
        public string Extension => !IsDirectory && !IsSymbolicLink ? System.IO.Path.GetExtension(Path) : null;
    }
}
