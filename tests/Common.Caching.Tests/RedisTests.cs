using StackExchange.Redis;

namespace Common.Caching.Tests;

public class RedisTests
{
	public record Person(string Name, int Age);

	/// <summary>
	/// Turns on the Redis second level for every test that uses these settings.
	/// </summary>
	private static readonly (string, string?)[] Shared = [("Caching:UseDistributedL2", "true"), ("ConnectionStrings:Redis", Host.Redis)];

	/// <summary>
	/// A fresh key per test keeps runs apart on a shared Redis server.
	/// </summary>
	private static string NewKey() => $"test{Guid.NewGuid():N}";

	[Fact]
	public async Task DistributedL2_SharesEntriesBetweenInstances()
	{
		var (one, two) = (Host.Cache(Shared), Host.Cache(Shared));
		var key = NewKey();

		await one.Set(["people", key], new Person("Ada", 36));

		Assert.Equal(new Person("Ada", 36), await two.Get<Person>(["people", key]));
	}

	[Fact]
	public async Task Backplane_KeepsMemoryCopiesInStep()
	{
		(string, string?)[] settings = [.. Shared, ("Caching:UseBackplane", "true")];
		var (one, two) = (Host.Cache(settings), Host.Cache(settings));
		var key = NewKey();
		await one.Set(key, "old");
		Assert.Equal("old", await one.Get<string>(key));
		// Reading through two caches the value in its memory, so the later read sees "new" only
		// after a notification.
		Assert.Equal("old", await two.Get<string>(key));

		await one.Set(key, "new");
		Assert.True(await Eventually(async () => await two.Get<string>(key) == "new"));

		await one.Remove(key);
		Assert.True(await Eventually(async () => await two.Get<string>(key) == null));
	}

	[Fact]
	public async Task RedisConnectionString_IsTakenAsLiteralWhenConnectionStringsLackIt()
	{
		(string, string?)[] settings = [("Caching:UseDistributedL2", "true"), ("Caching:RedisConnectionString", Host.Redis)];
		var key = NewKey();

		await Host.Cache(settings).Set(key, "v");

		Assert.Equal("v", await Host.Cache(settings).Get<string>(key));
	}

	[Fact]
	public async Task RedisDatabase_SelectsTheDatabaseTheEntriesLandIn()
	{
		var key = NewKey();

		await Host.Cache([.. Shared, ("Caching:RedisDatabase", "3")]).Set(key, "v");

		await using var redis = await ConnectionMultiplexer.ConnectAsync(Host.Redis);
		var server = redis.GetServer(redis.GetEndPoints()[0]);
		// The leading wildcard lets the stored key name carry text before the key.
		Assert.Single(server.Keys(3, $"*{key}"));
		Assert.Empty(server.Keys(0, $"*{key}"));
	}

	/// <summary>
	/// Polls up to 50 times, 100 ms apart, about 5 seconds, as backplane updates arrive later.
	/// </summary>
	private static async Task<bool> Eventually(Func<Task<bool>> condition)
	{
		for (var i = 0; i < 50; i++)
		{
			if (await condition()) return true;
			await Task.Delay(100);
		}
		return false;
	}
}
