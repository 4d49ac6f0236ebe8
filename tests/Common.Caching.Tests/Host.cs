using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quasar.Common.Caching;

namespace Common.Caching.Tests;

internal static class Host
{
	/// <summary>
	/// The REDIS environment variable overrides the default localhost:6379.
	/// </summary>
	public static string Redis => Environment.GetEnvironmentVariable("REDIS") ?? "localhost:6379";

	public static IConfiguration Configuration(params (string Key, string? Value)[] settings)
		=> new ConfigurationBuilder().AddInMemoryCollection(settings.Select(s => KeyValuePair.Create(s.Key, s.Value))).Build();

	/// <summary>
	/// Each call builds its own service provider, so two calls give separate cache instances.
	/// </summary>
	public static ICacheManager Cache(params (string Key, string? Value)[] settings)
		=> Resolve(new ServiceCollection().AddCaching(Configuration(settings)));

	public static ICacheManager Resolve(IServiceCollection services)
		=> services.BuildServiceProvider().GetRequiredService<ICacheManager>();
}
