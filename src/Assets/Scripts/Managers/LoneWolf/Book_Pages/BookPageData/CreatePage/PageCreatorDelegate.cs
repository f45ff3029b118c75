/*
 * Factory callback that builds a page GameObject from a DynamicPageDescriptor.
 */
using UnityEngine;

public delegate GameObject PageCreatorDelegate(DynamicPageDescriptor desc);
