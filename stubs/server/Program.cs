// Stand-in for the game's web API server (plain, local): command line.
// dotnet run --project stubs/server -- <port> [game.json] [--client-version N] [--length SECONDS] [--no-scores]
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace GalnoVo.StubServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new ServerOptions { Port = 5080 };
            bool portSet = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "--client-version" && i + 1 < args.Length)
                    options.ClientVersion = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (arg == "--length" && i + 1 < args.Length)
                    options.CompetitionSeconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (arg == "--no-scores")
                    options.NoScores = true;
                else if (!arg.StartsWith("--") && !portSet)
                {
                    options.Port = int.Parse(arg, CultureInfo.InvariantCulture);
                    portSet = true;
                }
                else if (!arg.StartsWith("--") && options.GamePath == null)
                    options.GamePath = arg;
                else
                {
                    Console.Error.WriteLine("usage: <port> [game.json] [--client-version N] [--length SECONDS] [--no-scores]");
                    return 2;
                }
            }

            var stop = new ManualResetEventSlim();
            Action<PosixSignalContext> onSignal = context =>
            {
                context.Cancel = true;
                stop.Set();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
            using (var server = new ApiServer(options))
            {
                server.Start();
                Console.WriteLine("listening on " + server.Url);
                stop.Wait();
            }
            return 0;
        }
    }
}
