/*
 * Connects two map locations along a spline, taking their ids from the object's "source-target"
 * name. The path is active only while both ends are reported visited, and it holds the chance and
 * position of ambushes and other events along it.
 */
using UnityEngine;
using System.Text.RegularExpressions;

[RequireComponent(typeof(LWSpline))]
public class MapPath : MonoBehaviour {

	/// <summary>
	/// The match is not anchored, so the first pair of word runs joined by a hyphen gives the
	/// source and target.
	/// </summary>
	static Regex re = new Regex(@"(\w+)-(\w+)");
	
	string _source, _target;
	bool sourceVisited, targetVisited;

	public float eventDistanceRel;
	public float ambushProbability;
	public string ambushArena;
	public float shiantiCubeProbability;
	public string shiantiCubeDescriptor;

	public string source { get { return _source; } }
	public string target { get { return _target; } }
	
	public bool active { 
		get { 
			return gameObject.activeSelf;
		}
		set {
			gameObject.SetActive(value);
		}
	}

	void Awake() {
		RefreshName();
	}

	public void RefreshName() {
		Match m = re.Match(name);
		if (m.Success) {
			_source = m.Groups[1].Value;
			_target = m.Groups[2].Value;
		} else {
			Log.LogErrorWithContext("MapPath object has ill-formed name", this);
			_source = "XXX";
			_target = "YYY";
		}
	}

    /// <summary>
    /// A value of zero or less picks a new random fraction between 0.35 and 0.65 on each read.
    /// </summary>
    public float eventDistance { get { return eventDistanceRel > 0f ? eventDistanceRel : Random.Range(0.35f, 0.65f); } }

	public void SetSourceVisited(bool visited) {
		sourceVisited = visited;
		active = sourceVisited && targetVisited;
	}

	public void SetTargetVisited(bool visited) {
		targetVisited = visited;
		active = sourceVisited && targetVisited;
	}

	void OnDrawGizmos() {
		if (eventDistanceRel > 0f) {
			LWSpline s = GetComponent<LWSpline>();
			Vector3 v = s.PointOnSpline(eventDistanceRel * s.totalLength);
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(v, s.width * 3);
		}
	}
}
