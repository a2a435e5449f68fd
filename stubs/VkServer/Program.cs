// Stands in for the VK API and site: starts VkStandIn.VkServer on 127.0.0.1 with the port (and optional data folder) given.
using var host = VkStandIn.VkServer.Start(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
Console.WriteLine($"VK stand-in listening on {host.Url}");
await host.WaitForShutdownAsync();
