// Stand-in for the AlveDex update server, which can't be had here.
// dotnet run --project stubs/UpdateServer -- <release folder> <version> [port]
using UpdateServer;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: UpdateServer <release folder> <version> [port]");
    return 1;
}

using var server = new ReleaseServer(args[0], args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
Console.WriteLine($"Serving {Path.GetFullPath(args[0])} as version {args[1]}");
Console.WriteLine($"GALLARIX_UPDATE_URL={server.DownloadsUrl}");
await Task.Delay(Timeout.Infinite);
return 0;
