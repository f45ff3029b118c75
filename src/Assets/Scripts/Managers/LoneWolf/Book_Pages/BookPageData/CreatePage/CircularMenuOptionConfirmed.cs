/*
 * Callback signature taking the StorySchema.IconKey of a confirmed circular-menu option.
 */
using StorySchema;

public delegate void CircularMenuOptionConfirmed(StorySchema.IconKey type);
