// Stand-in for the MiniJSONX namespace (MiniJSON, shipped with the Prime31 plug-ins): imported by the game, nothing in it is used.
namespace MiniJSONX
{
    internal static class NamespacePlaceholder
    {
    }
}
