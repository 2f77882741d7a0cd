using System;
using WyrmTale;

/// <summary>
/// A server asset that a scene uses, named by its UUID. Saved games list them as
/// <c>{ "UUID": "...", "Type": "Image" }</c>; equal UUID and type are the same asset.
/// </summary>
public class KAsset
{
    public enum AssetType
    {
        Undefined,
        Image,
        Sound,
        Sprite,
        Gif
    }

    public string UUID { get; private set; }

    public AssetType assetType { get; private set; }

    public KAsset(string uuid, AssetType type)
    {
        UUID = uuid;
        assetType = type;
    }

    /// <summary>
    /// The type is read by name, in any case; an unknown type is Undefined.
    /// </summary>
    public static explicit operator KAsset(JSON json)
    {
        AssetType type;
        if (!Enum.TryParse(json.ToString("Type"), true, out type))
        {
            type = AssetType.Undefined;
        }

        return new KAsset(json.ToString("UUID"), type);
    }

    public override bool Equals(object obj)
    {
        KAsset other = obj as KAsset;
        return other != null && other.UUID == UUID && other.assetType == assetType;
    }

    public override int GetHashCode()
    {
        return (UUID ?? string.Empty).GetHashCode() * 31 + (int)assetType;
    }
}
