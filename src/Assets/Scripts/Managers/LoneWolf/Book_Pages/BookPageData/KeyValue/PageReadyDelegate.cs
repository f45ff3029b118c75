/*
 * Callback with a bool telling whether the ready page is the current one.
 */
using UnityEngine;

public delegate void PageReadyDelegate(bool isCurrentPage);
