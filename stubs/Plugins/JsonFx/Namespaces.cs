// Stand-in for the JsonFx library: its namespaces are imported by the game, no type of them is used.
namespace JsonFx
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace JsonFx.Json
{
	internal static class NamespacePlaceholder
	{
	}
}
