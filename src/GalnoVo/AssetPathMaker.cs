/*
 * Builds the local file path for an asset as persistentDataPath/<group folder>/<id><ext>, creating
 * the group folder if needed. It then resolves both paths and throws if the file would land
 * outside that folder.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace GalnoVo
{
    public static class AssetPathMaker
    {
        [NotNull]
        public static string MakePath([NotNull] AssetData asset, [NotNull] string ext)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            if (ext == null) throw new ArgumentNullException(nameof(ext));
            
            string filePath;
            var dir = System.IO.Path.Combine(Application.persistentDataPath, asset.group.GetString());

            // The folder is created before the check below, so it can exist even when this call
            // throws.
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);

            filePath =System.IO.Path.Combine(dir, asset.id + ext);

            // Separators are trimmed and one is added back so the prefix test requires a folder
            // boundary. For example, ".../audio2/x" does not match ".../audio/", and an id such as
            // "../x" resolves outside the folder and throws.
            var fullDir = System.IO.Path.GetFullPath(dir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                          + System.IO.Path.DirectorySeparatorChar;
            var fullPath = System.IO.Path.GetFullPath(filePath);
            if (!fullPath.StartsWith(fullDir, StringComparison.Ordinal))
                throw new ArgumentException("Asset id does not name a file inside the asset folder", nameof(asset));

            return filePath;
        }
    }
}
