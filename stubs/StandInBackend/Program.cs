// Stand-in of the game's backend (not the real service): run with --urls http://127.0.0.1:5080.
using System;
using StandInBackend;

var urlIndex = Array.IndexOf(args, "--urls");
await using var server = await StandInServer.StartAsync(urlIndex >= 0 ? args[urlIndex + 1] : "http://127.0.0.1:5080");
Console.WriteLine("Stand-in backend listening on " + server.BaseUrl);
await server.WaitForShutdownAsync();
