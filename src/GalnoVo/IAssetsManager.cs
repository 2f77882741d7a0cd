namespace GalnoVo
{
    /// <summary>
    /// The registry of downloaded and cached assets.
    /// </summary>
    public interface IAssetsManager
    {
    }
}
