/*
 * Parameterless callback returning a float attribute value on demand.
 */
using UnityEngine;

public delegate float AttributeGetterDelegate();
