// Stand-in for the Common.Logging library's namespace: imported by the game, nothing in it is used.
namespace Common.Logging
{
    internal static class NamespacePlaceholder
    {
    }
}
