namespace GalnoVo
{
    /// <summary>
    /// A window the RB window manager shows and hides.
    /// </summary>
    public interface RB_IWindow
    {
    }
}
