using JetBrains.Annotations;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Configuration;    // GetConnectionString
using Microsoft.Extensions.Options;
using ZiggyCreatures.Caching.Fusion;
using ZiggyCreatures.Caching.Fusion.Serialization;
using ZiggyCreatures.Caching.Fusion.Serialization.NewtonsoftJson;
using ZiggyCreatures.Caching.Fusion.Backplane.StackExchangeRedis;
using Quasar.Common.Extensions;

namespace Quasar.Common.Caching;

[PublicAPI]
public static class Startup
{
	/// <summary>
	/// Reads settings from the "Caching" section.
	/// </summary>
	public static IServiceCollection AddCaching (this IServiceCollection services, IConfiguration configuration) =>
		services.AddCaching(configuration, "Caching");

	public static IServiceCollection AddCaching(this IServiceCollection services, IConfiguration configuration, string sectionName)
	{
		var cfg = new Settings();
		configuration.Bind(sectionName, cfg);

		// The setting is tried first as a connection string name and then as a literal. With the
		// default "Redis" and no such connection string, the host becomes "Redis".
		var redisConn = configuration.GetConnectionString(cfg.RedisConnectionString) ?? "";
		if (redisConn.IsBlank() && !cfg.RedisConnectionString.IsBlank())
			redisConn = cfg.RedisConnectionString; // tu už makáš s literálem

		// For example, "localhost:6379" with database 2 becomes
		// "localhost:6379,defaultDatabase=2". The check is a case-sensitive substring match.
		if (cfg.RedisDatabase >= 0 && !redisConn.Contains("defaultDatabase"))
			redisConn += $",defaultDatabase={cfg.RedisDatabase}";

		// Resolves the IFusionCache registered below.
		services.AddSingleton<ICacheManager, FusionCacheManager>();

		// Only the in-memory L1 is used unless a flag below is set and the Redis connection string
		// is not blank.
		var builder = services
			.AddFusionCache()                        // L1 (MemoryCache)
			.WithDefaultEntryOptions(cfg.DefaultEntryOptions);

		// --- L2 Distributed (Redis)
		if (cfg.UseDistributedL2 && !redisConn.IsBlank())
		{
			// FusionCache serializace přes Microsoft.Extensions.Distributed + Newtonsoft
			builder.WithNewtonsoftJsonSerializer().WithDistributedCache(
				new RedisCache(new RedisCacheOptions
				{
					Configuration = redisConn
				})
			);
		}

		// --- Backplane (pokud máš víc instancí)
		if (cfg.UseBackplane && !redisConn.IsBlank())
		{
			// Enabled independently of L2, and needs only UseBackplane and a connection string.
			builder.WithBackplane(new RedisBackplane(new RedisBackplaneOptions
			{
				Configuration = redisConn
			}));
		}

		return services;
	}
}
