/*
 * Callback carrying a page flip's Flip.FlipState and Flip.FlipType.
 */
using UnityEngine;

public delegate void PageFlippedDelegate(Flip.FlipState state, Flip.FlipType type);
