// Stands in for the scan-terminal web app's server: dotnet run --project stubs/ScanTerminalServer -- [port]
using ScanTerminalServer;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
await ScanTerminal.Create(port).RunAsync();
