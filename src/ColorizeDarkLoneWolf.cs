using UnityEngine;

public class ColorizeDarkLoneWolf : MonoBehaviour {
	
	Color[] darkLoneWolfColors; 
	
	// Use this for initialization
	void Start ()
	{
	
	
	}
}
