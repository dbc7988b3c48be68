/*
 * File helpers. One reads folder entries from .vf files in a startup folder under common
 * application data. Another lists a folder's video files by the configured extensions, and a third
 * hashes text to a Guid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace mveEngine
{
    public static class FileUtil
    {
        public static List<string> GetMBfolders()
        {
            var startupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MediaBrowser", "StartupFolder");
            // A missing startup folder gives an empty list instead of an exception.
            if (!Directory.Exists(startupFolder))
            {
                return new List<string>();
            }

            // Every line starting with "folder:", in any letter case, yields the trimmed rest. For
            // example, "Folder: /media/films " gives "/media/films"; other lines are ignored.
            return Directory.GetFiles(startupFolder, "*.vf")
                .SelectMany(File.ReadAllLines)
                .Where(line => line.StartsWith("folder:", StringComparison.OrdinalIgnoreCase))
                .Select(line => line.Substring("folder:".Length).Trim())
                .ToList();
        }

        public static List<string> GetVideoFiles(string folder)
        {
            // For example, ".MKV;.avi" gives [".mkv", ".avi"]. Only files directly in the folder
            // are listed, sorted by full path. A file with no extension never matches, because
            // empty entries are removed.
            var extensions = Config.Instance.FilmExtension.ToLowerInvariant().Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return Directory.GetFiles(folder).Where(file => extensions.Contains(Path.GetExtension(file).ToLowerInvariant())).OrderBy(file => file).ToList();
        }

        public static Guid GetMD5(string text)
        {
            using (var md5 = MD5.Create())
            {
                // MD5 yields exactly the 16 bytes the Guid constructor takes, so the same text
                // always gives the same Guid. Item ids and image cache file names rely on this.
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
