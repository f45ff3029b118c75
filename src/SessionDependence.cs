/*
 * In Awake, destroys its GameObject when the current combat session does not pass the rule set by
 * condition and sessions. Only the part of the session name after its last slash is used for the
 * check.
 */
using UnityEngine;
using System.Linq;

public class SessionDependence : MonoBehaviour {
	
	public enum Flag {
		EnableOnlyInSessions,
		EnableInAllSessionsExcept
	}
	public Flag condition;
	public string[] sessions;
	public bool hideInGallery;
	
	void Awake() {
		CheckSession();
	}
	
	void CheckGallery() {
		if( hideInGallery ) {
			Log.LogInfo( "SessionDependence (Gallery): destroying GameObject '{0}'", name );
			Destroy( gameObject );
		}
	}
	
	void CheckSession() {
		
		string sessionName = LWApplication.GetInstance().CurrentGame.CurrentCombatSessionName;
		// Example: 'combat/arena1' becomes 'arena1'; with no slash, LastIndexOf returns -1 and the
		// whole name is kept.
		int index = sessionName.LastIndexOf( "/" );
		sessionName = sessionName.Substring(index + 1);
		
		bool found = sessions.Contains( sessionName );
		
		// the object is enabled for 'EnableInAllSessionsExcept' only when 'found' is false
		if ( found != ( condition == Flag.EnableOnlyInSessions ) )
		{
			Log.LogInfo( "SessionDependence ({0}): destroying GameObject '{1}'", sessionName, name );
			Destroy( gameObject );
		}

	}
	
}
