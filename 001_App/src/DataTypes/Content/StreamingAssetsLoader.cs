using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace App.DataTypes.Content {
    /// <summary>
    /// Reads the files under Application.streamingAssetsPath; every path here is relative to it,
    /// with '/' between folders.
    /// </summary>
    public static class StreamingAssetsLoader {
        /// <summary>
        /// The matching files of the folder and its subfolders, in ordinal order so that loads run
        /// the same way on every platform; none when the folder is missing.
        /// </summary>
        public static IEnumerable<string> ListFilesInFolderRecursive(string folder, string searchPattern = "*") {
            var root = Application.streamingAssetsPath;
            var path = Path.Combine(root, folder);
            if (!Directory.Exists(path)) {
                return Array.Empty<string>();
            }

            return Directory.GetFiles(path, searchPattern, SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(root, file).Replace("\\", "/"))
                .OrderBy(file => file, StringComparer.Ordinal)
                .ToArray();
        }

        public static string LoadString(string path) {
            return File.ReadAllText(Path.Combine(Application.streamingAssetsPath, path));
        }
    }
}
