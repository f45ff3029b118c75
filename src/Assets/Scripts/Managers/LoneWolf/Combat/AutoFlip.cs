/*
 * Interface for automatic page flipping: whether it is active, and the next FlipManager input.
 */
using UnityEngine;

public interface AutoFlip
{
	
	bool IsActive();
	
	FlipManager.InputData GetNextInputData();
	
}
