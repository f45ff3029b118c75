/*
 * Callback signature taking the StorySchema.IconKey of a selected circular-menu option.
 */
using StorySchema;

public delegate void CircularMenuOptionSelected(StorySchema.IconKey type);
