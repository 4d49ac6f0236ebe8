// Stand-in for the builder extension of the package ZiggyCreatures.FusionCache.Serialization.NewtonsoftJson, which the registry does not serve.
namespace ZiggyCreatures.Caching.Fusion.Serialization.NewtonsoftJson;

public static class FusionCacheBuilderExtensions
{
	public static IFusionCacheBuilder WithNewtonsoftJsonSerializer(this IFusionCacheBuilder builder)
		=> builder.WithSerializer(new FusionCacheNewtonsoftJsonSerializer());
}
