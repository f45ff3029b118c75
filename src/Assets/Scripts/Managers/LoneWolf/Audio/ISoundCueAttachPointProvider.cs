/*
 * Interface through which a sound cue gets head, body and foot transforms.
 */
using UnityEngine;

public interface ISoundCueAttachPointProvider
{
	Transform GetHead();
	Transform GetBody();
	Transform GetFoot();
}
