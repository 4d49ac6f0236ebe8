using Quasar.Common.Extensions;
using ZiggyCreatures.Caching.Fusion;

namespace Quasar.Common.Caching;

/// <summary>
/// Adapts ICacheManager to FusionCache. String and parts keys are composed into a dotted key plus
/// its segments, and the segments are stored as entry tags for RemoveByPrefix and RemoveByParts.
/// </summary>
public class FusionCacheManager: ICacheManager
{
	private readonly IFusionCache _cache;

	public FusionCacheManager (IFusionCache cache)
	{
		_cache = cache;
	}

	/// <summary>
	/// A single string is still split on '.', so "user.42" is stored with the tags "user" and "42".
	/// </summary>
	public async Task<T?> Get<T>(string key, CancellationToken token = default)
		=> await Get<T>(ComposeKey(key), token);
	public Task<T?> Get<T>(ReadOnlySpan<object> key, CancellationToken token = default)
		=> Get<T>(ComposeKey(key), token);
	public async Task<T?> Get<T>((string, string[]) key, CancellationToken token = default)
	{
		var (keyStr, _) = key;
		// Tags play no part in reads; only the composed key string is looked up, and a miss
		// returns default.
		var result = await _cache.TryGetAsync<T>(keyStr, token: token);
		return result.HasValue ? result.Value : default;
	}
	/// <summary>
	/// TimeSpan.MinValue means no duration was given, so the default entry options configured at
	/// startup apply.
	/// </summary>
	public async Task<T?> GetOrCreate<T>(string key, Func<Task<T>> getValue, CancellationToken token = default)
		=> await GetOrCreate(key, getValue, TimeSpan.MinValue, token);
	public Task<T?> GetOrCreate<T>(ReadOnlySpan<object> key, Func<Task<T>> getValue, CancellationToken token = default)
		=> GetOrCreate(key, getValue, TimeSpan.MinValue, token);
	public Task<T?> GetOrCreate<T>((string, string[]) key, Func<Task<T>> getValue, CancellationToken token = default)
		=> GetOrCreate(key, getValue, TimeSpan.MinValue, token);
	public Task<T?> GetOrCreate<T>(string key, Func<Task<T>> getValue, TimeSpan duration, CancellationToken token = default)
		=> GetOrCreate(ComposeKey(key), getValue, duration, token);
	public Task<T?> GetOrCreate<T>(ReadOnlySpan<object> key, Func<Task<T>> getValue, TimeSpan duration, CancellationToken token = default)
		=> GetOrCreate(ComposeKey(key), getValue, duration, token);
	/// <summary>
	/// The factory runs only on a miss, and the new entry gets every key segment as a tag.
	/// </summary>
	public async Task<T?> GetOrCreate<T>((string, string[]) key, Func<Task<T>> getValue, TimeSpan duration, CancellationToken token = default)
	{
		var (keyStr, tags) = key;
		return await _cache.GetOrSetAsync(keyStr
			, _ => getValue()
			, o =>
			{
				if (duration != TimeSpan.MinValue)
				{
					o.SetDuration(duration);
				}
			}
			, tags: tags, token: token
		);
	}
	
	public Task Set<T>(string key, T value, CancellationToken token = default)
		=> Set(key, value, TimeSpan.MinValue, token);
	public Task Set<T>(ReadOnlySpan<object> key, T value, CancellationToken token = default)
		=> Set(key, value, TimeSpan.MinValue, token);
	public Task Set<T>((string, string[]) key, T value, CancellationToken token = default)
		=> Set(key, value, TimeSpan.MinValue, token);
	public Task Set<T>(string key, T value, TimeSpan duration, CancellationToken token = default)
		=> Set(ComposeKey(key), value, duration, token);
	public Task Set<T>(ReadOnlySpan<object> key, T value, TimeSpan duration, CancellationToken token = default)
		=> Set(ComposeKey(key), value, duration, token);
	public async Task Set<T>((string, string[]) key, T value, TimeSpan duration, CancellationToken token = default)
	{
		var (keyStr, tags) = key;
		// A null value removes the entry instead of storing null. Non-nullable value types never
		// take this path.
		if (value == null)
		{
			await Remove(keyStr, token);
			return;
		}

		await _cache.SetAsync(keyStr, value, o =>
		{
			if (duration != TimeSpan.MinValue)
			{
				o.SetDuration(duration);
			}
		}, tags, token: token);
	}

	public Task Remove(string key, CancellationToken token = default)
		=> Remove(ComposeKey(key), token);
	public Task Remove(ReadOnlySpan<object> key, CancellationToken token = default)
		=> Remove(ComposeKey(key), token);
	public async Task Remove((string, string[]) key, CancellationToken token = default)
	{
		var (finalKey, _) = key;
		await _cache.RemoveAsync(finalKey, token: token);
	}

	public Task RemoveByPrefix(string prefix, CancellationToken token = default)
		=> RemoveByPrefix(new ReadOnlySpan<object>(new object[] { prefix }), token);
	
	public Task RemoveByPrefix(ReadOnlySpan<object> prefix, CancellationToken token = default)
	{
		// Only the first segment is used. Every entry carrying it as a tag is removed, wherever
		// that segment appears in the entry's key.
		var (_, parts) = ComposeKey(prefix);
		
		return parts.IsEmpty() ? Task.CompletedTask : _cache.RemoveByTagAsync(parts.First(), token: token).AsTask();
	}

	public Task RemoveByParts(params object[] parts)
		=> RemoveByParts(parts, CancellationToken.None);

	public Task RemoveByParts(CancellationToken token, params object[] parts)
		=> RemoveByParts(parts, token);
	public Task RemoveByParts(ReadOnlySpan<object> parts)
		=> RemoveByParts(parts, CancellationToken.None);
	/// <summary>
	/// Every segment of the composed parts is passed as a tag.
	/// </summary>
	public Task RemoveByParts(ReadOnlySpan<object> parts, CancellationToken token)
	{
		var (_, tags) = ComposeKey(parts);
		return _cache.RemoveByTagAsync(tags, token: token).AsTask();
	}

	/// <summary>
	/// Passing true lets fail-safe apply, so entries are expired rather than removed outright.
	/// </summary>
	public async Task Clear(CancellationToken token = default)
	{
		await _cache.ClearAsync(true, token: token);
	}

	public (string, string[]) ComposeKey(params object[] parts)
		=> KeyComposer.ComposeKey(parts.AsSpan());
	public (string, string[]) ComposeKey(ReadOnlySpan<object> parts)
		=> KeyComposer.ComposeKey(parts);
}
