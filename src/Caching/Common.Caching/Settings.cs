using ZiggyCreatures.Caching.Fusion;

namespace Quasar.Common.Caching;

/// <summary>
/// Bound from the configuration section that AddCaching is given, which is "Caching" by default.
/// </summary>
public sealed class Settings
{
	/// <summary>IConfiguration.GetConnectionString(RedisConnectionString or literal). Falls back to literal if not found.</summary>
	public string RedisConnectionString { get; set; } = "Redis";
	/// <summary>
	/// A negative value leaves the connection string's database setting untouched.
	/// </summary>
	public int RedisDatabase { get; set; } = -1;
	public bool UseDistributedL2 { get; set; }
	public bool UseBackplane { get; set; }
	/// <summary>
	/// Applied to every entry unless a call passes its own duration.
	/// </summary>
	public FusionCacheEntryOptions DefaultEntryOptions { get; set; } =
		new FusionCacheEntryOptions(duration: null);
}
