/*
 * Tracks a reader's place in a branching story as a state machine: the current node, the paragraph
 * index inside it, the phase (start, reading paragraphs, or waiting on an outcome) and a count of
 * node changes. Step goes from the start to the first node, then through its paragraphs until the
 * node's outcome kind picks the next state. Jump then moves to a chosen node, or restores a saved
 * Bookmark. Nodes are looked up in the current story's nodeMap, so every target id must already be
 * in it. Bookmarks from SaveBookmark are ordered against the live position by IsBefore and
 * IsAfter.
 */
using System;
using UnityEngine;

using Enum = System.Enum;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using StorySchema;
using Stopwatch = System.Diagnostics.Stopwatch;

public class StoryReadingState {

    /// <summary>
    /// The declared order matters: IsBefore and IsAfter compare these values by number, so
    /// StoryStart sorts first, Para sorts before every outcome state, and StoryEnd sorts last.
    /// </summary>
    public enum StateEnum {
        StoryStart,
        Para,
        Branch,
        Combat,
        Loot,
        Minigame,
        Follow,
        WorldMap,
        StoryEnd
    }

    // Private variables

    private StateEnum		state = StateEnum.StoryStart;
    private	Node			currentNode = null;
    /// <summary>
    /// -1 means no paragraph has been set yet; SetNode resets it to 0.
    /// </summary>
    private int				currentParaIndex = -1;
    private Para			currentPara = null;
    /// <summary>
    /// Counts changes to a different node. It gives bookmarks a position order that still holds
    /// when the same node id is visited again later.
    /// </summary>
    private int				nodeCounter = 0;

    // Public properties

    public StateEnum State
    {
        get { return state; }
    }

    public Node CurrentNode
    {
        get { return currentNode; }
    }

    public string CurrentNodeId
    {
        get { return currentNode != null ? currentNode.id : null; }
    }

    public string CurrentLocation
    {
        get { return currentNode != null ? currentNode.location : null; }
    }

    public Mood CurrentMood
    {
        get { return currentNode != null ? currentNode.mood : Mood.Relaxed; }
    }

    public Para CurrentPara
    {
        get { return currentPara; }
    }
    
    public int NodeCounter
    {
        get { return nodeCounter; } 
    }

    // Public methods

    public void Step()
    {
        // Valid only in StoryStart and Para; every other state throws. Outcome states are left
        // through Jump instead.
        switch( state )
        {
            case StateEnum.StoryStart:
                {
                    // Sets the first node of the story
                    Story story = LWApplication.GetInstance().CurrentStory;
                    // A non-null node id from the story's immediate effects replaces the first
                    // node in the array as the starting point.
                    string immediateNodeId = Effect.EvalImmediateEffects(story.effects);
                    SetNode( immediateNodeId ?? story.node[0].id );
                    state = StateEnum.Para;
                    break;
                }
            case StateEnum.Para:
                {
                    // With 3 paragraphs, indexes 0 and 1 advance to the next paragraph. At index 2
                    // the node's outcome kind picks the next state, and currentParaIndex stays at
                    // 2.
                    if( currentParaIndex < currentNode.para.Length - 1 )
                    {
                        // Prepare next paragraph
                        SetPara( currentParaIndex + 1 );
                    }
                    else
                    {
                        // Prepare the node outcome
                        switch( currentNode.Item.kind )
                        {
                            case Outcome.Kind.Branch:
                                state = StateEnum.Branch;
                                break;

                            case Outcome.Kind.Combat:
                                state = StateEnum.Combat;
                                break;

                            case Outcome.Kind.Loot:
                                state = StateEnum.Loot;
                                break;

                            case Outcome.Kind.Minigame:
                                state = StateEnum.Minigame;
                                break;

                            case Outcome.Kind.Follow:
                                state = StateEnum.Follow;
                                break;

                            case Outcome.Kind.End:
                                state = StateEnum.StoryEnd;
                                break;

                            case Outcome.Kind.WorldMap:
                                state = StateEnum.WorldMap;
                                break;

                            default:
                                throw new Exception( String.Format("Unknown node element: {0}", currentNode.Item.GetType().ToString()) );
                        }
                    }
                    break;
                }
            default:
                throw new Exception( String.Format("Step() not allowed in state: {0}", state) );
        }
    }

    /// <summary>
    /// Accepted only while an outcome is pending, so the caller must Step past the last paragraph
    /// first. SetNode also resets the paragraph to 0.
    /// </summary>
    public void Jump(String nodeId)
    {
        switch( state )
        {
            case StateEnum.Branch:
            case StateEnum.Combat:
            case StateEnum.Loot:
            case StateEnum.Minigame:
            case StateEnum.Follow:
            case StateEnum.WorldMap:
                {
                    // Prepare the next node
                    SetNode( nodeId );
                    state = StateEnum.Para;
                    break;
                }
            default:
                throw new Exception( String.Format("Jump() not allowed in state: {0}", state) );
        }
    }

    /// <summary>
    /// Restores all fields from the bookmark with no state check. A bookmark with no node id leaves
    /// both the node and the paragraph null, with whatever index was saved.
    /// </summary>
    public void Jump(Bookmark bookmark)
    {
        Story story = LWApplication.GetInstance().CurrentStory;
        currentNode = bookmark.currentNode != null ? story.nodeMap[bookmark.currentNode] : null;
        nodeCounter = bookmark.nodeCounter;
        if (currentNode != null)
            Log.LogInfo("Current location: {0}, current node: {1}, node counter: {2:D}", currentNode.location, currentNode.id, nodeCounter);
        currentParaIndex = bookmark.currentPara;
        currentPara = currentNode != null ? currentNode.para[currentParaIndex] : null;
        state = bookmark.state;
    }

    public bool IsNodeOutcomeNext()
    {
        // The state test comes first, so currentNode is not read in StoryStart, where it is still
        // null. True means the next Step leaves the paragraphs for the node's outcome.
        return state == StateEnum.Para && currentParaIndex == currentNode.para.Length - 1;
    }

    public T GetCurrentNodeOutcome<T>() where T : Outcome
    {
        // Returns null when the outcome is not of type T, for example asking for OutcomeCombat on
        // a branch node.
        return (currentNode.Item as T);
    }

    public Bookmark SaveBookmark()
    {
        Bookmark bookmark = new Bookmark();
        if (currentNode != null)
        {
            bookmark.currentNode = currentNode.id;
        }
        bookmark.currentPara = currentParaIndex;
        bookmark.state = state;
        bookmark.nodeCounter = nodeCounter;
        return bookmark;
    }

    [Serializable]
    public struct Bookmark {
        public StateEnum state;
        public string currentNode;
        public int currentPara;
        public int nodeCounter;

        public override string ToString ()
        {
            return string.Format ("[Bookmark: {0} {1} {2:D}]", state, currentNode, currentPara);
        }
    };

    /// <summary>
    /// Compares node counter first, then state, then paragraph index. Example: counter 3, state
    /// Para, paragraph 5 is before a bookmark with counter 3 and state Branch, because Para is less
    /// than Branch.
    /// </summary>
    public bool IsBefore(Bookmark bookmark)
    {
        if ( nodeCounter < bookmark.nodeCounter )
        {
            return true;
        }
        else if ( nodeCounter == bookmark.nodeCounter )
        {
            if ( state < bookmark.state )
            {
                return true;
            }
            else if ( state == bookmark.state && currentParaIndex < bookmark.currentPara )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The mirror of IsBefore. When all three values are equal, both methods return false.
    /// </summary>
    public bool IsAfter(Bookmark bookmark)
    {
        if ( nodeCounter > bookmark.nodeCounter )
        {
            return true;
        }
        else if ( nodeCounter == bookmark.nodeCounter )
        {
            if ( state > bookmark.state )
            {
                return true;
            }
            else if ( state == bookmark.state && currentParaIndex > bookmark.currentPara )
            {
                return true;
            }
        }
        return false;
    }

    public override string ToString ()
    {
        String nodeId = null;
        if (currentNode != null)
        {
            nodeId = currentNode.id;
        }
        return string.Format ("[StoryReadingState: State={0}, CurrentNode={1}, CurrentPara={2}]", 
            State.ToString(),
            nodeId,
            currentParaIndex);
    }

    // Private methods

    private void SetNode(String nodeId)
    {
        // Read before currentNode changes, so the counter test and the analytics event can use the
        // previous id.
        string prevNodeId = CurrentNodeId;

        Story story = LWApplication.GetInstance().CurrentStory;
        currentNode = story.nodeMap[nodeId];
        // Moving from node A to B raises the counter, for example from 4 to 5. Jumping to the same
        // node again leaves it at 5. The first node raises it from 0 to 1, because there is no
        // previous id.
        if (String.IsNullOrEmpty(prevNodeId) || prevNodeId != CurrentNodeId)
        {
            nodeCounter++;
        }

        Log.LogInfo("Current location: {0}, current node: {1}, node counter: {2:D}", currentNode.location, currentNode.id, nodeCounter);
        SetPara(0);
        Flurry.LogEvent(string.Format("STORY_NODE_{0}", story.storyId.ToUpper()), "node", nodeId, "prevNode", prevNodeId);
    }

    private void SetPara(int index)
    {
        // The index must be inside the node's paragraph array, so a node with no paragraphs throws
        // at SetPara(0).
        currentParaIndex = index;
        currentPara = currentNode.para[ currentParaIndex ];
    }
}
