using Quasar.Common.Caching;

namespace Common.Caching.Tests;

public class KeyComposerTests
{
	private enum Kind { Admin }

	[Fact]
	public void ComposeKey_TurnsEachKindOfPartIntoText()
	{
		var id = Guid.NewGuid();

		var (key, segments) = KeyComposer.ComposeKey("users", 42);
		Assert.Equal("users.42", key);
		Assert.Equal(["users", "42"], segments);
		// A DateTime becomes yyyy-MM-dd, and an enum becomes its name.
		Assert.Equal($"{id}.Admin.2026-12-10", KeyComposer.ComposeKey(id, Kind.Admin, new DateTime(2026, 12, 10)).Item1);
		// A null part is dropped; an object becomes Name:value pairs, with null as empty text.
		Assert.Equal("users.Page:2.Size:", KeyComposer.ComposeKey("users", null!, new { Page = 2, Size = (int?)null }).Item1);
		// A list gives its public properties, not its items.
		Assert.Equal("users.Capacity:1.Count:1", KeyComposer.ComposeKey("users", new List<int>(1) { 7 }).Item1);
	}

	[Fact]
	public async Task NumberParts_NameDifferentEntries()
	{
		var cache = Host.Cache();

		await cache.Set(["users", 42], "a");
		await cache.Set(["users", 43], "b");

		Assert.Equal("a", await cache.Get<string>(["users", 42]));
		Assert.Equal("b", await cache.Get<string>(cache.ComposeKey("users", 43)));
	}
}
