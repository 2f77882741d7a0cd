// Stand-in for the game's web API server (plain, local): the settings of one ApiServer.
namespace GalnoVo.StubServer
{
    public class ServerOptions
    {
        /// <summary>Loopback port; 0 picks a free one.</summary>
        public int Port = 0;

        /// <summary>The game document served as the competition's app_data: a path, or a file name in DataDir; null = DataDir/game.json.</summary>
        public string GamePath = null;

        /// <summary>Answer of GET client_version; read on every request, so a test may change it while running.
        /// The app opens its force-update panel for values above 14.</summary>
        public int ClientVersion = 14;

        /// <summary>Seconds from the server's creation to the competition's end.</summary>
        public double CompetitionSeconds = 7 * 24 * 3600;

        /// <summary>Start with an empty leaderboard (no seeded scores).</summary>
        public bool NoScores = false;

        /// <summary>The seed folder; null = the data folder next to the assembly.</summary>
        public string DataDir = null;
    }
}
