// Stands in for the promotion service: starts PromotionBackend.BackendServer on 127.0.0.1 with the port (and optional data folder) given.
using var host = PromotionBackend.BackendServer.Start(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
Console.WriteLine($"Backend stand-in listening on {host.Url}, VK at {host.VkApiUrl}");
await host.WaitForShutdownAsync();
