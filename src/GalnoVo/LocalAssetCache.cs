/*
 * Stores asset bytes on disk and checks whether an asset's file already exists under
 * Application.persistentDataPath, in a folder named for the asset's group, with the asset's id
 * plus an extension as the file name. The AssetData overload of StoreAsset gets its path from
 * AssetPathMaker, and the path overload then writes the bytes.
 */
using System;
using System.IO;
using UnityEngine;

namespace GalnoVo
{
    public sealed class LocalAssetCache
    {
        public LocalAssetCache()
        {
        }

        public void StoreAsset(AssetData assetData, string extension, byte[] bytes)
        {
            if (assetData == null)
            {
                throw new ArgumentNullException("assetData");
            }

            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            string file = AssetPathMaker.MakePath(assetData, extension);
            StoreAsset(file, bytes);
        }

        public void StoreAsset(string path, byte[] bytes)
        {
            if(string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Value cannot be null or empty.", "path");
            }

            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            // WriteAllBytes replaces any existing file and throws if the containing folder does
            // not exist.
            File.WriteAllBytes(path, bytes);
        }

        public bool IsAssetCached(AssetData asset, string ext)
        {
            if(asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentException("Value cannot be null or empty.", "ext");
            }

            string path = Path.Combine(Application.persistentDataPath, asset.group.GetString());
            path = Path.Combine(path, asset.id + ext);
            return File.Exists(path);
        }

        public bool IsAssetCached(AssetData asset, string[] variants, out string extension)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            if (variants == null)
            {
                throw new ArgumentNullException("variants");
            }

            string path = Path.Combine(Application.persistentDataPath, asset.group.GetString());
            // Variants are tried in array order and the first existing file wins; e.g. with ".png"
            // and ".jpg" both on disk and ".png" listed first, extension is ".png". An empty array
            // yields false.
            foreach (string variant in variants)
            {
                string file = string.Format("{0}/{1}{2}", path, asset.id, variant);
                if (File.Exists(file))
                {
                    extension = variant;
                    return true;
                }
            }

            // The out value must be assigned on every path, so a miss sets it to null.
            extension = null;
            return false;
        }
    }
}
