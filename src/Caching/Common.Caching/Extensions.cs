namespace Quasar.Common.Extensions;

public static class Extensions
{
	public static bool IsBlank(this string? value)
		=> string.IsNullOrWhiteSpace(value);

	/// <summary>
	/// Stops at the first element; a null source throws.
	/// </summary>
	public static bool IsEmpty<T>(this IEnumerable<T> source)
		=> !source.Any();
}
