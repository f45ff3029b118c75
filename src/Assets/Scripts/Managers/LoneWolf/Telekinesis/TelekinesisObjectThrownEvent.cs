/*
 * Callback receiving the Transform of a telekinesis object that was thrown.
 */
using UnityEngine;

public delegate void TelekinesisObjectThrownEvent(Transform telekinesisObject);
