using System.Collections.Generic;
using System.IO;

namespace Alraro.Talranix.SecsLib.Common.Utils
{
  public static class IoTools
  {
    public static FileInfo[] GetFiles(
      DirectoryInfo dir, string searchPatterns, params char[] separator)
    {
      List<FileInfo> list = new List<FileInfo>();

      // Each pattern is searched separately and results keep pattern order. A file that matches
      // two patterns is listed twice.
      foreach (var p in searchPatterns.Split(separator))
      {
        list.AddRange(dir.GetFiles(p));
      }

      return list.ToArray();
    }
		
    public static FileInfo[] GetFiles(
      string dir, string searchPatterns, params char[] separator)
    {
      return GetFiles(new DirectoryInfo(dir), searchPatterns, separator);
    }

		/// <summary>
		/// Reads all bytes from a binary file without opening it for write access
		/// </summary>
		/// <param name="path">The file to read</param>
		/// <returns>Byte array containing the content of the file</returns>
		public static byte[] ReadAllBytes(string path)
		{
			byte[] values;

			// FileShare.Read lets other readers share the file. The open fails if another process
			// already has it open for writing.
			using (FileStream fs = new FileStream(
				path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				int p = 0;

				// The length is cast to int, so the file must be under 2 GB. Read may return fewer
				// bytes than asked, which is why it loops.
				int length = (int)fs.Length;

				values = new byte[length];

				while (length > 0)
				{
					int read = fs.Read(values, p, length);
					p += read;
					length -= read;
				}
			}

			return values;
		}

  }
}
