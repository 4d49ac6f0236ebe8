using Microsoft.Extensions.DependencyInjection;
using Quasar.Common.Caching;

namespace Common.Caching.Tests;

public class CacheManagerTests
{
	private static readonly TimeSpan Short = TimeSpan.FromMilliseconds(200);

	[Fact]
	public async Task AddCaching_AppliesTheDefaultEntryOptionsOfItsSection()
	{
		// The Caching section sets 200 ms, matching Short, while Other keeps one hour, so only
		// fromCaching loses its entry.
		var configuration = Host.Configuration(("Caching:DefaultEntryOptions:Duration", "00:00:00.2"), ("Other:DefaultEntryOptions:Duration", "01:00:00"));
		var fromCaching = Host.Resolve(new ServiceCollection().AddCaching(configuration));
		var fromOther = Host.Resolve(new ServiceCollection().AddCaching(configuration, "Other"));
		Assert.IsType<FusionCacheManager>(fromCaching);

		await fromCaching.Set("k", "v");
		await fromOther.Set("k", "v");
		// Waiting three times Short (600 ms) leaves margin past the 200 ms duration.
		await Task.Delay(Short * 3);

		Assert.Null(await fromCaching.Get<string>("k"));
		Assert.Equal("v", await fromOther.Get<string>("k"));
	}

	[Fact]
	public async Task SetAndGet_KeyFormsNameTheSameEntry()
	{
		var cache = Host.Cache();

		await cache.Set(["users", "a"], "by parts");
		Assert.Equal("by parts", await cache.Get<string>("users.a"));
		await cache.Set(cache.ComposeKey("users", "a"), "composed");
		Assert.Equal("composed", await cache.Get<string>(["users", "a"]));

		// Storing null overwrites "composed"; the read then gives null.
		await cache.Set<string?>("users.a", null);
		Assert.Null(await cache.Get<string>(cache.ComposeKey("users", "a")));
		// A missing value-type entry reads as its default, here 0.
		Assert.Equal(0, await cache.Get<int>("missing"));
	}

	[Fact]
	public async Task GetOrCreate_RunsTheFactoryOnlyWhenMissing()
	{
		var cache = Host.Cache();
		var calls = 0;
		// The counter shows the second call was served from the cache, not the factory.
		Func<Task<string>> factory = () => Task.FromResult($"v{++calls}");

		Assert.Equal("v1", await cache.GetOrCreate("k", factory));
		Assert.Equal("v1", await cache.GetOrCreate("k", factory));
		Assert.Equal("v1", await cache.Get<string>("k"));
		Assert.Equal(1, calls);
	}

	[Fact]
	public async Task Duration_ExpiresTheEntry()
	{
		var cache = Host.Cache();

		await cache.Set("set", "v", Short);
		await cache.GetOrCreate("created", () => Task.FromResult("v"), Short);
		await cache.Set("kept", "v");
		await Task.Delay(Short * 3);

		Assert.Null(await cache.Get<string>("set"));
		Assert.Null(await cache.Get<string>("created"));
		Assert.Equal("v", await cache.Get<string>("kept"));
	}

	[Fact]
	public async Task Remove_ByEachKeyFormLeavesOtherEntries()
	{
		var cache = Host.Cache();
		foreach (var key in new[] { "a.1", "a.2", "a.3", "b.1" })
		{
			await cache.Set(key, key);
		}

		await cache.Remove("a.1");
		// The parts compose to "a.2", the same entry as the text key.
		await cache.Remove(["a", "2"]);
		await cache.Remove(cache.ComposeKey("a", "3"));

		Assert.Null(await cache.Get<string>("a.1"));
		Assert.Null(await cache.Get<string>("a.2"));
		Assert.Null(await cache.Get<string>("a.3"));
		Assert.Equal("b.1", await cache.Get<string>("b.1"));
	}

	[Fact]
	public async Task RemoveByPrefix_RemovesTheEntriesUnderThePrefix()
	{
		var cache = Host.Cache();
		foreach (var key in new[] { "users.1", "users.2", "orders.1" })
		{
			await cache.Set(key, key);
		}

		// An empty prefix removes nothing.
		await cache.RemoveByPrefix("");
		Assert.Equal("users.1", await cache.Get<string>("users.1"));

		await cache.RemoveByPrefix("users");
		Assert.Null(await cache.Get<string>("users.1"));
		Assert.Null(await cache.Get<string>("users.2"));
		Assert.Equal("orders.1", await cache.Get<string>("orders.1"));
	}

	[Fact]
	public async Task RemoveByParts_RemovesTheEntriesTaggedWithThePart()
	{
		var cache = Host.Cache();
		await cache.Set(["users", "a"], "a");
		// Entries made through GetOrCreate get the part tags too, so RemoveByParts reaches them.
		await cache.GetOrCreate(["users", "b"], () => Task.FromResult("b"));
		await cache.Set(["orders", "a"], "c");

		await cache.RemoveByParts("users");

		Assert.Null(await cache.Get<string>(["users", "a"]));
		Assert.Null(await cache.Get<string>(["users", "b"]));
		Assert.Equal("c", await cache.Get<string>(["orders", "a"]));
	}

	[Fact]
	public async Task Clear_LeavesNoEntryReadable()
	{
		var cache = Host.Cache();
		await cache.Set("a", "a");
		await cache.Set(["b", 1], "b");

		await cache.Clear();

		Assert.Null(await cache.Get<string>("a"));
		Assert.Null(await cache.Get<string>(["b", 1]));
	}
}
