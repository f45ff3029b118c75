// Stand-in for Dark Tonic's Master Audio namespace (DarkTonic.MasterAudio): imported by the game, nothing in it is used.
namespace DarkTonic.MasterAudio
{
    internal static class NamespacePlaceholder
    {
    }
}
