/*
 * GZip helpers for byte arrays in memory and for files on disk. The array extensions round-trip,
 * so compress followed by decompress returns the original bytes. The file methods write next to
 * the input: compressing a.txt creates a.txt.gz, and decompressing strips the last extension, so
 * a.txt.gz becomes a.txt and any existing file of that name is overwritten.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace WELRORA.UtilsManaged
{
    public static class UtilsCompress
    {
        public static byte[] compress ( this byte[] @in )
        {
            using (var ms = new MemoryStream ())
            {
                // The GZipStream must be disposed before ms.ToArray, because disposing writes the
                // final compressed block and footer; ToArray still works on the MemoryStream after
                // the GZipStream has closed it.
                using (var gzip = new GZipStream ( ms, CompressionMode.Compress ))
                {
                    gzip.Write ( @in, 0, @in.Length );
                }

                return ms.ToArray ();
            }
        }

        public static byte[] decompress ( this byte[] @in )
        {
            using (var ms = new MemoryStream ( @in ))
            {
                using (var gzip = new GZipStream ( ms, CompressionMode.Decompress ))
                {
                    using (var msOut = new MemoryStream ())
                    {
                        gzip.CopyTo ( msOut );

                        return msOut.ToArray ();
                    }
                }
            }
        }

        public static void CompressFile ( string file )
        {
            CompressFile ( new FileInfo ( file ) );
        }

        public static void CompressFile ( FileInfo fileToCompress )
        {
            using (var originalFileStream = fileToCompress.OpenRead ())
            {
                // Hidden files and files already ending in ".gz" are skipped without notice; the
                // extension test is case-sensitive, so a ".GZ" file is compressed again.
                if (( File.GetAttributes ( fileToCompress.FullName ) & FileAttributes.Hidden ) != FileAttributes.Hidden && fileToCompress.Extension != ".gz")
                {
                    // File.Create overwrites any existing .gz file with the same name.
                    using (var compressedFileStream = File.Create ( fileToCompress.FullName + ".gz" ))
                    {
                        using (var compressionStream = new GZipStream ( compressedFileStream, CompressionMode.Compress ))
                        {
                            originalFileStream.CopyTo ( compressionStream );
                            // Because the GZip stream is still open, compressedFileStream.Length
                            // counts only the bytes flushed so far, so the logged size can be
                            // below the final file size.
                            Trace.WriteLine ( $"Compressed {fileToCompress.Name} from {fileToCompress.Length} to {compressedFileStream.Length} bytes" );
                        }
                    }
                }
            }
        }

        public static void DecompressFile ( string file )
        {
            DecompressFile ( new FileInfo ( file ) );
        }

        public static void DecompressFile ( FileInfo fileToDecompress )
        {
            using (var originalFileStream = fileToDecompress.OpenRead ())
            {
                var currentFileName = fileToDecompress.FullName;
                // The last extension is removed whatever it is, e.g. data.bin.gz gives data.bin; a
                // name without an extension maps to itself, and creating that file while it is
                // open for reading fails.
                var newFileName = currentFileName.Remove ( currentFileName.Length - fileToDecompress.Extension.Length );

                using (var decompressedFileStream = File.Create ( newFileName ))
                {
                    using (var decompressionStream = new GZipStream ( originalFileStream, CompressionMode.Decompress ))
                    {
                        decompressionStream.CopyTo ( decompressedFileStream );
                        Trace.WriteLine ( $"Decompressed: {fileToDecompress.Name}" );
                    }
                }
            }
        }
    }
}
