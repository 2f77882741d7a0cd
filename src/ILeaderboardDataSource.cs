/// <summary>
/// A behaviour the leaderboard can take its score from (score label, timer label, score bar, global).
/// </summary>
public interface ILeaderboardDataSource
{
    float LeaderboardValue();
}
