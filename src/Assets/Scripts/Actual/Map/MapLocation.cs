/*
 * Represents one node of a world map: it builds or reuses its icon, tracks whether it has been
 * visited, and shows vendor and destination icons beside that icon. Each location keeps the
 * MapPath objects that leave and enter it, keyed by the id of the location at the other end. It
 * also pushes its visited state into those paths, which in turn decides whether each path is
 * active. Shortest routes use these active paths, weighted by spline length, through DijkstraInit
 * and DijkstraPropagate. Highlighting and flashing animate sprites cloned from the icon's border
 * and patch.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MapLocation : MonoBehaviour {

	const string kPlaceholderIconName = "iconroot";

	public string accessLocation;
	public ObdeliaMap.PassConditionType passConditionType;
	public string passCondition;
	/// <summary>
	/// Set through providesAccessTo; when its target is visited, SetVisited reports this location's
	/// paths as visited.
	/// </summary>
	WeakReference<MapLocation> _providesAccessTo;

	public float meditationIconRot;
	public bool setVisitedOnAmbush;

	bool _visited;
	string _description;
	string _vendor;
	MapSchema.Meditation _meditation;

	GameObject iconRoot;
	GameObject iconRootWhenVisited; // special icon used on the fullscreen map to connect two different places

	MapIcon destinationIcon;
	MapIcon vendorIcon;

	StorySchema.MapDestination _destination;

	/// <summary>
	/// Keyed by the location id at the far end; adding a path to the same id again replaces the
	/// earlier one.
	/// </summary>
	Dictionary<string, MapPath> outgoingPaths, incomingPaths;

	UISprite iconBorder; // corresponds to the surrounding step ring of the icon
	UISprite iconPatch; // corresponds to the background of the icon

	bool shrinked = false;
	bool highlighted = false;
	bool flashing = false;
	bool switchingIcons = false;

	bool hideNameUntilVisited, hideIconUntilVisited;

	public float distance { get { return _distance; } }

	public bool visited { get { return _visited; } }
	public string vendor { get { return _vendor; } }

    public bool isNameHidden { get { return hideNameUntilVisited && !_visited; } }
    public string description {
        get {
            return isNameHidden ? "? ? ?" : _description;
        }
    }
    /// <summary>
    /// Drops everything up to and including the first slash, so "Region/Town" gives "Town" and
    /// "A/B/C" gives "B/C"; with no slash the whole description is returned.
    /// </summary>
    public string shortDescription {
        get {
            if (isNameHidden) { return "? ? ?"; }
            int slash = _description.IndexOf("/");
            return slash < 0 ? _description : _description.Substring(slash + 1);
        }
    }

    /// <summary>
    /// True when a destination is set and its true location names some object other than this one.
    /// </summary>
    public bool hasScriptedEvent { get { return destination != null && destination.GetTrueLocation() != name; } }

    public bool hasDestination { get { return _destination != null; } }
    public bool hasActiveVendor { get { return vendorIcon != null; } }
    public bool hasActiveDestination { get { return destinationIcon != null; } }
    public StorySchema.MapDestination destination { get { return _destination; } }

    public MapSchema.Meditation meditation { get { return _meditation; } }

    /// <summary>
    /// Reuses an existing MapLocation component on the object rather than adding a second one;
    /// Initialize must run before any other call, because it creates the path dictionaries and
    /// finds the icon sprites.
    /// </summary>
    public static MapLocation MakeLocation(GameObject locObj, GameObject iconPrefab, MapSchema.Location locDesc, GameState gameState, string mapName) {
		MapLocation l = locObj.GetComponent<MapLocation>();
		if (l == null) { l = locObj.AddComponent<MapLocation>(); }
		l.Initialize(iconPrefab, locDesc, gameState, mapName);
		return l;
	}

	public MapLocation providesAccessTo { get { return _providesAccessTo == null ? null : _providesAccessTo.Target; } set { _providesAccessTo = (WeakReference<MapLocation>)value; } }

	void Initialize(GameObject iconPrefab, MapSchema.Location locDesc, GameState gameState, string mapName) {
		_description = locDesc.Value;
		_vendor = locDesc.vendor;
		_meditation = locDesc.meditation;
		// The starting visited state comes from the saved game, so a location that is already
		// accessible shows its icon at once.
		_visited = gameState.IsLocationAccessible(mapName, name);
		switch (locDesc.hideWhenUnvisited) {
		case MapSchema.HideWhenUnvisited.Name: hideNameUntilVisited = true; break;
		case MapSchema.HideWhenUnvisited.Icon: hideIconUntilVisited = true; break;
		case MapSchema.HideWhenUnvisited.NameAndIcon: hideNameUntilVisited = true; hideIconUntilVisited = true; break;
		}

		// Three cases follow: no "iconroot" child means a fresh icon is made from the prefab; a
		// hidden, unvisited icon keeps the existing child as the later visited icon and shows a
		// prefab icon until then; otherwise the child is used as is.
		Transform placeholder = transform.FindChild(kPlaceholderIconName);
		if (placeholder == null) {
			// alternative for debugging -- full map maps should have an "iconroot"
			// object; if it doesn't, add an icon using the standard icon and offset
			// if any
			iconRoot = Instantiate(iconPrefab) as GameObject;
			iconRoot.name = kPlaceholderIconName;
			iconRoot.transform.parent = transform;
			iconRoot.transform.localPosition = Vector3.zero;
		} else if (hideIconUntilVisited && !_visited) {
			// On the fullscreen map, the same object goes from the hidden icon
			// to the visited icon. To make it behave that way, we use different
			// icon roots with proper names as subobjects: _iconroot corresponds
			// to the unvisited icon, and iconroot to the visited icon. The gameObject
			// corresponding to any of these can be deactivated when the other is
			// revealed. These icon objects must not have scripts, because they'd
			// run without being parented by the AssetBundle system.

			placeholder.name = "iconroot_";
			iconRootWhenVisited = placeholder.gameObject;
			iconRootWhenVisited.SetActive(false);
			UIEventListener.Get(iconRootWhenVisited).onClick += OnClick;

			iconRoot = Instantiate(iconPrefab) as GameObject;
			iconRoot.name = kPlaceholderIconName;
			iconRoot.transform.parent = transform;
			Transform replacedPlaceholder = transform.FindChild("placeholder");
			// The temporary icon takes the position of a "placeholder" child if there is one, so
			// it lines up with the visited icon it will be replaced by.
			iconRoot.transform.localPosition = replacedPlaceholder != null ? replacedPlaceholder.localPosition : Vector3.zero;
		} else {
			iconRoot = placeholder.gameObject;
		}

		// Unvisited locations start with their icon hidden; Activate or ShowDestinationIcon can
		// show it again.
		iconRoot.SetActive(_visited);
		UIEventListener.Get(iconRoot).onClick += OnClick;
		// The icon must have "border" and "patch" children with UISprite components; Flash and
		// AnimateHighlight draw on these two sprites.
		iconBorder = iconRoot.transform.Find("border").GetComponent<UISprite>();
		iconPatch = iconRoot.transform.Find("patch").GetComponent<UISprite>();

		outgoingPaths = new Dictionary<string, MapPath>();
		incomingPaths = new Dictionary<string, MapPath>();
	}

	public void InitializeCloneForFullscreenMap() {
		Transform root = transform.FindChild(kPlaceholderIconName);
		Transform t;
		// Removes the echo and highlight objects that AnimateHighlight attaches to the icon, so a
		// clone made during a highlight does not keep them.
		if (root != null) {
			t = root.transform.Find("echoroot");
			if (t != null) { Destroy(t.gameObject); }
			t = root.transform.Find("highlight");
			if (t != null) { Destroy(t.gameObject); }
		}
		foreach (Animation a in GetComponentsInChildren<Animation>()) {
			a.enabled = false;
		}
	}

	/// <summary>
	/// Returns true only when a vendor icon was just created or just told to disappear; it returns
	/// false when there is no vendor or nothing changed.
	/// </summary>
	public bool ShowVendorIcon(GameState gameState, GameObject vendorIconPrefab) {
		if (!string.IsNullOrEmpty(_vendor)) {
			if (gameState.IsVendorUnlocked(_vendor)) {
				if (vendorIcon == null) {
					vendorIcon = (Instantiate(vendorIconPrefab) as GameObject).GetComponent<MapIcon>();
					vendorIcon.transform.parent = transform;
					vendorIcon.transform.localPosition = iconRoot.transform.localPosition;
					vendorIcon.Appear(MapIcon.Side.CenterLeft, (MapIcon.Size)(shrinked ? 1 : 0));
					UIEventListener.Get(vendorIcon.gameObject).onClick += OnClick;
					return true;
				}
			} else if (vendorIcon != null) {
				vendorIcon.Disappear(false);
				// Destruction is delayed one second so the disappear animation can play first.
				Destroy(vendorIcon.gameObject, 1.0f);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// When a vendor icon exists, it first moves to the left, and the destination icon then appears
	/// on the right; otherwise the destination icon takes the centre-right slot. Calling again
	/// while an icon is already shown only updates the stored destination.
	/// </summary>
	public IEnumerator ShowDestinationIcon(StorySchema.MapDestination destination, GameObject iconPrefab, bool animated, Color iconFlashColor) {
		_destination = destination;
		iconRoot.SetActive(true);
		if (destinationIcon == null) {
			if (vendorIcon != null) {
				yield return vendorIcon.MoveToSide(MapIcon.Side.Left);
			}
			AudioManager.instance.PlaySound("sfx_worldmap_building_in");
			Flash(iconFlashColor, 1f);
			destinationIcon = (Instantiate(iconPrefab) as GameObject).GetComponent<MapIcon>();
			destinationIcon.transform.parent = transform;
			destinationIcon.transform.localPosition = iconRoot.transform.localPosition;
			// The size index is 1 while shrunk and 0 otherwise, so a new icon matches the state
			// set by ShrinkDestinationIcon.
			destinationIcon.Appear(vendorIcon != null ? MapIcon.Side.Right : MapIcon.Side.CenterRight, (MapIcon.Size)(shrinked ? 1 : 0));
			UIEventListener.Get(destinationIcon.gameObject).onClick += OnClick;
			if (animated) {
				// wait a bit so player sees it before storybook opens
				yield return new WaitForSeconds(2f);
			}
		}
	}

	public void Activate(StorySchema.MapDestination destination, GameObject iconPrefab, GameObject locationIconPrefab) {
		iconRoot.SetActive(true);
		// Runs the icon coroutine without animation, so there is no two-second wait.
		if (destination != null) { StartCoroutine(ShowDestinationIcon(destination, iconPrefab, false, MapScrollPage.Instance.iconFlashColor)); }
	}

	public IEnumerator HideDestinationIcon(bool animated, bool sfx) {
		_destination = null;
		if (destinationIcon != null) {
			if (animated) {
				destinationIcon.Disappear(sfx);
			}
			Destroy(destinationIcon.gameObject, 1.0f);
			destinationIcon = null;
		}
		// During an icon swap the new root must stay as AnimateHighlight left it, so its
		// visibility is not reset here.
		if (!switchingIcons) {
			iconRoot.SetActive(_visited);
		}
		yield break;
	}

	/// <summary>
	/// The shrunk flag is kept even with no icons present, so icons created later appear already
	/// small.
	/// </summary>
	public void ShrinkDestinationIcon() {
		if (!shrinked) {
			shrinked = true;
			if (destinationIcon != null) { destinationIcon.Shrink(); }
			if (vendorIcon != null) { vendorIcon.Shrink(); }
		}
	}

	public void RestoreDestinationIcon() {
		if (shrinked) {
			shrinked = false;
			if (destinationIcon != null) { destinationIcon.Restore(); }
			if (vendorIcon != null) { vendorIcon.Restore(); }
		}
	}

	/// <summary>
	/// When the location becomes visited and a separate visited icon exists, the visited icon
	/// becomes iconRoot and its border and patch sprites are looked up again. If a highlight is
	/// running, the swap is left for AnimateHighlight to finish; otherwise the new root is turned
	/// off and on again.
	/// </summary>
	public void SetVisited(bool visited, bool animated) {
		_visited = visited;
		if (_visited && iconRootWhenVisited != null) {
			iconRoot = iconRootWhenVisited;
			iconRootWhenVisited = null;
			iconBorder = iconRoot.transform.Find("border").GetComponent<UISprite>();
			iconPatch = iconRoot.transform.Find("patch").GetComponent<UISprite>();
			if (highlighted) {
				switchingIcons = true; // make sure icon doesn't get disabled and re-enabled in HideDestinationIcon()
			} else {
				iconRoot.SetActive(false);
				iconRoot.SetActive(_visited);
			}
		} else {
			iconRoot.SetActive(_visited);
		}
		if (_providesAccessTo != null && _providesAccessTo.Target.visited) {
			visited = true;
		}
		// Each path becomes active only when both of its ends report visited.
		foreach (MapPath p in outgoingPaths.Values) { p.SetSourceVisited(visited); }
		foreach (MapPath p in incomingPaths.Values) { p.SetTargetVisited(visited); }
	}

	void OnClick(GameObject go) {
		MapScrollPage.Instance.OnLocationClick(this);
	}

	public void AddOutgoingPath(string locationId, MapPath path) {
		// The new path gets the current visited state at once, so it does not wait for the next
		// SetVisited.
		outgoingPaths[locationId] = path;
		path.SetSourceVisited(_visited);
	}

	public void AddIncomingPath(string locationId, MapPath path) {
		incomingPaths[locationId] = path;
		path.SetTargetVisited(_visited);
	}

	public void RefreshPaths(GameState gameState, string mapName, bool animated) {
		SetVisited(gameState.IsLocationAccessible(mapName, name), animated);
	}

	public IEnumerable<MapPath> OutgoingPaths { get { return outgoingPaths.Values; } }
	public IEnumerable<MapPath> IncomingPaths { get { return incomingPaths.Values; } }

	/// <summary>
	/// Outgoing paths are checked first; reversed is true when the path was found among incoming
	/// ones, meaning it runs from the other location to this one.
	/// </summary>
	public MapPath GetPathTo(string locationId, out bool reversed) {
		MapPath p;
		if (outgoingPaths.TryGetValue(locationId, out p)) {
			reversed = false;
			return p;
		} else if (incomingPaths.TryGetValue(locationId, out p)) {
			reversed = true;
			return p;
		} else {
			reversed = false;
			return null;
		}
	}

	float _distance;
	/// <summary>
	/// Every location must be reset before propagation: the source starts at 0 and all others at
	/// float.MaxValue, meaning not reached.
	/// </summary>
	public void DijkstraInit(bool source) {
		_distance = source ? 0f : float.MaxValue;
	}
	/// <summary>
	/// Paths are treated as two-way, so both outgoing and incoming paths are relaxed, and inactive
	/// paths are skipped. For example, a location at distance 10 with an active path of spline
	/// length 5 lowers a neighbour at float.MaxValue to 15 and adds it to locationsToRecompute for
	/// the caller to process next.
	/// </summary>
	public void DijkstraPropagate(Dictionary<string, MapLocation> allLocations, HashSet<MapLocation> locationsToRecompute) {
		foreach (var out_path in outgoingPaths) {
			MapLocation target = allLocations[out_path.Key];
            if (out_path.Value.active) {
                float dist_through_here = _distance + out_path.Value.GetComponent<LWSpline>().totalLength;
			    if (target._distance > dist_through_here) {
				    target._distance = dist_through_here;
				    locationsToRecompute.Add(target);
			    }
            }
		}
		foreach (var in_path in incomingPaths) {
			MapLocation target = allLocations[in_path.Key];
            if (in_path.Value.active) {
                float dist_through_here = _distance + in_path.Value.GetComponent<LWSpline>().totalLength;
			    if (target._distance > dist_through_here) {
				    target._distance = dist_through_here;
				    locationsToRecompute.Add(target);
			    }
            }
		}
	}

	/// <summary>
	/// A location linked by both an outgoing and an incoming path is returned twice.
	/// </summary>
	public IEnumerable GetAllNeighbors(Dictionary<string, MapLocation> allLocations) {
		foreach (var key in outgoingPaths.Keys) { yield return allLocations[key]; }
		foreach (var key in incomingPaths.Keys) { yield return allLocations[key]; }
	}

	public IEnumerable GetActiveNeighbors(Dictionary<string, MapLocation> allLocations) {
		foreach (var entry in outgoingPaths) { if (entry.Value.active) { yield return allLocations[entry.Key]; } }
		foreach (var entry in incomingPaths) { if (entry.Value.active) { yield return allLocations[entry.Key]; } }
	}

	/// <summary>
	/// The patch takes the flash colour, and its alpha then fades from that colour's alpha to 0
	/// over the duration. A flash requested while another is running is ignored.
	/// </summary>
	public void Flash(Color flashColor, float duration = 0.5f) {
		if (!flashing) {
			flashing = true;
			iconPatch.color = flashColor;
			TimeManager.AnimateValueRealTime(this, duration, true, delegate(float t) {
				iconPatch.alpha = Mathf.Lerp(flashColor.a, 0f, t);
			}, delegate() {
				flashing = false;
			});
		}
	}

	/// <summary>
	/// Passing null turns the highlight off; an animation only starts when the state changes from
	/// off to on.
	/// </summary>
	public void SetHighlighted(UIAtlas highlightAtlas) {
		bool highlight = highlightAtlas != null;
		if (highlighted != highlight) {
			highlighted = highlight;
			if (highlighted) {
				StartCoroutine(AnimateHighlight(highlightAtlas));
			}
		}
	}

	/// <summary>
	/// The echo ring is cloned from the border and drawn two depths above it, and the white
	/// highlight is cloned from the patch; both are parented to the icon root as it was at the
	/// start.
	/// </summary>
	IEnumerator AnimateHighlight(UIAtlas highlightAtlas) {
		GameObject oldIconRoot = iconRoot;

		// sonar effect
		GameObject echoRoot = new GameObject("echoroot");
		echoRoot.transform.parent = iconRoot.transform;
		echoRoot.transform.localPosition = Vector3.zero;
		UISprite echo = Instantiate(iconBorder) as UISprite;
		echo.transform.parent = echoRoot.transform;
		echo.transform.localPosition = iconBorder.transform.localPosition;
		echo.transform.localScale = iconBorder.transform.localScale;
		echo.depth = iconBorder.depth + 2;
		echo.alpha = 0.75f;

		// flash the background when the icon was just changed
		UISprite highlight = Instantiate(iconPatch) as UISprite;
		highlight.name = "highlight";
		highlight.transform.parent = iconRoot.transform;
		highlight.transform.localPosition = iconPatch.transform.localPosition;
		highlight.transform.localScale = iconPatch.transform.localScale;
		highlight.depth = iconPatch.depth + 2;
		highlight.atlas = highlightAtlas;
		highlight.color = Color.white;

		float echoScale = 1.15f;
		// Each pulse grows the echo from scale 1 to 1.15 over one second and shrinks it back over
		// half a second. The loop ends when the highlight is turned off or SetVisited has swapped
		// in a different iconRoot.
		while (highlighted && oldIconRoot == iconRoot) {
			yield return TimeManager.AnimateValueRealTime(this, 1f, true, delegate(float t) {
				float scale = Mathf.Lerp(1.0f, echoScale, t);
				echoRoot.transform.localScale = new Vector3(scale, scale, 1f);
				return highlighted;
			});
			if (highlighted) {
				yield return TimeManager.AnimateValueRealTime(this, 0.5f, true, delegate(float t) {
					float scale = Mathf.Lerp(echoScale, 1.0f, t);
					echoRoot.transform.localScale = new Vector3(scale, scale, 1f);
					return highlighted;
				});
			}
		}

		// Both sprites fade out over 0.2 seconds before they are destroyed.
		yield return TimeManager.AnimateValueRealTime(this, 0.2f, true, delegate(float t) {
			echo.alpha = Mathf.Lerp(0.75f, 0f, t);
			highlight.alpha = Mathf.Lerp(1f, 0f, t);
		});
		Destroy(echoRoot.gameObject);
		Destroy(highlight.gameObject);

		// the only reason we wouldn't delete the old root is if we animate between
		// the hidden icon and the visible icon on the fullscreen map; in that case,
		// the new iconRoot can only become visible after the whole effect shown here is finished
		// so that's what's going to happen here
		if (oldIconRoot != iconRoot) {
			oldIconRoot.SetActive(false);
			Destroy(oldIconRoot);
			iconRoot.SetActive(true);
			// this can only happen if SetVisited() was unhighlighted and re-highlighted on a visited location,
			// which happens at the end of the storybook if the default post-storybook route is to this place
			if (highlighted) {
				// Clearing the flag first lets SetHighlighted see a change and start a new
				// highlight on the new root.
				highlighted = false;
				SetHighlighted(highlightAtlas);
			}
		}
	}
}
