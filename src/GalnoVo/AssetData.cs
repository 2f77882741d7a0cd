/*
 * Describes a cached asset: an id, a group naming its folder, a remote url, a local path, and
 * optional loaded texture, audio or raw bytes. Create and the list overload read id, group, url
 * and path from JSON, and ToJSONString writes the same four fields back. The loaded data is never
 * serialized. GetString maps each group to the folder name that AssetPathMaker uses.
 */
using System;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

namespace GalnoVo
{
    public enum AssetGroup : int
    {
        kProjectPreview,
        kUserIcon,
        kImagePreview,
        kImageFull,
        kAudio,
        kGif,
        kOwnProjectPreview,
        kTempPreview,
        /// <summary>
        /// Used as the "no group" value in new AssetData, and maps to "undefined".
        /// </summary>
        kMaxNum
    }
    
    internal static class AssetGroupExtension
    {
        /// <summary>
        /// kMaxNum and any integer cast outside the enum fall to "undefined".
        /// </summary>
        public static string GetString(this AssetGroup val)
        {
            switch (val)
            {
                case AssetGroup.kProjectPreview: return "project_preview";
                case AssetGroup.kUserIcon: return "user_icon";
                case AssetGroup.kImagePreview: return "image_preview";
                case AssetGroup.kImageFull: return "image_full";
                case AssetGroup.kAudio: return "audio";
                case AssetGroup.kGif: return "gif";
                case AssetGroup.kOwnProjectPreview: return "my_project_preview";
                case AssetGroup.kTempPreview: return "temp_preview";
                                
                default: return "undefined";
            }
        }
    }
    
    public class AssetData
    {
        public string id { get; set; }
        public AssetGroup group { get; set; }
        public string url { get; set; }
        public string path { get; set; }
        public UnityEngine.Texture2D texture2D { get; set; }
        public UnityEngine.AudioClip audioClip { get; set; }
        public byte[] rawBytes { get; set; }

        public AssetData() 
        {
            id = string.Empty;
            // kMaxNum marks a group that has not been set yet.
            group = AssetGroup.kMaxNum;
            url = string.Empty;
            path = string.Empty;
            texture2D = null;
            audioClip = null;
            rawBytes = new byte[0];
        }

        [NotNull]
        public static AssetData Create([NotNull] WyrmTale.JSON jsonData)
        {
            if (jsonData == null) throw new ArgumentNullException("jsonData");
            
            var newData = new AssetData();

            newData.id = jsonData.ToString("id");
            // The int is cast with no range check, so an unknown number becomes a group whose
            // string is "undefined".
            newData.group = (AssetGroup)jsonData.ToInt("group");
            newData.url = jsonData.ToString("url");
            newData.path = jsonData.ToString("path");

            return newData;
        }

        public static System.Collections.Generic.List<AssetData> Create(string jsonString)
        {
            System.Collections.Generic.List<AssetData> list = new System.Collections.Generic.List<AssetData>();

            WyrmTale.JSON data = new WyrmTale.JSON();
            data.serialized = jsonString;
            var jList = data.ToArray<WyrmTale.JSON>("objects");

            foreach (var jsonData in jList)
            {
                var assetData = AssetData.Create(jsonData);
                list.Add(assetData);
            }

            return list;
        }

        /// <summary>
        /// Writes only the four identifying fields; the texture, audio clip and raw bytes are not
        /// included.
        /// </summary>
        public string ToJSONString()
        {
            var jsonData = new WyrmTale.JSON();
            jsonData["id"] = id;
            jsonData["group"] = (int)group;
            jsonData["url"] = url;
            jsonData["path"] = path;

            return jsonData.serialized;
        }

        public override string ToString()
        {
            return
                $"ApiDataPlacement:\n  id: {id}\n  group: {(group.GetString())}\n  url: {url}\n  path: {path}";
        }

        /// <summary>
        /// Decides by the group argument, which shadows the group property. Image-like groups need
        /// a texture, audio needs a clip, and any other group returns false.
        /// </summary>
        public bool IsAssetHasBinaryData(AssetGroup group)
        {
            switch (group)
            {
                case AssetGroup.kProjectPreview:
                case AssetGroup.kUserIcon:
                case AssetGroup.kImagePreview:
                case AssetGroup.kImageFull:
                case AssetGroup.kGif:
                case AssetGroup.kOwnProjectPreview:
                case AssetGroup.kTempPreview: return texture2D != null;

                case AssetGroup.kAudio: return audioClip != null;
                                
                default: return false;
            }
        }
    }
}
