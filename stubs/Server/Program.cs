// Stands in for the game's metrics/datahub server: `dotnet run --project stubs/Server [--port N] [--state DIR]`.
using System;
using System.IO;
using System.Threading;
using Server;

int port = 8000;
string state = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".skyrisecity-server");
for (int i = 0; i + 1 < args.Length; i += 2) {
    if (args[i] == "--port") {
        port = int.Parse(args[i + 1]);
    } else if (args[i] == "--state") {
        state = args[i + 1];
    }
}
new MetricsServer(Path.Combine(AppContext.BaseDirectory, "data"), state).Start(port);
Console.WriteLine($"Listening on http://localhost:{port}/metrics (state in {state})");
Thread.Sleep(Timeout.Infinite);
