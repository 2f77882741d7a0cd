namespace GalnoVo.Assets
{
    /// <summary>
    /// Audio file formats; the name, lower-cased, is the cache file's extension.
    /// </summary>
    public enum AudioFormat
    {
        Undefined = 0,
        Wav,
        Ogg
    }
}
