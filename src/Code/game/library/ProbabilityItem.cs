/*
 * Holds an item with a probability value and a count, and orders such items by probability,
 * highest first.
 */
using System;

using UnityEngine;

[Serializable]
public class ProbabilityItem
{
    public int   probabilityNumber;
    public float probability;
    [SerializeThis]
    public System.Object item;

    public ProbabilityItem()
    {
        probabilityNumber = 1;
        probability = 0.0f;
    }

    /// <summary>
    /// Returns 1 when left is less likely and -1 when more likely, so sorting with it puts higher
    /// probabilities first; equal values give 0.
    /// </summary>
    public static int Compare(ProbabilityItem left, ProbabilityItem right)
    {
        int retVal = 0;
        if (left.probability < right.probability)
        {
            retVal = 1;
        }
        else if (left.probability > right.probability)
        {
            retVal = -1;
        }

        return retVal;
    }
}
