// The scenes of the game's build, as Unity's build settings list them; the first one is loaded at start.
public static class BuildSettings
{
    public static readonly string[] Scenes = { "BookMain" };
}
