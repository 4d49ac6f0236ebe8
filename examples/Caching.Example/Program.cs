using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quasar.Common.Caching;

var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
var cache = new ServiceCollection().AddCaching(configuration).BuildServiceProvider().GetRequiredService<ICacheManager>();

object[][] keys = [["users", 1], ["users", 2], ["orders", 1]];
foreach (var key in keys)
{
	// Text is the composed key, e.g. "users.1".
	await cache.Set(key, $"value of {cache.ComposeKey(key).Item1}");
}
await Print("Stored");

// Removes entries tagged with part "users"; "orders.1" stays readable.
await cache.RemoveByParts("users");
await Print("After RemoveByParts(\"users\")");

async Task Print(string title)
{
	Console.WriteLine($"{title}:");
	foreach (var key in keys)
	{
		Console.WriteLine($"\t{cache.ComposeKey(key).Item1} = {await cache.Get<string>(key) ?? "(none)"}");
	}
}
