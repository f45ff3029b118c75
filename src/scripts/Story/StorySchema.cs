/*
 * Two serializable value records of story outcomes: a decided branch (icon action, destination,
 * success) and a played minigame (type, success, destination).
 */
using System;

[Serializable]
public struct DecidedStoryBranch
{
    public StorySchema.Icon action;
    public string destination;
    public bool successStatus;

    public DecidedStoryBranch(StorySchema.Icon a, string d, bool s)
    {
        action = a;
        destination = d;
        successStatus = s;
    }

}

[Serializable]
public struct PlayedMinigame
{
    public StorySchema.MinigameType type;
    public bool succeeded;
    public string destination;

    /// <summary>
    /// Argument order differs from DecidedStoryBranch: the success flag comes before the
    /// destination here.
    /// </summary>
    public PlayedMinigame(StorySchema.MinigameType t, bool s, string d)
    {
        type = t;
        succeeded = s;
        destination = d;
    }
}
