using System.ComponentModel;
using JetBrains.Annotations;

namespace Quasar.Common.Caching;

/// <summary>
/// Builds a dotted key from parts. For example, ("user", 42) gives ("user.42", ["user", "42"]).
/// </summary>
public static class KeyComposer
{
	public static (string, string[]) ComposeKey(params object[] parts)
		=> ComposeKey(parts.AsSpan());

	public static (string, string[]) ComposeKey(ReadOnlySpan<object> parts)
	{
		var composed = new List<string>(parts.Length);
		foreach (var part in parts)
		{
			// Null parts are skipped, so ("a", null, "b") and ("a", "b") give the same key.
			if (part is null) continue;
			var converter = TypeDescriptor.GetConverter(part.GetType());
			
			if (part is string sValue)
			{
				composed.Add(sValue);
			}
			else if (converter.CanConvertFrom(typeof(string)))
			{
				composed.Add(converter.ConvertToInvariantString(part) ?? "");
			}
			else
			{
				// Other objects add one "Name:value" part per non-indexed property. A null
				// property value gives "Name:".
				var propStrings = part.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToDictionary(p => p.Name, p => p.GetValue(part)?.ToString());
				foreach (var prop in propStrings)
				{
					composed.Add($"{prop.Key}:{prop.Value}");
				}
			}
		}
		
		var keyString = string.Join(".", composed);
		// Empty entries are dropped only from the segments: ("a", "", "b") gives key "a..b" but
		// segments ["a", "b"].
		var segments = keyString.Split('.', StringSplitOptions.RemoveEmptyEntries);
		return (keyString, segments);
	}
}
