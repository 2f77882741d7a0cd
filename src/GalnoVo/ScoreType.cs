namespace GalnoVo
{
    /// <summary>
    /// How a leaderboard value is shown: as a number, or as a time in seconds (mm:ss). Undefined is
    /// shown as a number.
    /// </summary>
    public enum ScoreType
    {
        Undefined,
        Score,
        Time
    }
}
