// Stand-in for the Frantic.Controls namespace (a third-party controls library): imported by the game, nothing in it is used.
namespace Frantic.Controls
{
    internal static class NamespacePlaceholder
    {
    }
}
