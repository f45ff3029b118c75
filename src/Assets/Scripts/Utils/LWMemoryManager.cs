/*
 * A Unity component holding a cleanup timestamp that starts at zero, with Awake and a
 * memory-warning handler taking a message string.
 */
using UnityEngine;
using P31RestKit;
using MiniJSONX;
using Prime31;

public class LWMemoryManager : MonoBehaviour
{	
	private long lastCleanupTime = 0;
    
	/// <summary>
    ///  Initialize the reference.
    /// </summary>
	void Awake()
	{
	}
	
	void OnReceiveMemoryWarning(string message)
	{
	}
}
