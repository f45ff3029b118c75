/*
 * Declares a parameterless bool-returning delegate for deciding whether a belt button is enabled.
 */
using UnityEngine;

using P31RestKit;

public delegate bool BeltButtonEnabledConditionDelegate();
