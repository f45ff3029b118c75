using UnityEngine;

/// <summary>
/// A lock mechanism of the Shianti cube: the wards that its buttons work.
/// Each ward stands behind one block of the lock; the lock opens when every block is turned as its ward asks:
/// on where the ward is set, off elsewhere.
/// </summary>
public class LockWardMatrix : MonoBehaviour
{
	/// <summary>
	/// The wards, one for each block: true where the block must be turned on.
	/// </summary>
	public bool[] wards;

	/// <summary>
	/// The blocks that work the wards, in the order of the wards.
	/// </summary>
	public BlockButton[] blocks;

	public bool Matches()
	{
		for (int i = 0; i < wards.Length; ++i)
		{
			if (blocks[i].IsOn() != wards[i])
				return false;
		}
		return true;
	}
}
