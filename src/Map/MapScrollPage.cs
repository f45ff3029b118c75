using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MapSchema;
using StorySchema;



public class MapScrollPage : ScrollPage
{
	// Map name
	private string mapName;
	
	// Data from the map
	private Map mapData;
	
	// Parameters
	public float mapMovementSpeed;
	public Transform contentRoot;
	public MapCurrentLocation currentLocationIcon;
	public GameObject locationIcon;
	public GameObject mainQuestIcon;
	public GameObject sideQuestIcon;
	public GameObject vendorIcon;
	public GameObject scriptedEventIcon;
	public GameObject ambushEventIcon;
	public GameObject cubeEventIcon;
	public GameObject fullscreenPaper;
	public Material frameMaterial;
	public BookGuiButton zoomButton;
	public UniTextBox locationLabel;
	public Color iconFlashColor;
	public static bool debugCustomStory;
	
	// Map GameObject
	private GameObject mapObject;
	
	// Transient copy of map
	private GameObject fullscreenMap;
	
	// Movement margins, if the map were at scale 1
	private MapMargins mapMargins;
	private MapMargins scrollMargins;
	private float minScale;
	
	// Animation state
	private bool playerCanMove = false;
	private bool skipAnimations;
	private float skipAnimationTime;
	private int animationsCount;
	private int queuedMovements;
	private bool performInitialAnimation;
	private bool performShowAfterIntroAnimation;
	
	// Map state
	private static float maxScale = 1.5f;
	
	// The pop-up is shown. Disable inputs.
	private bool popupShown = false;
	
	// Iconography markers
	private MapLocation currentLocation; // null if on transient
	private MapLocation currentHighlightedLocation;
	private Transform currentTransientLocation; // not null if on transient
	
	// Non-null if currently moving along a scripted event path
	private LWSpline currentEventSpline;
	
	// Meaningful only if currentEventSpline is not null: if true, currentEventSpline is played backwards
	private bool currentEventReverseSpline;
	
	// Meaningful only if currentEventSpline is not null: position on spline [0 - 1]
	private float currentEventPosition;
	
	private MapPrefabData mapPrefabData;
	
	// Map locations data
	private Dictionary<string, MapLocation> locations;
	
	// If the map has been accessed through a location, and not
	// just by the main menu button, this contains the outcome leading
	// to the page. It provides the destinations to choose from.
	private OutcomeMap mapOutcome;
	
	// Input state
	private bool dragging;
	private bool pinching;
	private float pinchStartDistance;
	private float pinchStartScale;
	private Vector3 pinchCenter;
	
	public static MapScrollPage Instance { get { return Scroll.Instance.GetPage<MapScrollPage>(ScrollPageType.MapScroll); } }
	public override ScrollPageType GetPageType()
	{
		return ScrollPageType.MapScroll;
	}
	public override bool CanBeRestored()
	{
		return true;
	}
	public override object GetRestoreState()
	{
		return mapOutcome;
	}

	public override void FocusLost()
	{
		base.FocusLost();
		BookstandFsm.Instance.EnableMultiTouchOnScrollCamera(false);
	}

	public override void FocusGained()
	{
		base.FocusGained();
		BookstandFsm.Instance.EnableMultiTouchOnScrollCamera(true);
	}

	public void Awake()
	{
		base.Awake();
		
		LWApplication lw = LWApplication.GetInstance();
		Story story = lw.CurrentStory;
		GameState game = lw.CurrentGame;
		
		// Get map name
		this.mapName = story.mapName;
		
		// Load map data
		this.mapData = BookResourceManager.LoadLocalizedResourceFromXML<Map>(string.Format("Story/{0}-map", this.mapName));
		
		// Instantiate map GameObject
		GameObject mapRoot = BookResourceManager.GetMapPrefab(this.mapName);
		this.mapObject = Instantiate(mapRoot) as GameObject;
		
		// Initialize map GameObject
		this.mapObject.transform.parent = this.contentRoot;
		this.mapObject.transform.localScale = new Vector3(maxScale, maxScale, maxScale);
		
		// Setup map margins
		this.mapMargins = this.mapObject.GetComponent<MapMargins>();
		this.scrollMargins = this.GetComponent<MapMargins>();
		
		// Cache computed min scale
		this.minScale = this.mapMargins.MinScaleConstraint(this.scrollMargins);
		
		// Add the location icon to the current location GameObject
		currentLocationIcon.transform.parent = this.mapObject.transform;
		
		// Setup locations
		this.currentLocation = null;
		this.currentTransientLocation = null;
		this.locations = new Dictionary<string, MapLocation>();
		foreach (Transform location in this.mapObject.transform.Find("Locations")) {
			// Find corresponding location data from the map schema
			Location locSchema = this.mapData.locations.FirstOrDefault(x => x.id == location.name);
			if (locSchema != null) {
				// Create location control
				MapLocation control = MapLocation.MakeLocation(
					location.gameObject,
					this.locationIcon,
					locSchema,
					game,
					this.mapName);
				
				// Add to list
				this.locations[control.name] = control;
				
				// Save current location
				if (control.name == game.CurrentSave.CurrentLocationId) {
					this.currentLocation = control;
				}
			} else {
				// Transient location
				// Save it for positioning
				if (location.name == game.CurrentSave.CurrentLocationId) {
					this.currentTransientLocation = location;
				}
			}
		}
		
		// Setup locations access relationships
		foreach (MapLocation mapLoc in this.locations.Values) {
			if (!string.IsNullOrEmpty(mapLoc.accessLocation)) {
				this.GetLocation(mapLoc.accessLocation).providesAccessTo = mapLoc;
			}
		}

		MapPath[] paths = this.mapObject.GetComponentsInChildren<MapPath>();
		foreach (MapPath mapPath in paths) {
			// Disable all paths until after first story node
			mapPath.active = false;
			
			this.GetLocation(mapPath.source).AddOutgoingPath(mapPath.target, mapPath);
			this.GetLocation(mapPath.target).AddIncomingPath(mapPath.source, mapPath);
		}

		// Setup gestures
		DragGestureRecognizer dragGesture = this.GetComponent<DragGestureRecognizer>();
		dragGesture.SetCanBeginDelegate(this.FingerGestures_CanBegin);
		dragGesture.OnDragBegin += this.FingerGestures_OnDragBegin;
		dragGesture.OnDragMove += this.FingerGestures_OnDragMove;
		dragGesture.OnDragEnd += this.FingerGestures_OnDragEnd;
		
		PinchGestureRecognizer pinchGesture = this.GetComponent<PinchGestureRecognizer>();
		pinchGesture.SetCanBeginDelegate(this.FingerGestures_CanBegin);
		pinchGesture.OnPinchBegin += this.FingerGestures_OnPinchBegin;
		pinchGesture.OnPinchMove += this.FingerGestures_OnPinchMove;
		pinchGesture.OnPinchEnd += this.FingerGestures_OnPinchEnd;
		
		// Setup zoom button
		this.zoomButton.OnButtonClicked = this.OnZoomMap;
		
		// Initial Animation
		this.mapPrefabData = this.mapObject.GetComponent<MapPrefabData>();
		
		// Add materials used for map animation
		GetComponent<MapContentAnimation>().AddMaterials(mapPrefabData.materialList);
	}
	
	//
	// Page appeared: Initialize it
	//
	public override void InitializePage(object inputData, Action<object> outputDelegate)
	{
		this.gameObject.SetActive(true);
		ConditionalObject.CheckRecursively(this.mapObject);
		
		// Highlight current location
		this.HighlightLocation(this.currentLocation, false);
		
		// Position location icon
		if (currentLocation != null) {
			this.currentLocationIcon.transform.localPosition = this.currentLocation.transform.localPosition;
			this.currentLocation.ShrinkDestinationIcon();
		} else if (currentTransientLocation != null) {
			this.currentLocationIcon.transform.localPosition = this.currentTransientLocation.transform.localPosition;
		} else {
			Log.LogError("Could not position current location icon");
			this.currentLocationIcon.transform.localPosition = Vector3.zero;
		}

		// Center map on initial animation location, or on pawn
		if (currentLocation != null && mapPrefabData.initialLocation == currentLocation.name) {
			performInitialAnimation = mapPrefabData.hasInitialAnimation;
			
			// ...center on initial location
			mapPrefabData.SetupInitialAnimation(scrollMargins);
		} else {
			performInitialAnimation = false;
			
			// ...center on current location
			this.CenterOnTarget(currentLocationIcon.transform.position); // no need to animate this
		}
		
		// Save outcome, and determine if player can move (i.e. pick a destination)
		if (inputData != null && !lootButtonActive) {
			performShowAfterIntroAnimation = (mapOutcome != inputData);
			
			mapOutcome = inputData as OutcomeMap;
			playerCanMove = true;
			
		} else {
			performShowAfterIntroAnimation = false;
			
			mapOutcome = null;
			playerCanMove = false;
		}
		
		// Intro animation only displays destinations
		if (performShowAfterIntroAnimation == false) {
			LWApplication lw = LWApplication.GetInstance();
			GameState game = lw.CurrentGame;
			
			// Show merchant icons
			foreach (MapLocation mapLoc in this.locations.Values) {
				mapLoc.ShowVendorIcon(game, this.vendorIcon);
			}
			// Show meditation button
			ShowMeditationButton(true);
		}
		
		Flurry.LogEvent("PAGE_MAP", "node", Book.Instance.GetCurrentNodeLongId(), "forced", this.mapOutcome != null ? "yes" : "no");
	}
	
	//
	// Initial animation has ended
	// Perform next pending animation
	//
	private void OnIntroAnimationEnded()
	{
		if (performInitialAnimation) {
			performInitialAnimation = false;
			mapPrefabData.PlayInitialAnimation(scrollMargins, maxScale, OnIntroAnimationEnded);
		} else if (performShowAfterIntroAnimation) {
			StartCoroutine(ShowDestinationsAnimated());
			performShowAfterIntroAnimation = false;
		} else {
			BookstandFsm.Instance.ShowTutorialPopup(new string[] { "BookWorldMap" });
			ShowMeditationButton(true);
		}
	}

	//
	// Page became current: Initialize it
	//
	public override void InitializePageWhenCurrent(object inputData, Action<object> outputDelegate)
	{
		ConditionalObject.CheckRecursively(this.mapObject);
		
		if (inputData != null) {
			if (this.mapOutcome != inputData) {
				// New set of destinations because of a story node: animate them
				this.mapOutcome = inputData as OutcomeMap;
				StartCoroutine(ShowDestinationsAnimated());
			}
			this.mapOutcome = inputData as OutcomeMap;
			this.playerCanMove = true;
			ShowMeditationButton(true);
		} else {
			this.mapOutcome = null;
			this.playerCanMove = false;
			ShowMeditationButton(false);
		}

		Flurry.LogEvent("PAGE_MAP", "node", Book.Instance.GetCurrentNodeLongId(), "forced", this.mapOutcome != null ? "yes" : "no");
	}
	
	//
	// Animate appearing destinations
	//
	private IEnumerator ShowDestinationsAnimated()
	{
		// Hide meditation button
		ShowMeditationButton(false);
		
		LWApplication lw = LWApplication.GetInstance();
		StorySchema.Story story = lw.CurrentStory;
		GameState game = lw.CurrentGame;
		
		// first, find all destinations available
		List<Transform> points = new List<Transform>();

		ScriptEvaluator scriptEval = new ScriptEvaluator(story.scripts);
		
		List<MapDestination> accessibleDestinations = new List<MapDestination>();
		List<string> accessibleLocations = new List<string>();
		
		foreach (MapLocation loc in this.locations.Values) {
			loc.SetVisited(loc == this.currentLocation, false);
		}
		
		foreach (MapDestination destination in this.mapOutcome.destination) {
			if (!scriptEval.EvaluateConditionsStr(destination.conditions))
				continue;
			
			MapLocation location = this.GetLocation(destination.location);
			if (location == null)
				continue;
			
			if (location.passConditionType == ObdeliaMap.PassConditionType.Flag &&
			    !scriptEval.EvaluateConditionStr(location.passCondition))
				continue;
			
			// We have a show!
			accessibleDestinations.Add(destination);
			accessibleLocations.Add(location.name);
			points.Add(location.transform);
			location.SetVisited(true, false);
		}
		
		if (this.currentLocation == null) {
			// Special case: Some maps are purely cosmetic
			// In that case, the player stays where he is, so we only bring out the destinations
			
			yield return StartCoroutine(this.AnimateEnsureVisible(true, points.ToArray()));
			
			for (int i = 0; i < accessibleDestinations.Count; ++i) {
				yield return StartCoroutine(ShowLocationAnimated(locations[accessibleDestinations[i].location], i != (accessibleDestinations.Count - 1), accessibleDestinations[i], points, accessibleLocations));
			}
			
			if (performShowAfterIntroAnimation == true) {
				ShowMeditationButton(true);
				if (accessibleLocations.Count == 1) {
					OnDestinationSelected(locations[accessibleLocations[0]]);
				} else {
					playerCanMove = true;
				}
			}
			
			UnityEngine.Object.Destroy(fullscreenMap);
			fullscreenMap = null;
			mapObject.transform.localScale = Vector3.one * maxScale;
		} else {
			
			// Animate ability to see destinations
			playerCanMove = false;
			
			// Sort moves with:
			// - Current location first (to animate them in sequence)
			IEnumerator<AppearingPath> addedPaths = GetAppearingPaths(currentLocation).Distinct().Take(4).GetEnumerator();
			List<AppearingPath> sortedPaths = new List<AppearingPath>();
			while (addedPaths.MoveNext())
				sortedPaths.Add(addedPaths.Current);
			
			sortedPaths.Sort((x, y) => ((x.startLoc == this.currentLocation) ? 0 : 1) - ((y.startLoc == this.currentLocation) ? 0 : 1));
			
			bool soundPlayedPaths = false;
			
			foreach (AppearingPath path in sortedPaths) {
				LWSpline spline = path.spline;
				bool reverseSpline = path.reversed;
				MapLocation startLoc = path.startLoc;
				
				SimpleSemaphore semaphore = new SimpleSemaphore(1);
				
				// Highlight common paths
				if (!soundPlayedPaths) {
					AudioManager.instance.PlaySound("sfx_worldmap_show_destinations");
					soundPlayedPaths = true;
				}
				
				this.ShowSplineAsync(spline, !reverseSpline, semaphore);
				
				yield return StartCoroutine(ShowLocationAnimated(startLoc, semaphore.Pending() , null, null, null));
				
				// Semaphore is necessary, because some locations are visible through several paths
				while (semaphore.Pending()) {
					yield return null;
				}
			}
			
			foreach (MapDestination destination in accessibleDestinations) {
				yield return StartCoroutine(ShowLocationAnimated(locations[destination.location], false, destination, null, null));
			}
			
			StartCoroutine(AnimateEnsureVisible(true, points.ToArray()));

			HighlightLocation(null, false);
			
			playerCanMove = true;
		}
	}
	
	//
	// Animate a single destination
	//
	private IEnumerator ShowLocationAnimated(MapLocation location, bool synchronous, StorySchema.MapDestination destination, List<Transform> points, List<string> accessLocations)
	{
		// Show the content
		location.Activate(destination, this.GetDestinationIcon(destination), this.locationIcon);
		
		if (points == null)
			yield break;
		
		// Display all these assets
		if (synchronous) {
			yield return StartCoroutine(this.AnimateEnsureVisible(true, points.ToArray()));
		} else {
			StartCoroutine(this.AnimateEnsureVisible(false, points.ToArray()));
		}
	}
	
	//
	// Draw a spline asynchronously.
	// Set completion delegate
	//
	private delegate void AnimateFunc(float x);
	private void ShowSplineAsync(LWSpline spline, bool fromStart, SimpleSemaphore semaphore)
	{
		float duration = this.AnimationTimeForDistance(spline.totalLength);
		TimeManager.AnimateValueRealTime(this, duration, false, (float t) => {
			spline.SetVisibleSegment(t, fromStart);
		}, () => {
			spline.SetVisibleWhole();
			semaphore.Decrease();
		});
	}
	
	//
	// Clear highlighting before exit
	//
	protected override void WillPlayExitAnimation()
	{
		// Forget highliting in highlighting frame material
		if (this.currentHighlightedLocation != null) {
			this.currentHighlightedLocation.SetHighlighted(null);
		}
	}
	
	//
	// Get destination icon depending on destination
	//
	private GameObject GetDestinationIcon(MapDestination dest)
	{
		if (dest != null) {
			switch (dest.icon) {
			case StorySchema.MapIcon.MainQuest: return this.mainQuestIcon;
			case StorySchema.MapIcon.SideQuest: return this.sideQuestIcon;
			}
		}
		return null;
	}
	
	//
	// Set location label shown at the bottom of the screen
	//
	private void SetLocationLabel(MapLocation location)
	{
		this.locationLabel.text = location != null ? location.shortDescription : string.Empty;
		this.locationLabel.FormatText(null, false);
	}
	
	//
	// Highlight a given location
	//
	private void HighlightLocation(MapLocation location, bool flash = true)
	{
		if (this.currentHighlightedLocation != null && location != currentHighlightedLocation) {
			this.currentHighlightedLocation.SetHighlighted(null);
			this.currentHighlightedLocation = null;
			
			this.SetLocationLabel(null);
		}
		
		if (location != null) {
			this.currentHighlightedLocation = location;
			if (flash) {
				this.currentHighlightedLocation.Flash(this.iconFlashColor, 0.5f);
			}
			this.currentHighlightedLocation.SetHighlighted(mapPrefabData.highlightAtlas);
			
			this.SetLocationLabel(location);
		}
	}
	
	//
	// Animations in progress
	//
	private void BeginAnimations()
	{
		if (animationsCount++ == 0) {
			this.skipAnimations = false;
			this.skipAnimationTime = Time.time;
			
			PageInputBypass.Instance.Enable();
			PageInputBypass.Instance.OnClickEventHandler += OnSkipAnimation;
		}
		
		ScrollBackButton.Instance.ForceHide = true;
	}
	
	//
	// No animations in progress
	//
	private void EndAnimations()
	{
		animationsCount--;
		if (animationsCount == 0) {
			PageInputBypass.Instance.Disable();
			PageInputBypass.Instance.OnClickEventHandler -= OnSkipAnimation;
		}
		
		ScrollBackButton.Instance.ForceHide = false;
	}
	
	//
	// Skip (nearly) all animtaions
	// SIDE EFFECT: this method may be called before BeginAnimations is called, and thus reset skipAnimations to true
	//
	private void OnSkipAnimation()
	{
		this.skipAnimations = this.skipAnimations || Time.time - this.skipAnimationTime > 0.25f;
	}
	
	//
	// Animate centering the points around the scroll area
	//
	private IEnumerator AnimateEnsureVisible(bool important, params Transform[] points)
	{
		if (!this.skipAnimations || important) {
			// Compute average position
			float minX = float.MaxValue;
			float maxX = float.MinValue;
			float minY = float.MaxValue;
			float maxY = float.MinValue;
			foreach (Transform point in points) {
				Vector3 wp = point.position;
				minX = Mathf.Min(minX, wp.x);
				maxX = Mathf.Max(maxX, wp.x);
				minY = Mathf.Min(minY, wp.y);
				maxY = Mathf.Max(maxY, wp.y);
			}
			Vector3 average = new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, 0.0f);
			
			// Recover safe area for it in world space
			Vector3 topLeft = this.scrollMargins.topLeft;
			Vector3 bottomRight = this.scrollMargins.bottomRight;
			
			// compute the distance from the average to the safe area
			Vector3 averageMap = points[0].position - average;
			float deltaX = Mathf.Max(averageMap.x - bottomRight.x, topLeft.x - averageMap.x);
			float deltaY = Mathf.Max(averageMap.y - topLeft.y, bottomRight.y - averageMap.y);
			
			if (Mathf.Max(deltaX, deltaY) > -120.0f) {
				average = points[0].position;
			}
			
			return this.AnimateCenterOnTarget(average);
		}
		return Enumerable.Empty<int>().GetEnumerator();
	}
	
	//
	// Get a map location by ID
	//
	private MapLocation GetLocation(string locName)
	{
		MapLocation mapLoc;
		this.locations.TryGetValue(locName, out mapLoc);
		return mapLoc;
	}
	
	//
	// Instantly center the map on a target location in the map object's space
	//
	private void CenterOnTarget(Vector3 targetPos)
	{
		// Make target go to center of visible area
		Vector3 targetOffset = this.scrollMargins.centerWorldSpace - targetPos;
		targetOffset.z = 0;
		
		Vector3 startPos = this.mapObject.transform.position;
		Vector3 endPos = this.mapMargins.ComputeInclusionConstraint(startPos + targetOffset, this.scrollMargins);
		
		this.mapObject.transform.position = endPos;
	}
	
	//
	// Compute time required to travel a distance
	//
	private float AnimationTimeForDistance(float distance) {
		return Mathf.Min(3.0f, distance / this.mapMovementSpeed);
	}
	
	//
	// Animate centering the map on a target location in the map object's space
	// Optionally, duration can be overriden, and a delegate can be specified to allow parameter-driven animations
	//
	private IEnumerator AnimateCenterOnTarget(Vector3 targetPos, AnimateFunc aniFunc = null, float duration = 0.0f)
	{
		// Make target go to center of visible area
		Vector3 targetOffset = this.scrollMargins.centerWorldSpace - targetPos;
		targetOffset.z = 0;
		
		Vector3 startPos = this.mapObject.transform.position;
		Vector3 endPos = this.mapMargins.ComputeInclusionConstraint(startPos + targetOffset, this.scrollMargins);

		if (duration == 0.0f) {
			duration = this.AnimationTimeForDistance((startPos - endPos).magnitude);
		}
			
		for (float time = 0.0f; time < 1.0f; time += Time.deltaTime / duration) {
			// Smooth the animation
			float t = Mathf.SmoothStep(0.0f, 1.0f, time);

			this.mapObject.transform.position = Vector3.Lerp(startPos, endPos, t);
			
			if (aniFunc != null) { aniFunc(t); }
			
			yield return null;
		}
		
		// Force end to precise coords
		this.mapObject.transform.position = endPos;
		
		if (aniFunc != null) { aniFunc(1.0f); }
	}
	
	//
	// Animate icon moving between locations
	//
	private IEnumerator AnimateMoveCurrentLocation(MapLocation destination, bool stopAtEvent, bool repositionBeforeMovement)
	{
		// Center on new location
		if (repositionBeforeMovement) {
			yield return StartCoroutine(AnimateEnsureVisible(false, this.currentLocationIcon.transform, destination.transform));
		}
		
		yield return this.currentLocationIcon.SetHighlighted(true);
		
		// Get the outgoing path corresponding to the selected destination
		LWSpline spline;
		bool reverseSpline;
		if (this.currentEventSpline != null) {
			spline = this.currentEventSpline;
			reverseSpline = this.currentEventReverseSpline;
		} else {
			spline = this.GetSpline(LWApplication.GetInstance().CurrentSave.CurrentLocationId, destination.name, out reverseSpline);
		}
		
		// Deapparate old destination icon
		if (this.currentLocation != null) {
			this.currentLocation.RestoreDestinationIcon();
		}
		
		Vector3 endPos = destination.transform.position;
		
		// Move it along the line
		if (spline == null) {
			// Some special locations (target of transient map) do not have a geometric path
			Vector3 baseScale = currentLocationIcon.transform.localScale;
			
			// Make disappear
			yield return TimeManager.AnimateValueRealTime(this, 1f, true, t => {
				currentLocationIcon.transform.localScale = baseScale * Mathf.Max(1 - t, 0.001f);
			}, null);
			
			// center on destination just under the pawn
			yield return StartCoroutine(AnimateEnsureVisible(true, destination.transform, currentLocationIcon.transform));
			currentLocationIcon.transform.position = endPos;
			
			// Make appear
			yield return TimeManager.AnimateValueRealTime(this, 1f, true, t => {
				currentLocationIcon.transform.localScale = baseScale * Mathf.Max(t, 0.001f);
			}, null);
		} else {
			// Compute total length
			float distance = spline.totalLength;
			float duration = Mathf.Min(3.0f, distance * this.mapObject.transform.lossyScale.x / this.mapMovementSpeed);
			MapPath path = spline.GetComponent<MapPath>();
			
			// Travel between forks
			float start;
			float end;
			if (reverseSpline == false) {
				start = (this.currentEventSpline != null) ? this.currentEventPosition : 0.0f;
				end = stopAtEvent ? path.eventDistance : 1.0f;
			} else {
				start = (this.currentEventSpline != null) ? this.currentEventPosition : 1.0f;
				end = stopAtEvent ? path.eventDistance : 0.0f;
			}
			
			bool shrink = !stopAtEvent;
			
			yield return StartCoroutine(AnimateCenterOnTarget(endPos, (float time) => {
				float t = Mathf.Lerp(start, end, time);
				Vector3 pos = spline.PointOnSpline(t * distance);
				this.currentLocationIcon.transform.position = pos;
				
				// Start shrinking new icon when relatively close
				if (shrink && (pos - destination.transform.position).sqrMagnitude < 100.0f * 100.0f) {
					destination.ShrinkDestinationIcon();
					shrink = false;
				}
			}, duration));
			
			if (shrink) {
				destination.ShrinkDestinationIcon();
			}
			
			this.currentEventPosition = end;
		}
		
		if (stopAtEvent) {
			// Store spline for next call
			this.currentEventSpline = spline;
			this.currentEventReverseSpline = reverseSpline;
			
			// Do not highlight
			this.HighlightLocation(null, true);
		} else {
			// Consume spline
			this.currentEventSpline = null;
			
			// Centered point highlighted
			this.HighlightLocation(destination, true);
		}
		
		yield return this.currentLocationIcon.SetHighlighted(false);
	}
	
	//
	// Get the path between two locations given their ID
	//
	private MapPath GetPath(string fromId, string toId)
	{
		bool reverse;
		
		return this.GetLocation(fromId).GetPathTo(toId, out reverse);
	}
	
	//
	// Structure representing a path animated when a location appears
	//
	private struct AppearingPath
	{
		public MapLocation startLoc;
		public LWSpline spline;
		public bool reversed;
	}
	
	//
	// Return all the paths animated when a location appears
	//
	private IEnumerable<AppearingPath> GetAppearingPaths(MapLocation location)
	{
		AppearingPath ap = new AppearingPath();
		
		// Reverse paths
		ap.reversed = true;
		foreach (MapPath path in location.OutgoingPaths) {
			MapLocation target = this.GetLocation(path.target);
			if (target.visited || target.name == location.accessLocation) {
				ap.startLoc = target;
				ap.spline = path.GetComponent<LWSpline>();
				
				yield return ap;
			}
		}
		
		// Forward paths
		ap.reversed = false;
		foreach (MapPath path in location.IncomingPaths) {
			MapLocation source = this.GetLocation(path.source);
			if (source.visited || source.name == location.accessLocation) {
				ap.startLoc = source;
				ap.spline = path.GetComponent<LWSpline>();
				
				yield return ap;
			}
		}
	}
	
	//
	// Get a LWSpline corresponding to the path linking two locations
	// The second output parameter specifies if it should be used backwards
	//
	private LWSpline GetSpline(string fromId, string toId, out bool reverseSpline)
	{
		MapLocation fromLoc = this.GetLocation(fromId);
		if (fromLoc == null) {
			// This can happen (bug), fail gracefully
			reverseSpline = false;
			return null;
		}
		
		MapPath path = fromLoc.GetPathTo(toId, out reverseSpline);
		return (path != null) ? path.GetComponent<LWSpline>() : null;
	}
	
	//
	// Centers on a location, and make it visited
	//
	private IEnumerator SetLocationVisitedAnimated(string locationId, bool moveThere)
	{
		ConditionalObject.CheckRecursively(this.mapObject);
		this.BeginAnimations();
		
		MapLocation location = this.GetLocation(locationId);
		if (location != null) {
			location.SetVisited(true, true);
		}
		
		SaveState save = LWApplication.GetInstance().CurrentSave;
		
		if (moveThere && locationId != save.CurrentLocationId) {
			if (location != null) {
				yield return StartCoroutine(this.AnimateMoveCurrentLocation(location, false, true));
			}
			
			// Highlight
			this.HighlightLocation(location, true);
			
			// Move to new location
			save.CurrentLocationId = locationId;
			this.currentLocation = location;
		}
		
		GameState game = LWApplication.GetInstance().CurrentGame;
		foreach (MapLocation mapLoc in this.locations.Values) {
			mapLoc.RefreshPaths(game, this.mapName, true);
		}

		this.EndAnimations();
	}
	
	private void SetLocationVisitedInactive(string locationId, bool moveThere)
	{
		MapLocation location = this.GetLocation(locationId);
		if (location != null) {
			location.SetVisited(true, false);
		}
		
		SaveState save = LWApplication.GetInstance().CurrentSave;
		
		if (moveThere && locationId != save.CurrentLocationId) {
			if (location != null) {
				// Move to location
				this.currentLocationIcon.transform.position = location.transform.position;
			}
			
			// Move to new location
			save.CurrentLocationId = locationId;
			this.currentLocation = location;
		}
	}
	
	//
	// Make a location visited
	//
	public static void SetLocationVisited(string locationId, bool moveThere)
	{
		LWApplication lw = LWApplication.GetInstance();
		Story story = lw.CurrentStory;
		GameState game = lw.CurrentGame;
		
		game.SetLocationVisited(story.mapName, locationId);
		
		// DEBUG hook
		if (debugCustomStory) {
			string nodes = lw.Settings.GetString(string.Format("Book/Debug/InitialVisitedLocations/{0}", story.storyId), string.Empty);
			
			if (string.IsNullOrEmpty(nodes)) {
				// Make everything visited
				for (char c = 'A'; c < locationId[0]; ++c) {
					lw.CurrentGame.SetLocationVisited(story.mapName, c.ToString());
				}
			} else {
				// Use 2-chars IDs sequence
				foreach (string node in nodes.Split()) {
					lw.CurrentGame.SetLocationVisited(story.mapName, node);
				}
			}
			debugCustomStory = false;
		}
		
		MapScrollPage page = Instance;
		if (page != null) {
			if (page.gameObject.activeSelf) {
				page.StartCoroutine(page.SetLocationVisitedAnimated(locationId, moveThere));
			} else {
				page.SetLocationVisitedInactive(locationId, moveThere);
			}
		} else if (moveThere)  {
			lw.CurrentSave.CurrentLocationId = locationId;
		}
	}
	
	//
	// Make location visited after ambush, or loss of cube (player remains at this location or not?)
	//
	public static void SetCurrentLocationAfterAmbush(string locationId)
	{
		SaveState save = LWApplication.GetInstance().CurrentSave;
		
		MapScrollPage page = Instance;
		if (page != null) {
			MapLocation targetLoc = page.GetLocation(locationId);
			if (targetLoc != null) {
				Vector3 pos = targetLoc.transform.position;
				page.currentLocationIcon.transform.position = pos;
			}
			
			page.HighlightLocation(targetLoc, true);
			
			save.CurrentLocationId = locationId;
			page.currentLocation = targetLoc;
		} else {
			save.CurrentLocationId = locationId;
		}
	}
	
	//
	// Move to a location (or play an event)
	//
	private YieldInstruction MoveToLocation(MapLocation mapLoc, bool repositionBeforeMovement, out bool interrupted)
	{
		if (mapLoc.hasScriptedEvent) {
			interrupted = true;
			return StartCoroutine(this.AnimateScriptedEvent(mapLoc, repositionBeforeMovement));
		} else if (this.currentLocation != null && mapLoc.visited) {
			bool reverse;
			MapPath path = this.currentLocation.GetPathTo(mapLoc.name, out reverse);
			bool skipCombat = Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Book/Debug/SkipCombat", false);
			if (!skipCombat && path != null && UnityEngine.Random.value < path.ambushProbability) {
				interrupted = true;
				bool doCombat = true;
				if (!string.IsNullOrEmpty(path.shiantiCubeDescriptor) && UnityEngine.Random.value < path.shiantiCubeProbability) {
					doCombat = !LWApplication.GetInstance().CurrentSave.PlayAmbushCube(path.shiantiCubeDescriptor);
				}
				if (doCombat) {
					return this.StartCoroutine(this.AnimateAmbushEvent(mapLoc, path.ambushArena, repositionBeforeMovement));
				} else {
					return this.StartCoroutine(AnimateCubeEvent(mapLoc, path.shiantiCubeDescriptor, repositionBeforeMovement));
				}
			}
		}
		
		interrupted = false;
		return this.StartCoroutine(this.AnimateGoToLocation(mapLoc, repositionBeforeMovement));
	}

	//
	// Player clicked on a location
	//
	public void OnLocationClick(MapLocation mapLoc)
	{
		if (mapLoc != this.currentHighlightedLocation) {
			AudioManager.instance.PlaySound("sfx_button_switch");
			this.HighlightLocation(mapLoc, true);
		} else {
			if (this.playerCanMove) {
				this.OnDestinationSelected(mapLoc);
			} else {
				AudioManager.instance.PlaySound("sfx_multi_disabled");
				
				this.currentLocationIcon.animation.Play("MapIconShake");
			}
		}
	}

	//
	// Player selected a destination
	//
	private void OnDestinationSelected(MapLocation mapLoc)
	{
		if (this.currentLocation == mapLoc) {
			// Tapped on highlighted pawn: Threat as "Go"
			StartCoroutine(AnimateGoToLocation(mapLoc, true));
		} else if (this.currentLocation == null) {
			// Transient location: no path leads from it, go straight to the destination
			bool interrupted;
			this.MoveToLocation(mapLoc, true, out interrupted);
		} else {
			foreach (MapLocation loc in this.locations.Values) {
				loc.DijkstraInit(loc == mapLoc);
			}
			
			HashSet<MapLocation> currentSet = new HashSet<MapLocation>();
			currentSet.Add(mapLoc);
	
			while (currentSet.Count > 0) {
				HashSet<MapLocation> nextSet = new HashSet<MapLocation>();
				foreach (MapLocation node in currentSet) {
					node.DijkstraPropagate(this.locations, nextSet);
				}
				currentSet = nextSet;
			}
			
			List<MapLocation> locations = new List<MapLocation>();
			MapLocation location = this.currentLocation;
			while (location != mapLoc) {
				float distance = float.MaxValue;
				foreach (MapLocation neighbor in location.GetActiveNeighbors(this.locations)) {
					if (neighbor.distance < distance) {
						location = neighbor;
						distance = neighbor.distance;
					}
				}
				if (distance == float.MaxValue) {
					Log.LogError("Can't find a way to destination (from {0} to {1})", location.name, mapLoc.name);
					location = mapLoc;
				}
				locations.Add(location);
			}
			
			if (locations.Count == 1) {
				bool interrupted;
				this.MoveToLocation(locations[0], true, out interrupted);
			} else {
				StartCoroutine(AnimateFollowPath(locations));
			}
		}
	}
	
	//
	// Move along a path
	//
	private IEnumerator AnimateFollowPath(List<MapLocation> locations)
	{
			this.playerCanMove = false;
			++this.queuedMovements;
		foreach (MapLocation loc in locations) {
			bool skip;
			bool last = (loc == locations[locations.Count - 1]);
			if (last == true) {
				--this.queuedMovements;
				this.playerCanMove = true;
			}
			yield return MoveToLocation(loc, false, out skip);
			
			if (last == true) {
				if (skip == false) {
                	if ((queuedMovements == 0) && mapObject.GetComponent<Collider>().bounds.Contains(mapMargins.centerWorldSpace))
						AudioManager.instance.PlaySound("page_location_arrived");
				}
			}
			
			if (skip) {
				if (last == false) {
					--this.queuedMovements;
				}
				break;
			}
		}
	}
	
	//
	// Centers the target on a spural (but the target remains at the card location)
	//
	private IEnumerator AnimateScriptedEvent(MapLocation mapLoc, bool repositionBeforeMovement)
	{
		// Travel to card location
		this.BeginAnimations();
		
		this.ShowMeditationButton(false);
		yield return StartCoroutine(this.AnimateMoveCurrentLocation(mapLoc, true, repositionBeforeMovement));
		
		// Display exclamation point
		AudioManager.instance.PlaySound("sfx_worldmap_interrupt_in");
		GameObject icon = Instantiate(this.scriptedEventIcon) as GameObject;
		icon.transform.parent = this.contentRoot;
		icon.transform.position = this.currentLocationIcon.transform.position;

		// Hide other marks, because we won't go on any
		MapDestination destination = mapLoc.destination;
		
		LWApplication application = LWApplication.GetInstance();
		// Special case: Make visited and hide all destinations
		if (mapLoc.setVisitedOnAmbush) {
			Story story = application.CurrentStory;
			application.CurrentGame.SetLocationVisited(story.mapName, destination.location);
			this.HideDestinationIcons(null);
		} else {
			this.HideDestinationIcons(mapLoc);
		}

		yield return new WaitForSeconds(2.0f);
		
		Destroy(icon, 1.0f);
		
		this.EndAnimations();
		
		this.playerCanMove = false;
		this.mapOutcome = null;

		// Set current location to actual target
		string trueLocationId = destination.GetTrueLocation();
		application.CurrentSave.CurrentLocationId = trueLocationId;
		
		// Adjust transient location depending on data
		currentLocation = null;
		currentTransientLocation = this.mapObject.transform.Find("Locations/" + trueLocationId);
		
		// Notify end of map
		string nextNodeId = Effect.EvalImmediateEffects(destination.effects);
		Book.Instance.OnMapDestinationChosen(nextNodeId);
		LWApplication.GetInstance().CurrentGame.AlreadyMeditated = false;
	}

	//
	// Centers the target at the card location, then starts an ambush
	//
	private IEnumerator AnimateAmbushEvent(MapLocation mapLoc, string ambushArena, bool repositionBeforeMovement)
	{
		this.BeginAnimations();

		this.ShowMeditationButton(false);
		yield return StartCoroutine(this.AnimateMoveCurrentLocation(mapLoc, true, repositionBeforeMovement));
		
		// Display exclamation point
		AudioManager.instance.PlaySound("sfx_worldmap_interrupt_in");
		GameObject icon = Instantiate(this.ambushEventIcon) as GameObject;
		icon.transform.parent = this.contentRoot;
		icon.transform.position = this.currentLocationIcon.transform.position;
		
		yield return new WaitForSeconds(2.0f);
		
		Destroy(icon, 1.0f);
		
		this.EndAnimations();
		
		Flurry.LogEvent("MAP_AMBUSH_COMBAT", "node", Book.Instance.GetCurrentNodeLongId(), "path", string.Format("{0}/{1}-{2}", this.mapName, LWApplication.GetInstance().CurrentSave.CurrentLocationId, mapLoc.name));
		StartAmbushCombat(ambushArena, mapLoc.name);
	}
	
	//
	// Centers the target at the card location, then starts a cube ambush
	//
	private IEnumerator AnimateCubeEvent(MapLocation mapLoc, string cubeDescriptor, bool repositionBeforeMovement)
	{
		this.BeginAnimations();

		this.ShowMeditationButton(false);
		yield return StartCoroutine(AnimateMoveCurrentLocation(mapLoc, true, repositionBeforeMovement));
		
		// Display exclamation point
		AudioManager.instance.PlaySound("sfx_worldmap_interrupt_in");
		GameObject icon = Instantiate(this.cubeEventIcon) as GameObject;
		icon.transform.parent = this.contentRoot;
		icon.transform.position = this.currentLocationIcon.transform.position;
		
		yield return new WaitForSeconds(2.0f);
		
		Destroy(icon, 1.0f);
		
		this.EndAnimations();
		
		Flurry.LogEvent("MAP_AMBUSH_CUBE",
			"node", Book.Instance.GetCurrentNodeLongId(),
			"path", string.Format("{0}/{1}-{2}", this.mapName, LWApplication.GetInstance().CurrentSave.CurrentLocationId, mapLoc.name));
		
		StartAmbushCube(cubeDescriptor, mapLoc.name);
	}
	
	//
	// Ask the player if he really wants to move to there
	// Display a specific button if he can write his story and talk to a merchant at the same time
	//
	private class ConfirmLocationDelegate : IPopupControllerDelegate
	{
		public ConfirmLocationDelegate(MapScrollPage page_, MapLocation location_, string vendorId_)
		{
			this.page = page_;
			this.location = location_;
			this.vendorId = vendorId_;
		}
		
		//
		// When popup appears
		//
		public void PopupControllerWillAppear(PopupController controller)
		{
			page.popupShown = true;
			
			// Change button icon
			if (location == null && vendorId != null) {
				controller.objYesButton.GetComponent<BookPageButton>().SetForegroundSprite("merchant_icon_brown", null);
			}
		}
		
		public void PopupControllerDidAppear(PopupController controller)
		{
		}
		
		public bool PopupControllerButtonPressed(PopupController controller, PopupController.StandardButton button)
		{
			return true;
		}
		
		public void PopupControllerWillDisappear(PopupController controller)
		{
		}
		
		//
		// When popup disappears because of the player
		//
		public void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo)
		{
			page.popupShown = false;
			
			if (button == PopupController.StandardButton.Yes) {
				if (location != null) {
					page.ActivateDestination(location);
				} else if (vendorId != null) {
					page.ActivateVendor(vendorId);
				}
			} else if (button == PopupController.StandardButton.No) {
				if (vendorId != null) {
					page.ActivateVendor(vendorId);
				}
			}
		}
		
		private MapScrollPage page;
		private MapLocation location;
		private string vendorId;
	}
	
	// Confirm location popup indirection
	public void ConfirmLocationPopup(string message, MapLocation location, bool story, bool vendor)
	{
		bool dual = story && vendor;
		
		PopupController popup = BookstandFsm.Instance.LoadPopup<PopupController>(dual ? PopupType.ConfirmPopupMapTwo : PopupType.ConfirmPopupMap);
		popup.SetTitle(location.shortDescription, location.isNameHidden);
		popup.SetMessage(message);
		popup.Show(new ConfirmLocationDelegate(this, story ? location : null, vendor ? location.vendor : null));
	}

	//
	// Animate character to go to a location (no triggering of an event) at the end of a move event
	//
	private IEnumerator AnimateGoToLocation(MapLocation location, bool repositionBeforeMovement)
	{
		SaveState save = LWApplication.GetInstance().CurrentSave;
		
		// If moving to the same location, no need to move: skip the animation step
		if (save.CurrentLocationId != location.name) {
			this.BeginAnimations();
			
			this.ShowMeditationButton(false);
			yield return StartCoroutine(this.AnimateMoveCurrentLocation(location, false, repositionBeforeMovement));
			
			save.CurrentLocationId = location.name;
			this.currentLocation = location;
			
			this.EndAnimations();
		}
		
		// we should only show the button when all animations of moving done
		if (queuedMovements == 0) {
			this.ShowMeditationButton(true);

			// now ask the user if they want to write or if they want to buy
			if (location.hasDestination && location.hasActiveVendor) {
				ConfirmLocationPopup(GUILocalization.Instance.Localize("MAP_STORY_OR_MERCHANT_PROMPT", "Do you want to write your story from here or talk to the merchant?"), location, true, true);
			} else if (location.hasDestination) {
				ConfirmLocationPopup(GUILocalization.Instance.Localize("MAP_STORY_PROMPT", "Do you want to write your story from here?"), location, true, false);
			} else if (location.hasActiveVendor) {
				ConfirmLocationPopup(GUILocalization.Instance.Localize("MAP_MERCHANT_PROMPT", "Do you want to talk to the merchant?"), location, false, true);
			}
		}
	}
	
	//
	// Ask BookstandFSM to exit map the right way
	//
	private void ActivateDestination(MapLocation location)
	{
		BeginAnimations();
		
		string nextNodeId = Effect.EvalImmediateEffects(location.destination.effects);
		location.SetVisited(true, false);
		this.SetLocationLabel(location);
		
		this.HideDestinationIcons(location);
		
		this.playerCanMove = false;
		this.mapOutcome = null;
		
		Book.Instance.OnMapDestinationChosen(nextNodeId);
		LWApplication.GetInstance().CurrentGame.AlreadyMeditated = false;
		
		EndAnimations();
	}
	
	//
	// Go to the merchant page or during loot
	//
	private void ActivateVendor(string vendorId)
	{
		BeginAnimations();
		
		BookstandFsm.Instance.OnEvent(delegate(BookstandFsm.BookstandState s) {
			s.OnFocusChange(BookstandFsm.FocusType.Scroll);
		});
		
		MerchantPage.InputData data = new MerchantPage.InputData();
		data.merchantName = vendorId;
		data.fromMainMenu = false;
		Scroll.Instance.ShowContent(ScrollPageType.Merchant, data, OnMerchantPageExit);
		
		EndAnimations();
	}
	
	private void OnMerchantPageExit(object data)
	{
	}
	
	//
	// Hide all destination icons
	//
	private void HideDestinationIcons(MapLocation chosenDestination)
	{
		GameState game = LWApplication.GetInstance().CurrentGame;
		foreach (MapLocation loc in this.locations.Values) {
			// Slow fade out
			StartCoroutine(loc.HideDestinationIcon(true, loc.name != LWApplication.GetInstance().CurrentSave.CurrentLocationId));
			if (loc != chosenDestination) {
				loc.RefreshPaths(game, this.mapName, true);
			}
		}
	}

	//
	// Input state
	//
	private bool FingerGestures_CanBegin(GestureRecognizer gr, FingerGestures.IFingerList touches)
	{
		// Shouldn't happen
		if (this.animationsCount > 0 || this.popupShown || BookGuiManager.Instance.IsVisible()) {
			return false;
		}
		
		foreach (FingerGestures.Finger finger in touches) {
			Ray ray = UICamera.currentCamera.ScreenPointToRay(finger.Position);
			RaycastHit hit;
			if (!this.collider.Raycast(ray, out hit, float.MaxValue)) {
				return false;
			}
		}
		return true;
	}
	private void FingerGestures_OnDragBegin(DragGestureRecognizer rec)
	{
		if (!this.pinching) {
			this.dragging = true;
		}
	}
	private void FingerGestures_OnDragMove(DragGestureRecognizer rec)
	{
		if (this.dragging) {
			Ray ray = UICamera.currentCamera.ScreenPointToRay(rec.Position);
			RaycastHit hit;
			if (this.collider.Raycast(ray, out hit, float.MaxValue)) {
				Vector3 prevPos = UICamera.currentCamera.ScreenToWorldPoint(Vector3.zero);
				Vector3 newPos = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(rec.MoveDelta.x, rec.MoveDelta.y, 0.0f));
				
				this.mapObject.transform.Translate(newPos - prevPos);
				this.mapMargins.ForceInclusionConstraint(this.scrollMargins);
			} else {
				this.dragging = false;
			}
		}
	}
	private void FingerGestures_OnDragEnd(DragGestureRecognizer rec)
	{
		this.dragging = false;
	}
	private void FingerGestures_OnPinchBegin(PinchGestureRecognizer rec)
	{
		// Compute center
		Vector2 pos1 = rec.GetPosition(0);
		Vector2 pos2 = rec.GetPosition(1);
		Vector3 wpos1 = UICamera.currentCamera.ScreenToWorldPoint(pos1);
		Vector3 wpos2 = UICamera.currentCamera.ScreenToWorldPoint(pos2);
		
		this.pinchCenter = 0.5f * (wpos1 + wpos2);
		this.pinchStartDistance = Mathf.Max((pos1 - pos2).magnitude, 20.0f);
		this.pinchStartScale = this.mapObject.transform.localScale.x;
		
		this.pinching = true;
	}
	private void FingerGestures_OnPinchMove(PinchGestureRecognizer rec)
	{
		if (this.pinching) {
			// Compute scale
			Vector2 pos1 = rec.GetPosition(0);
			Vector2 pos2 = rec.GetPosition(1);
			float pinchDistance = Mathf.Max((pos1 - pos2).magnitude, 20.0f);
			float newScale = Mathf.Clamp(this.pinchStartScale * pinchDistance / this.pinchStartDistance, this.minScale, MapScrollPage.maxScale);
			
			// Compute the position pinchCenter so that it stays at the same world location
			Vector3 localPinchCenterPrev = this.mapObject.transform.InverseTransformPoint(this.pinchCenter);
			
			// Apply scale
			this.mapObject.transform.localScale = newScale * Vector3.one;
			
			Vector3 localPinchCenterNext = this.mapObject.transform.InverseTransformPoint(this.pinchCenter);
			
			// Apply temporary correction
			Vector3 correctionDelta = localPinchCenterNext - localPinchCenterPrev;
			correctionDelta.z = 0;
			this.mapObject.transform.Translate(correctionDelta);
			this.mapMargins.ForceInclusionConstraint(this.scrollMargins);
		}
	}
	private void FingerGestures_OnPinchEnd(PinchGestureRecognizer rec)
	{
		this.pinching = false;
	}

	private void OnZoomMap(GameObject button)
	{
		Flurry.LogEvent("MAP_FULLSCREEN", "node", Book.Instance.GetCurrentNodeLongId());

		FullscreenMap.Instance.Show(this.mapObject, (this.currentLocation != null) ? this.currentLocation.description : string.Empty);
	}
	
	//
	// Show meditation button
	//
	private void ShowMeditationButton(bool show)
	{
		if (show && playerCanMove && currentLocation != null && !currentLocation.hasActiveDestination &&
			!currentLocation.hasActiveVendor && !LWApplication.GetInstance().CurrentGame.AlreadyMeditated &&
			MeditatePopupController.IsMeditationUseful()) {
			currentLocationIcon.ShowMeditationButton(OnMeditate, currentLocation.meditationIconRot);
		} else {
			currentLocationIcon.HideMeditationButton();
		}
	}
	
	//
	// Ask the player if he really wants to meditate
	//
	private void OnMeditate()
	{
		ShowMeditationButton(false);
		
		MeditatePopupController popup = BookstandFsm.Instance.LoadPopup<MeditatePopupController>(PopupType.MeditatePopup);
		popup.Initialize(!playerCanMove, currentLocation.hasActiveDestination, LWApplication.GetInstance().CurrentGame.AlreadyMeditated, currentLocation.meditation);
		popup.Show(new ConfirmMeditationDelegate(this));
	}
	
	//
	// Ask the player if he really wants to meditate
	//
	private class ConfirmMeditationDelegate : IPopupControllerDelegate
	{
		public ConfirmMeditationDelegate(MapScrollPage page_)
		{
			this.page = page_;
		}
		
		//
		// When popup appears
		//
		public void PopupControllerWillAppear(PopupController controller)
		{
			page.popupShown = true;
		}
		
		public void PopupControllerDidAppear(PopupController controller)
		{
		}
		
		public bool PopupControllerButtonPressed(PopupController controller, PopupController.StandardButton button)
		{
			return true;
		}
		
		public void PopupControllerWillDisappear(PopupController controller)
		{
		}
		
		//
		// When popup disappears because of the player
		//
		public void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo)
		{
			page.popupShown = false;
			switch (button) {
			case PopupController.StandardButton.Back:
				{
					page.ShowMeditationButton(true);
					break;
				}
			case PopupController.StandardButton.Yes:
				{
					LWApplication.GetInstance().CurrentGame.AlreadyMeditated = true;
					break;
				}
			case PopupController.StandardButton.No:
				{
					LWApplication.GetInstance().CurrentGame.AlreadyMeditated = true;
					page.StartAmbushCombat(null, LWApplication.GetInstance().CurrentSave.CurrentLocationId);
					break;
				}
			}
		}
		
		private MapScrollPage page;
	}
	
	// Start ambush combat
	public void StartAmbushCombat(string arenaOverride, string locationId)
	{
		string combatSession = LWApplication.GetInstance().CurrentSave.GetAmbushSession();
		StartCoroutine(StartAmbushCombatCo(arenaOverride, locationId, combatSession));
		LWApplication.GetInstance().CurrentGame.AlreadyMeditated = false;
	}
	
	private IEnumerator StartAmbushCombatCo(string arenaOverride, string locationId, string combatSession)
	{
		// Wait for bumper animation to complete
		yield return new WaitForSeconds(0.2f);
		LWApplication.GetInstance().ConfigureAmbushCombat(
			arenaOverride != null ? GameState.CombatSessionInitiative.MapAmbush : GameState.CombatSessionInitiative.MeditationAmbush,
			locationId, arenaOverride,
			combatSession);
		
		BookstandFsm.Instance.StartCombat();
	}
	
	// Start cube ambush
	public void StartAmbushCube(string cubeDescriptor, string locationId)
	{
		StartCoroutine(StartAmbushCubeCo(cubeDescriptor, locationId));
		LWApplication.GetInstance().CurrentGame.AlreadyMeditated = false;
	}
	
	private IEnumerator StartAmbushCubeCo(string cubeDescriptor, string locationId)
	{
		// Wait for bumper animation to complete
		yield return new WaitForSeconds(0.2f);
		LWApplication.GetInstance().ConfigureAmbushCube(cubeDescriptor, locationId);
		
		BookstandFsm.Instance.StartMinigame();
	}

	//
	// Disable destination choice while the loot button is active
	//
	private static bool lootButtonActive = false;
	public static void SetLootButtonActive(bool active)
	{
		lootButtonActive = active;
	}
	
	//
	// Simple semaphore implementation
	//
	private class SimpleSemaphore
	{
		private int count;
		public SimpleSemaphore(int initialCount = 0)
		{
			this.count = initialCount;
		}
		
		public void Increase()
		{
			this.count += 1;
		}
		
		public void Decrease()
		{
			this.count -= 1;
		}
		
		public bool Pending()
		{
			return this.count > 0;
		}
	}
}
