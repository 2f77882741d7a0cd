/// <summary>
/// The states of an <see cref="RBGifPlayer"/>: a load goes PreProcessing, then Loading, then
/// Stopped or Playing; a failed load ends in Error.
/// </summary>
public enum RBPlayingGifState
{
    Disabled,
    PreProcessing,
    Loading,
    Error,
    Stopped,
    Playing
}
