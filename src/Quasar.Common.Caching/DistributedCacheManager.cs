using System.Collections.Concurrent;
using System.ComponentModel;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;

namespace Quasar.Common.Caching;

public class DistributedCacheManager(IDistributedCache cache)
    : ICacheManager
{
    private readonly IDistributedCache _cache = cache;
    private readonly ConcurrentDictionary<string, IList<string>> keys = [];

    public async Task<T?> Get<T>(string key, CancellationToken token = default)
    {
        key = ComposeKey(key);
        var str = await _cache.GetStringAsync(key, token);
        return str.IsBlank() ? default : JsonConvert.DeserializeObject<T>(str!);
    }

    public async Task<T?> GetOrCreate<T>(string key, Func<Task<T?>> getValue, CancellationToken token = default)
    {
        key = ComposeKey(key);
        var value = await Get<T>(key, token);
        // A cached default value such as 0 or false counts as a miss and is recomputed.
        if (value is null || value!.Equals(default(T)))
        {
            value = await getValue();
            await Set(key, value, token);
        }
        return value;
    }

    public async Task Set<T>(string key, T value, CancellationToken token = default)
    {
        key = ComposeKey(key);
        string str = JsonConvert.SerializeObject(value);
        await _cache.SetStringAsync(key, str, token);
        AddKey(key);
    }

    public async Task Remove(string key, CancellationToken token = default)
    {
        key = ComposeKey(key);
        await _cache.RemoveAsync(key, token);

        if (keys.ContainsKey(key))
        {
            keys.TryRemove(key, out _);
        }
    }

    public async Task RemoveByPrefix(string prefix, CancellationToken token = default)
    {
        prefix = ComposeKey(prefix)!;
        var keysToRemove = keys.Keys.Where(x => x.StartsWith(prefix)).ToList();
        foreach (var key in keysToRemove)
        {
            await Remove(key, token);
        }
    }

    public async Task RemoveByParts(params object[] parts)
    {
        await RemoveByParts(CancellationToken.None, parts);
    }

    public async Task RemoveByParts(CancellationToken token, params object[] parts)
    {
        var stringParts = ComposeKey(parts)
                .Split('.', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.ToLower())
                .ToList();

        // A key matches only when every segment of the parts equals one of its stored segments, in
        // any order. For example, ("user", 5) matches "user.5.profile" and "5.user", but not
        // "user.50".
        var keysToRemove = keys
                .Where(x => stringParts.All(y => x.Value.Contains(y)))
                .Select(x => x.Key)
                .Distinct()
                .ToList();

        foreach (var key in keysToRemove)
        {
            await Remove(key, token);
        }
    }

    /// <summary>
    /// Only keys set through this instance are tracked, so other entries in the shared cache stay.
    /// </summary>
    public async Task Clear(CancellationToken token = default)
    {
        var keysToRemove = keys.Keys.ToList();
        foreach (var key in keysToRemove)
        {
            await Remove(key, token);
        }
    }

    /// <summary>
    /// Null parts are skipped. Strings are used as they are. Types convertible from string use
    /// their invariant text, and other objects become "name:value" per property. The result is
    /// lowercased, so a composed key can be passed through again without changing.
    /// </summary>
    public string? ComposeKey(params object[] parts)
    {
        var strings = new List<string>();

        foreach (var part in parts.Where(x => x != null))
        {
            var converter = TypeDescriptor.GetConverter(part!.GetType());
            if (part is string stringPart)
            {
                strings.Add(stringPart);
            }
            else if (converter.CanConvertFrom(typeof(string)))
            {
                strings.Add(converter.ConvertToInvariantString(part) ?? "");
            }
            else
            {
                strings.AddRange(part!.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                    .ToDictionary(p => p.Name, p => p.GetValue(part)?.ToString())
                    .Select(element => element.Key + ":" + element.Value));
            }
        }

        return string.Join(".", strings).ToLower();
    }

    private void AddKey(string key)
    {
        if (!keys.ContainsKey(key))
        {
            // A dot inside a part, as in 3.5, yields separate segments.
            var queryKeys = key.Split('.', StringSplitOptions.RemoveEmptyEntries);
            keys.TryAdd(key, queryKeys.ToList());
        }
    }
}
