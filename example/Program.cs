// The library's one example: runs one job of VidSafeProject.Utils a command.
using VidSafeProject.Utils;
using VidSafeProject.Utils.Host;

// Dispatches a command-line verb to LogFileCompressor or NamedPipeServer, starting MauiHost first
// for the three log verbs, and exits 0 on success or 1 after printing usage.
if (args.FirstOrDefault() is "logs" or "open" or "reveal")
{
    MauiHost.Start();
}

// A verb with nothing after it matches no case, so even "logs" alone prints usage.
switch (args.Length > 1 ? args[0] : null)
{
    case "logs":
        // Only an exact "silent" third argument picks Silent; anything else runs Normal.
        var mode = args.Length > 2 && args[2] == "silent" ? LogFileCompressor.CompressLogMode.Silent : LogFileCompressor.CompressLogMode.Normal;
        Console.WriteLine(await new LogFileCompressor().CompressAndSaveLatestLogsAndReturnPath(args[1], mode));
        break;
    case "open":
        await new LogFileCompressor().CompressAndSaveLatestLogs(args[1]);
        break;
    case "reveal":
        await new LogFileCompressor().OpenFolderAndHighlightFile(args[1]);
        break;
    case "serve" when args.Length > 2:
        var server = new NamedPipeServer(args[1]);
        var serving = server.StartServerAsync(args[2]);
        // Serves until a line or the end of standard input comes.
        Console.ReadLine();
        server.StopServer();
        // Awaiting after StopServer waits for the serving task to complete before exit.
        await serving;
        break;
    default:
        Console.WriteLine("usage: logs <userId> [silent] | open <userId> | reveal <file> | serve <pipeName> <arguments>");
        return 1;
}
return 0;
