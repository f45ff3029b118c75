/*
 * Setting Buff also copies the buff's time into this timer; assigning the public field directly
 * does not.
 */
using UnityEngine;

public class LWBuffTimer : LWTimer
{
	[HideInInspector]
	public LWBuff buff;
	
	public LWBuff Buff
	{
		set
		{
			buff = value;
			time = buff.time;
		}
		get
		{
			return buff;
		}
	}
	
	public string ToString()
	{
		return buff.ToString() + " " + base.ToString();
	}
}
