namespace Quasar.Common.Caching;

/// <summary>
/// Cache abstraction with three key forms: a string, ordered parts, or a composed (key, segments)
/// tuple. The string and parts forms go through ComposeKey, so a '.' inside any part also becomes a
/// segment boundary.
/// </summary>
public interface ICacheManager
{
	#region Get
	/// <summary>Get value for key single part; nullable when <typeparamref name="T"/> is a reference type</summary>
	/// <typeparam name="T">Generic value type</typeparam>
	/// <param name="key">Single string key part</param>
	/// <param name="token">Cancellation token</param>
	/// <returns>Nullable value for reference types, Default for value types if not set or error occured</returns>
	Task<T?> Get<T>(string key, CancellationToken token = default);
	/// <inheritdoc cref="Get{T}(string,System.Threading.CancellationToken)"/>
	/// <summary>Get value for key multiple parts (will be transformed to <see cref="string">compound</see> key); nullable when <typeparamref name="T"/> is a reference type</summary>
	/// <param name="key">Key parts (order sensitive)</param>
	Task<T?> Get<T>(ReadOnlySpan<object> key, CancellationToken token = default);
	/// <summary>Get value for composed key object; nullable when <typeparamref name="T"/> is a reference type</summary>
	/// <typeparam name="T">Generic value type</typeparam>
	/// <param name="key">Composed key object</param>
	/// <returns>Nullable value for reference types, Default for value types if not set or error occured</returns>
	Task<T?> Get<T>((string, string[]) key, CancellationToken token = default);
	#endregion
	#region GetOrCreate
	/// <summary>Get value for key single part; nullable when <typeparamref name="T"/> is a reference type; set if not found</summary>
	/// <typeparam name="T">Generic value type</typeparam>
	/// <param name="key">Single string key part</param>
	/// <param name="getValue">Value factory (evaluated only when not found)</param>
	/// <param name="token">Cancellation token</param>
	/// <returns>Nullable value for reference types, Default for value types if not set or error occured</returns>
	Task<T?> GetOrCreate<T>(string key, Func<Task<T>> getValue, CancellationToken token = default);
	/// <inheritdoc cref="GetOrCreate{T}(string,Func{System.Threading.Tasks.Task{T}},System.Threading.CancellationToken)"/>
	/// <summary>Get value for key multiple parts (will be transformed to <see cref="string">compound</see> key); nullable when <typeparamref name="T"/> is a reference type</summary>
	/// <param name="key">Key parts (order sensitive)</param>
	/// <param name="getValue">Value factory (evaluated only when not found)</param>
	Task<T?> GetOrCreate<T>(ReadOnlySpan<object> key, Func<Task<T>> getValue, CancellationToken token = default);
	/// <summary>Get value for composed key object; nullable when <typeparamref name="T"/> is a reference type; set if not found</summary>
	/// <typeparam name="T">Generic value type</typeparam>
	/// <param name="key">Composed key object</param>
	/// <param name="getValue">Value factory (evaluated only when not found)</param>
	/// <param name="token">Cancellation token</param>
	/// <returns>Nullable value for reference types, Default for value types if not set or error occured</returns>
	Task<T?> GetOrCreate<T>((string, string[]) key, Func<Task<T>> getValue, CancellationToken token = default);
	/// <summary>Get value for key single part; nullable when <typeparamref name="T"/> is a reference type; set if not found; with custom <paramref name="duration"/></summary>
	/// <param name="key">Single string key part</param>
	/// <param name="getValue">Value factory (evaluated only when not found)</param>
	/// <param name="duration">Cache duration</param>
	/// <param name="token">Cancellation token</param>
	/// <typeparam name="T">Generic value type</typeparam>
	/// <returns>Nullable value for reference types, Default for value types if not set or error occured</returns>
	Task<T?> GetOrCreate<T>(string key, Func<Task<T>> getValue, TimeSpan duration, CancellationToken token = default);
	/// <inheritdoc cref="GetOrCreate{T}(string,System.Func{System.Threading.Tasks.Task{T}},System.TimeSpan,System.Threading.CancellationToken)"/>
	/// <summary>Get value for key multiple parts (will be transformed to <see cref="string">compound</see> key); nullable when <typeparamref name="T"/> is a reference type</summary>
	/// <param name="key">Key parts (order sensitive)</param>
	/// <param name="getValue">Value factory (evaluated only when not found)</param>
	/// <param name="duration">Cache duration</param>
	Task<T?> GetOrCreate<T>(ReadOnlySpan<object> key, Func<Task<T>> getValue, TimeSpan duration, CancellationToken token = default);
	/// <summary>Get value for composed key object; nullable when <typeparamref name="T"/> is a reference type; set if not found; with custom <paramref name="duration"/></summary>
	/// <typeparam name="T">Generic value type</typeparam>
	/// <param name="key">Composed key object</param>
	/// <param name="getValue">Value factory (evaluated only when not found)</param>
	/// <param name="duration">Cache duration</param>
	/// <param name="token">Cancellation token</param>
	/// <returns>Nullable value for reference types, Default for value types if not set or error occured</returns>
	Task<T?> GetOrCreate<T>((string, string[]) key, Func<Task<T>> getValue, TimeSpan duration, CancellationToken token = default);
	#endregion
	#region Set/Add
	/// <summary>
	/// Store value under key with the default entry options. A null value removes the entry instead
	/// of caching null.
	/// </summary>
	Task Set<T>(string key, T value, CancellationToken token = default);
	Task Set<T>(ReadOnlySpan<object> key, T value, CancellationToken token = default);
	Task Set<T>((string, string[]) key, T value, CancellationToken token = default);
	/// <summary>
	/// Store value with a custom duration. TimeSpan.MinValue means no duration, so the default
	/// entry options apply.
	/// </summary>
	Task Set<T>(string key, T value, TimeSpan duration, CancellationToken token = default);
	Task Set<T>(ReadOnlySpan<object> key, T value, TimeSpan duration, CancellationToken token = default);
	Task Set<T>((string, string[]) key, T value, TimeSpan duration, CancellationToken token = default);
	#endregion
	#region Remove
	/// <summary>
	/// Remove only the entry with exactly this composed key. Other entries sharing its segments are
	/// kept.
	/// </summary>
	Task Remove(string key, CancellationToken token = default);
	Task Remove(ReadOnlySpan<object> key, CancellationToken token = default);
	Task Remove((string, string[]) key, CancellationToken token = default);
	/// <summary>
	/// Remove entries tagged with the first segment of the composed prefix. If the prefix yields no
	/// segments, nothing is removed.
	/// </summary>
	Task RemoveByPrefix(string prefix, CancellationToken token = default);
	Task RemoveByPrefix(ReadOnlySpan<object> prefix, CancellationToken token = default);
	/// <summary>
	/// Remove entries by tag, using every segment of the composed parts as a tag. Unlike
	/// RemoveByPrefix, no segment is dropped.
	/// </summary>
	Task RemoveByParts(params object[] parts);
	Task RemoveByParts(CancellationToken token, params object[] parts);
	Task RemoveByParts(ReadOnlySpan<object> parts);
	Task RemoveByParts(ReadOnlySpan<object> parts, CancellationToken token);
	#endregion
	/// <summary>
	/// Clear the whole cache. Entries are expired rather than removed, so fail-safe may still serve
	/// them.
	/// </summary>
	Task Clear(CancellationToken token = default);
	/// <summary>Compose key from possibly multiple objects</summary>
	/// <param name="parts">Parts of the key</param>
	/// <returns>Composed string</returns>
	(string, string[]) ComposeKey(params object[] parts);
	/// <inheritdoc cref="ComposeKey(object[])"/>
	(string, string[]) ComposeKey(params ReadOnlySpan<object> parts);
}
