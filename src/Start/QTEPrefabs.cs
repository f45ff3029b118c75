using System;
using UnityEngine;
using static Builder;

/*
 * The QTE widgets (Resources "Combat/Prefabs/QTE/..." for the combat HUD, "Book/Prefabs/QTE/..." for the book's choices)
 * and the feedback they show once played. A widget is a touch area (a collider) that takes the player's taps and drags;
 * its graphics are placeholders that keep the values the QTE gives them.
 */
public static class QTEPrefabs
{
	const string FeedbackPath = "Combat/Prefabs/QTE/QTEResultFeedback";

	// "Success!" or "Failed!" over the QTE, shown for a second.
	[PrefabBuilder(FeedbackPath)]
	static GameObject ResultFeedback()
	{
		GameObject go = new GameObject("QTEResultFeedback");
		LWCombatQTEResultFeedback feedback = go.AddComponent<LWCombatQTEResultFeedback>();
		feedback.successAnimation = "QTESuccess";
		feedback.failAnimation = "QTEFail";
		feedback.successRoot = Add<UILabel>(go, "Success").gameObject;
		feedback.successRoot.GetComponent<UILabel>().text = GUILocalization.Instance.Localize("COMBAT_QTE_SUCCESS", "Success!");
		feedback.failRoot = Add<UILabel>(go, "Fail").gameObject;
		feedback.failRoot.GetComponent<UILabel>().text = GUILocalization.Instance.Localize("COMBAT_QTE_FAIL", "Failed!");
		Clips(go, 1f, "QTESuccess", "QTEFail");
		go.AddComponent<UnscaledAnimationPlayer>();
		return go;
	}

	// The feedback a QTE shows, and where.
	static void Feedback(GameObject qte, out GameObject prefab, out Transform spawnPoint)
	{
		prefab = Resources.Load(FeedbackPath) as GameObject;
		spawnPoint = Node(qte, "FeedbackPoint").transform;
	}

	// A touch area with its sprite, named as the QTE it plays.
	static GameObject Widget(string name)
	{
		GameObject go = Inactive(Button(null, name, null));
		Add<UISprite>(go, "Background");
		return go;
	}

	// The precision QTE: a ring closes on the button, a tap while it is on the button's edge succeeds.
	[PrefabBuilder("Combat/Prefabs/QTE/PrecisionQTE")]
	[PrefabBuilder("Book/Prefabs/QTE/BookPrecisionQTE")]
	static GameObject PrecisionQTE()
	{
		GameObject go = Widget("PrecisionQTE");
		go.AddComponent<LWGameButton>().buttonIcon = Add<UISprite>(go, "Icon");
		LWPrecisionQTECombatGraphics graphics = go.AddComponent<LWPrecisionQTECombatGraphics>();
		graphics.ring = Add<UISprite>(go, "Ring").transform;
		graphics.background = go.transform.Find("Background").GetComponent<UISprite>();
		Feedback(go, out graphics.resultFeedbackPrefab, out graphics.resultFeedbackSpawnPoint);
		go.AddComponent<LWPrecisionQTE>();
		return go;
	}

	// Up to three precision QTEs, each after its delay; the results go out together.
	[PrefabBuilder("Combat/Prefabs/QTE/MultiplePrecisionQTE")]
	static GameObject MultiplePrecisionQTE()
	{
		GameObject go = Inactive(new GameObject("MultiplePrecisionQTE"));
		LWMultiplePrecisionQTE qte = go.AddComponent<LWMultiplePrecisionQTE>();
		qte.precisionQtePrefab = Resources.Load("Combat/Prefabs/QTE/PrecisionQTE") as GameObject;
		qte.precisionQteScale = 1f;
		return go;
	}

	// The charge QTE: each tap fills the charge, which drains meanwhile; full before the time runs out succeeds.
	[PrefabBuilder("Combat/Prefabs/QTE/ChargeQTE")]
	static GameObject ChargeQTE()
	{
		GameObject go = Widget("ChargeQTE");
		go.AddComponent<LWGameButton>().buttonIcon = Add<UISprite>(go, "Icon");
		LWChargeQTE qte = go.AddComponent<LWChargeQTE>();
		qte.chargeSprite = Add<UIFilledSprite>(go, "Charge");
		qte.time = Add<RingFilled>(go, "Time");
		Render(qte.time.gameObject);
		qte.unchargeSpeed = 0.3f;
		Feedback(go, out qte.resultFeedbackPrefab, out qte.resultFeedbackSpawnPoint);
		return go;
	}

	// The swipe QTE: an arrow to drag along its direction before its time runs out.
	[PrefabBuilder("Combat/Prefabs/QTE/SwipeQTE")]
	static GameObject SwipeQTE()
	{
		GameObject go = Inactive(new GameObject("SwipeQTE"));
		LWSwipeQTECombatGraphics graphics = go.AddComponent<LWSwipeQTECombatGraphics>();
		graphics.arrow = Node(go, "Arrow").transform;
		Add<UISprite>(graphics.arrow, "RotationRoot/Background");
		graphics.arrowForeground = Add<UIFilledSprite>(graphics.arrow, "RotationRoot/Foreground");
		graphics.movingArrow = Node(graphics.arrow, "RotationRoot/MovingArrowRoot").transform;
		graphics.movingArrowSprite = Add<UISprite>(graphics.movingArrow, "GraphicsRoot/Background2");
		graphics.movingArrowEndOffset = 100f;
		graphics.movingArrowVisibleStartOffset = 10f;
		graphics.movingArrowVisibleEndOffset = 90f;
		graphics.movingArrowCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		Feedback(go, out graphics.resultFeedbackPrefab, out graphics.resultFeedbackSpawnPoint);
		GameObject button = Button(go.transform, "SwipeButton", null);
		button.AddComponent<LWSwipeQTEButton>().dragTarget = Node(button, "DragTarget").transform;
		go.AddComponent<LWSwipeQTE>();
		return go;
	}

	// The precision and swipe QTE: wait for the ring to close, then swipe along the arrow.
	[PrefabBuilder("Combat/Prefabs/QTE/PrecisionSwipeQTE")]
	static GameObject PrecisionSwipeQTE()
	{
		GameObject go = Widget("PrecisionSwipeQTE");
		LWPrecisionSwipeQTECombatGraphics graphics = go.AddComponent<LWPrecisionSwipeQTECombatGraphics>();
		graphics.ring = Add<UISprite>(go, "Ring").transform;
		graphics.arrow = Add<UISprite>(go, "Arrow").transform;
		Feedback(go, out graphics.resultFeedbackPrefab, out graphics.resultFeedbackSpawnPoint);
		go.AddComponent<LWPrecisionSwipeQTE>().dragTarget = Node(go, "DragTarget").transform;
		return go;
	}

	// The curved swipe QTE: a drag around its centre, from its orientation, through its target angle.
	[PrefabBuilder("Combat/Prefabs/QTE/CurvedSwipeQTE")]
	static GameObject CurvedSwipeQTE()
	{
		GameObject go = Widget("CurvedSwipeQTE");
		Clips(go, 1f, "CurvedSwipeMain");
		go.AddComponent<UnscaledAnimationPlayer>();
		LWQTEGenericGraphics graphics = go.AddComponent<LWQTEGenericGraphics>();
		graphics.mainAnimation = "CurvedSwipeMain";
		Feedback(go, out graphics.resultFeedbackPrefab, out graphics.resultFeedbackSpawnPoint);
		go.AddComponent<LWCurvedSwipeQTE>();
		return go;
	}
}
