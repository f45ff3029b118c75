/*
 * Declares a subclass of DragGestureRecognizer that adds no members.
 */
using UnityEngine;

public class DragGestureRecognizerLW : DragGestureRecognizer {}
