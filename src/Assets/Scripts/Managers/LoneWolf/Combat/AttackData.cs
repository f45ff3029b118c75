/*
 * Declares AttackResponseType; NOT_DEFINED is first, so the default value is undefined.
 */
using UnityEngine;

using P31RestKit;

using StorySchema;

public enum AttackResponseType
{
	NOT_DEFINED,
	DODGE,
	PARRY,
	CLASH,
	DAMAGE
}
