/*
 * Runs one inventory slot as a state machine. The states cover disabled, empty, in place, dragged
 * and returning, with variants for selection, fading, hover and drop hints. Each state is paired
 * with an appearance object, and entering a state applies that appearance to the slot's icon,
 * filler, highlight and dropInfo sprites. Input arrives through Unity messages (OnClick, OnDrag,
 * OnPress), is passed to the current state, and the state either acts or moves to another state by
 * throwing LWChangeStateException. Awake must build every state and attach its appearance before
 * the first transition, and ContentChanged must run after the content changes so the cached icon
 * fields stay current. Dragging moves the parent page's shared drag target, not the slot itself.
 */
using System;
using UnityEngine;


public abstract class InventorySlot : LWActorFSMGeneric<InventorySlot.InventorySlotState>
{
	/// <summary>
	/// Page that owns this slot; it receives forwarded clicks and presses, is told about selection,
	/// drag start, drop and drag end, and owns the dragTarget and horizontalDragLimit used while
	/// dragging.
	/// </summary>
	public BaseInventoryPage parent;
	public UISprite icon;
	public UISprite filler;
	public UISprite highlight;
	public UISprite dropInfo;

	/// <summary>
	/// One instance of each state is created in Awake and reused for the slot's lifetime;
	/// transitions always target these cached objects.
	/// </summary>
	protected DisabledState disabledState;
	protected EmptyDeemphasizedState emptyDeemphasizedState;
	protected EmptyCanDropInfoState emptyCanDropInfoState;
	protected EmptyCannotDropInfoState emptyCannotDropInfoState;

	protected InPlaceDeemphasizedState inPlaceDeemphasizedState;
	protected InPlaceFadedState inPlaceFadedState;
	protected InPlaceSelectedState inPlaceSelectedState;
	protected InPlaceDeemphasizedHoverState inPlaceDeemphasizedHoverState;
	protected InPlaceFadedHoverState inPlaceFadedHoverState;
	protected InPlaceCanDropInfoState inPlaceCanDropInfoState;
	protected InPlaceCannotDropInfoState inPlaceCannotDropInfoState;

	/// <summary>
	/// Dragged and returning both move the parent's dragTarget rather than this slot's own sprites.
	/// </summary>
	protected DraggedState draggedState;
	protected ReturningState returningState;

	/// <summary>
	/// Both flags start false, so a slot neither drags nor selects until SetDraggable or
	/// SetSelectable is called.
	/// </summary>
	private bool isDraggable;
	private bool isSelectable;
	/// <summary>
	/// When false, the disabled and returning states leave myCollider untouched.
	/// </summary>
	private bool useCollider = false;

	/// <summary>
	/// Captured in Awake and only switched on or off when useCollider is set.
	/// </summary>
	private Collider myCollider;
	/// <summary>
	/// Filler values are captured once in Awake from the sprite's scene setup; the glow scale is
	/// currently the same as the default scale.
	/// </summary>
	private Vector3 fillerGlowScale;
	private Vector3 fillerDefaultScale;
	private string fillerGlowSpriteName;
	private string fillerDefaultSpriteName;
	/// <summary>
	/// Icon atlases, sprite names and scales are filled from the current item by
	/// InventorySlotState.ContentChanged and reset when the slot is empty; appearances read them
	/// when applied.
	/// </summary>
	private UIAtlas iconDesaturatedAtlas;
	private UIAtlas iconDesaturatedChestAtlas;
	private UIAtlas iconDefaultAtlas;
	private UIAtlas iconDefaultChestAtlas;
	private UIAtlas iconPressedAtlas;
	/// <summary>
	/// Glow and default icon scales are both derived from the item's pixel size times
	/// GetIconScaleFactor, so they differ only if the sprite names differ.
	/// </summary>
	private Vector3 iconGlowScale;
	private Vector3 iconDefaultScale;
	private string iconGlowSpriteName;
	private string iconDefaultSpriteName;

	// API
	public abstract LWItem GetContent();
	/// <summary>
	/// Implementations are expected to call the current state's ContentChanged after changing
	/// content so the cached icon fields and appearance follow.
	/// </summary>
	public abstract LWItem RemoveContent();
	public abstract void SetContent(LWItem item);

	public abstract bool CanAcceptDrop(LWItem droppedItem);
	public abstract LWItem GetDropRemainder(LWItem droppedItem); // leftover items that cannot be put back into this inventory after a successful drop
	public abstract bool IsAllowedRemainder(LWItem item); // a check if the item would be allowed as a remainder of this inventory
	/// <summary>
	/// Abstract drop rules are used by the parent page, which decides where a dragged item goes.
	/// </summary>
	public abstract bool CanBeEmpty();
	public abstract LWItem Drop(LWItem droppedItem); // returns the remainder of this item that did not fit in this container

	/// <summary>
	/// GetIconScaleFactor converts sprite pixel size to icon scale in ContentChanged; the two
	/// dragged factors scale the drag target's icon and filler in ActivateDragTarget.
	/// </summary>
	protected abstract float GetIconScaleFactor();
	protected abstract float GetIconDraggedScaleFactor();
	protected abstract float GetFillerDraggedScaleFactor();
	// end of API

	public Vector3 FillerGlowScale
	{
		// Read-only accessors expose the cached sprite setup so other code can copy the slot's
		// look.
		get { return this.fillerGlowScale; }
	}

	public Vector3 FillerDefaultScale
	{
		get { return this.fillerDefaultScale; }
	}

	public string FillerGlowSpriteName
	{
		get { return this.fillerGlowSpriteName; }
	}

	public string FillerDefaultSpriteName
	{
		get { return this.fillerDefaultSpriteName; }
	}

	public UIAtlas IconDesaturatedAtlas
	{
		get { return this.iconDesaturatedAtlas; }
	}

	public UIAtlas IconDesaturatedChestAtlas
	{
		get { return this.iconDesaturatedChestAtlas; }
	}

	public UIAtlas IconDefaultAtlas
	{
		get { return this.iconDefaultAtlas; }
	}

	public UIAtlas IconPressedAtlas
	{
		get { return this.iconPressedAtlas; }
	}

	public UIAtlas IconDefaultChestAtlas
	{
		get { return this.iconDefaultChestAtlas; }
	}

	public Vector3 IconGlowScale
	{
		get { return this.iconGlowScale; }
	}

	public Vector3 IconDefaultScale
	{
		get { return this.iconDefaultScale; }
	}

	public string IconGlowSpriteName
	{
		get { return this.iconGlowSpriteName; }
	}

	public string IconDefaultSpriteName
	{
		get { return this.iconDefaultSpriteName; }
	}

	// Properties
	public bool IsEnabled
	{
		// Any state other than DisabledState counts as enabled, including dragged and returning.
		get { return !(currentState is DisabledState); }
	}

	public bool IsSelected
	{
		get { return currentState is InPlaceSelectedState; }
	}

	/// <summary>
	/// Uses an is test, so this is also true in InPlaceFadedHoverState and
	/// InPlaceDeemphasizedHoverState because both derive from InPlaceFadedState.
	/// </summary>
	public bool IsFaded
	{
		get { return currentState is InPlaceFadedState; }
	}

	/// <summary>
	/// True in the empty or in-place variants of can-drop and cannot-drop.
	/// </summary>
	public bool IsShowingDropInfo
	{
		get { return (currentState is EmptyCanDropInfoState) ||
					 (currentState is EmptyCannotDropInfoState) ||
					  (currentState is InPlaceCanDropInfoState) ||
					   (currentState is InPlaceCannotDropInfoState); }
	}

	/// <summary>
	/// Through IsFaded this also includes both hover states.
	/// </summary>
	public bool IsEmphasized
	{
		get { return IsSelected || IsFaded || IsShowingDropInfo; }
	}

	/// <summary>
	/// Asks the subclass each time instead of looking at the state, so it stays correct even before
	/// ContentChanged has run.
	/// </summary>
	public bool IsEmpty
	{
		get { return GetContent() == null; }
	}

	/// <summary>
	/// False while returning, even though the drag target is still visible then.
	/// </summary>
	public bool IsDragged
	{
		get { return currentState is DraggedState; }
	}

	// Methods
	public void SetDraggable(bool setDraggable)
	{
		this.isDraggable = setDraggable;
	}

	public void SetSelectable(bool setSelectable)
	{
		this.isSelectable = setSelectable;
	}

	/// <summary>
	/// Must be set before the slot enters disabled or returning to take effect on those
	/// transitions.
	/// </summary>
	public void UseCollider(bool setUseCollider)
	{
		this.useCollider = setUseCollider;
	}

	/// <summary>
	/// The drag target belongs to the parent, so deactivating it hides it for every slot on that
	/// page.
	/// </summary>
	public void DeactivateDragTarget()
	{
		parent.dragTarget.gameObject.SetActive(false);
	}

	// Unity callbacks
	protected void Awake()
	{
		// Settings are read once per slot; a missing depth key gives icon depth 0.
		var settings = LWApplication.GetInstance().Settings;

		// Get parameters from settings
		myCollider = collider;

		// Filler defaults come from the sprite as laid out in the scene, so the prefab decides the
		// unselected look.
		fillerDefaultScale = filler.transform.localScale;
		fillerDefaultSpriteName = filler.spriteName;
		// The glow filler sprite name is the default name plus a suffix, e.g. "frame" gives
		// "frame_pressed"; that sprite must exist in the filler's atlas for the selected look.
		fillerGlowSpriteName = string.Format("{0}_pressed", fillerDefaultSpriteName);
		fillerGlowScale = fillerDefaultScale;

		icon.depth = settings.GetInt("Book/Inventory/Icon/Depth", 0);
		// End of init from the settings

		disabledState = new DisabledState(this);
		// Each appearance comes from a virtual factory so subclasses can change one state's look
		// without touching the state logic.
		disabledState.SetAppearance(GetDisabledAppearance());

		emptyDeemphasizedState = new EmptyDeemphasizedState(this);
		emptyDeemphasizedState.SetAppearance(GetEmptyDeemphasizedAppearance());

		emptyCanDropInfoState = new EmptyCanDropInfoState(this);
		emptyCanDropInfoState.SetAppearance(GetEmptyCanDropInfoAppearance());

		emptyCannotDropInfoState = new EmptyCannotDropInfoState(this);
		emptyCannotDropInfoState.SetAppearance(GetEmptyCannotDropInfoAppearance());

		inPlaceDeemphasizedState = new InPlaceDeemphasizedState(this);
		inPlaceDeemphasizedState.SetAppearance(GetInPlaceDeemphasizedAppearance());

		inPlaceFadedState = new InPlaceFadedState(this);
		inPlaceFadedState.SetAppearance(GetInPlaceFadedAppearance());

		inPlaceDeemphasizedHoverState = new InPlaceDeemphasizedHoverState(this);
		inPlaceDeemphasizedHoverState.SetAppearance(GetInPlaceDeemphasizedHoverAppearance());

		inPlaceFadedHoverState = new InPlaceFadedHoverState(this);
		inPlaceFadedHoverState.SetAppearance(GetInPlaceFadedHoverAppearance());

		inPlaceSelectedState = new InPlaceSelectedState(this);
		inPlaceSelectedState.SetAppearance(GetInPlaceSelectedAppearance());

		inPlaceCanDropInfoState = new InPlaceCanDropInfoState(this);
		inPlaceCanDropInfoState.SetAppearance(GetInPlaceCanDropInfoAppearance());

		inPlaceCannotDropInfoState = new InPlaceCannotDropInfoState(this);
		inPlaceCannotDropInfoState.SetAppearance(GetInPlaceCannotDropInfoAppearance());

		draggedState = new DraggedState(this);
		draggedState.SetAppearance(GetDraggedAppearance());

		returningState = new ReturningState(this);
		returningState.SetAppearance(GetReturningAppearance());

		// Must come after every SetAppearance call, because entering a state calls
		// appearance.OnEnterState and a missing appearance would throw. Every slot starts disabled
		// until Enable is called.
		InitialTransition(disabledState);
	}

	/// <summary>
	/// The plain base appearance hides the icon, filler, highlight and drop info (alpha 0, null
	/// atlas), so disabled, empty-deemphasized and empty-cannot-drop slots show nothing by default.
	/// </summary>
	protected virtual InventorySlotAppearance GetDisabledAppearance()
	{
		return new InventorySlotAppearance(this);
	}

	protected virtual InventorySlotAppearance GetEmptyDeemphasizedAppearance()
	{
		return new InventorySlotAppearance(this);
	}

	protected virtual InventorySlotAppearance GetEmptyCanDropInfoAppearance()
	{
		return new EmptyCanDropInfoAppearance(this);
	}

	protected virtual InventorySlotAppearance GetEmptyCannotDropInfoAppearance()
	{
		return new InventorySlotAppearance(this);
	}


	protected virtual InventorySlotAppearance GetInPlaceDeemphasizedAppearance()
	{
		return new InPlaceDeemphasizedAppearance(this);
	}

	protected virtual InventorySlotAppearance GetInPlaceFadedAppearance()
	{
		return new InPlaceFadedAppearance(this);
	}

	protected virtual InventorySlotAppearance GetInPlaceDeemphasizedHoverAppearance()
	{
		return new InPlaceDeemphasizedHoverAppearance(this);
	}

	protected virtual InventorySlotAppearance GetInPlaceFadedHoverAppearance()
	{
		return new InPlaceFadedHoverAppearance(this);
	}

	protected virtual InventorySlotAppearance GetInPlaceSelectedAppearance()
	{
		return new InPlaceSelectedAppearance(this);
	}

	protected virtual InventorySlotAppearance GetInPlaceCanDropInfoAppearance()
	{
		return new InPlaceCanDropInfoAppearance(this);
	}

	protected virtual InventorySlotAppearance GetInPlaceCannotDropInfoAppearance()
	{
		return new InPlaceCannotDropInfoAppearance(this);
	}

	protected virtual InventorySlotAppearance GetDraggedAppearance()
	{
		return new DraggedAppearance(this);
	}

	protected virtual InventorySlotAppearance GetReturningAppearance()
	{
		return new ReturningAppearance(this);
	}

	// Helper properties
	protected PlayerState PlayerState
	{
		// Looks up the application's current player state on every access instead of caching it.
		[System.Diagnostics.DebuggerStepThrough]
		get { return LWApplication.GetInstance().CurrentPlayerState; }
	}

	protected LWEquipment Equipment
	{
		[System.Diagnostics.DebuggerStepThrough]
		get { return PlayerState.Equipment; }
	}

	// Event handlers
	void OnClick()
	{
		// Each input handler passes the event to whatever state is current through OnEvent, so the
		// state alone decides the reaction.
		OnEvent(delegate(InventorySlotState s) { s.OnClick(); });
	}

	void OnDrag(Vector2 delta)
	{
		OnEvent(delegate(InventorySlotState s) { s.OnDrag(delta); });
	}

	/// <summary>
	/// The press is always forwarded to the parent first, with RequireReceiver, so Unity reports an
	/// error if the parent has no OnPress handler; only then does the state see it.
	/// </summary>
	void OnPress(bool isPressed)
	{
		parent.SendMessage("OnPress", isPressed, SendMessageOptions.RequireReceiver);
		OnEvent(delegate(InventorySlotState s) { s.OnPress(isPressed); });
	}

	/// <summary>
	/// Sets up the shared drag target to look like this slot's selected icon and places it under
	/// the pointer; initialDelta is already in world units.
	/// </summary>
	void ActivateDragTarget(Vector3 initialDelta)
	{
		// The dragged scale factors let the floating copy be larger or smaller than the slot.
		var target = parent.dragTarget;

		target.icon.atlas = iconPressedAtlas;
		target.icon.spriteName = iconGlowSpriteName;
		target.icon.transform.localScale = iconGlowScale * GetIconDraggedScaleFactor();

		target.filler.transform.localScale = fillerDefaultScale * GetFillerDraggedScaleFactor();
		target.highlight.transform.localScale = highlight.transform.localScale;

		// Example: icon at (1, 2, 0), delta (0.1, -0.05, 0) and target z 5 place the target at
		// (1.1, 1.95, 5); keeping the target's own z holds its depth layer.
		var t = parent.dragTarget.transform;
		var currentIconPosition = icon.transform.position + initialDelta;
		currentIconPosition.z = t.position.z;
		t.position = currentIconPosition;

		// Activation comes last, after position and look are set, so the target never appears with
		// the previous slot's sprite or position.
		t.gameObject.SetActive(true);
	}

	/// <summary>
	/// Base state: defines every event a slot can receive, forwards clicks to the parent, and logs
	/// (but ignores) events the current state does not support.
	/// </summary>
	public class InventorySlotState : LWActorState
	{
		/// <summary>
		/// Static, so one flag is shared by all slots: it suppresses the next hover sound once and
		/// is cleared by InPlaceDeemphasizedState.OnHover.
		/// </summary>
		public static bool inhibitNextOnClickSound;
		protected InventorySlot owner;
		/// <summary>
		/// Stays null until Awake calls SetAppearance; OnEnter and OnExit need it set.
		/// </summary>
		protected InventorySlotAppearance appearance = null;

		public InventorySlotState(InventorySlot owner)
		{
			this.owner = owner;
			this.appearance = null;
		}

		public void SetAppearance(InventorySlotAppearance appearance)
		{
			this.appearance = appearance;
		}

		public override void OnEnter()
		{
			appearance.OnEnterState();
		}

		/// <summary>
		/// Default click behaviour: notify the parent without requiring a receiver.
		/// </summary>
		public virtual void OnClick()
		{
			owner.parent.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		public virtual void OnPress(bool isPressed)
		{
			//n/a
		}

		public virtual void OnDrag(Vector2 delta)
		{
			//n/a
		}

		public virtual void OnHover(bool isOver)
		{
			//n/a
		}

		/// <summary>
		/// Any state other than disabled moves to disabledState; in disabled the call does nothing.
		/// </summary>
		public virtual void Disable()
		{
			if (!(this is DisabledState))
			{
				throw new LWChangeStateException(owner.disabledState);
			}
		}

		/// <summary>
		/// Refreshes the icon cache from the current item; subclasses call this first and then
		/// decide whether the new content requires a state change.
		/// </summary>
		public virtual void ContentChanged()
		{
			LWItem content = owner.GetContent();

			if (content != null)
			{
				// common appearance logic: set the atlases and icon name
				owner.iconDefaultAtlas = content.IconAtlasBlotAlpha;
				// Each visual variant (blot alpha, chest, desaturated, pressed) gets its own
				// atlas, but all are looked up with the same sprite name.
				owner.iconDefaultChestAtlas = content.IconAtlasChest;
				owner.iconDesaturatedAtlas = content.IconAtlasDesaturated;
				owner.iconDesaturatedChestAtlas = content.IconAtlasDesaturatedChest;
				owner.iconPressedAtlas = content.IconAtlasPressed;

				// Glow and default use the same sprite name; only the atlas differs between normal
				// and pressed icons.
				owner.iconDefaultSpriteName = content.IconName;
				owner.iconGlowSpriteName = content.IconName;

				// Scale is measured in content.IconAtlas, not the displayed atlas; e.g. a 64 by 64
				// pixel sprite with a factor of 0.5 gives 32 by 32 in x and y.
				owner.iconDefaultScale = content.IconAtlas.GetPixelSize(owner.iconDefaultSpriteName, false) * owner.GetIconScaleFactor();
				owner.iconGlowScale = content.IconAtlas.GetPixelSize(owner.iconGlowSpriteName, false) * owner.GetIconScaleFactor();
			}
			else
			{
				// With no item, atlases are cleared and scales reset to one so no stale icon
				// remains.
				owner.iconDefaultAtlas = null;
				owner.iconDefaultChestAtlas = null;
				owner.iconDesaturatedAtlas = null;
				owner.iconDesaturatedChestAtlas = null;
				owner.iconPressedAtlas = null;
				owner.iconDefaultSpriteName = string.Empty;
				owner.iconGlowSpriteName = string.Empty;
				owner.iconDefaultScale = Vector3.one;
				owner.iconGlowScale = Vector3.one;
			}
		}


		// illegal calls
		public virtual void Enable()
		{
			// These events are only valid in some states; here they log an exception and leave the
			// state unchanged instead of throwing.
			Log.LogException(new Exception(String.Format("Invalid event Drag() received in state {0}", GetType().ToString())));
		}

		public virtual void StopDrag(bool returnImmediately)
		{
			Log.LogException(new Exception(String.Format("Invalid event StopDrag() received in state {0}", GetType().ToString())));
		}

		public virtual void Deemphasize()
		{
			Log.LogException(new Exception(String.Format("Invalid event Deemphasize() received in state {0}", GetType().ToString())));
		}

		public virtual void Fade()
		{
			Log.LogException(new Exception(String.Format("{0}: Invalid event Fade() received in state {1}", owner.name, GetType().ToString())));
		}

		public virtual void ShowCanDropInfo()
		{
			Log.LogException(new Exception(String.Format("Invalid event ShowCanDropInfo() received in state {0}", GetType().ToString())));
		}

		public virtual void ShowCannotDropInfo()
		{
			Log.LogException(new Exception(String.Format("Invalid event ShowCannotDropInfo() received in state {0}", GetType().ToString())));
		}

		public virtual void Select()
		{
			Log.LogException(new Exception(String.Format("Invalid event Select() received in state {0}", GetType().ToString())));
		}

		/// <summary>
		/// Lets the appearance undo anything before the next state's appearance is applied.
		/// </summary>
		public override void OnExit()
		{
			appearance.OnExitState();
		}
	}

	/// <summary>
	/// Maps a state to sprite settings: subclasses override the Get methods and the Set methods
	/// push those values onto the slot's sprites.
	/// </summary>
	public class InventorySlotAppearance
	{
		/// <summary>
		/// Slot whose sprites this appearance writes to.
		/// </summary>
		protected InventorySlot wu;

		public InventorySlotAppearance(InventorySlot owner)
		{
			this.wu = owner;
		}

		/// <summary>
		/// Keeps the sprite's tint and replaces only its alpha, so colours set in the scene survive
		/// state changes.
		/// </summary>
		protected static Color ChangeAlpha(Color c, float a)
		{
			return new Color(c.r, c.g, c.b, a);
		}

		/// <summary>
		/// A full refresh on state entry sets drop info, highlight, filler and icon, so every state
		/// fully defines the slot's look.
		/// </summary>
		public virtual void OnEnterState()
		{
			SetDropInfo();
			SetHighlight();
			SetFiller();
			SetIcon();
		}

		/// <summary>
		/// Content changes only affect the icon, so only the icon is re-applied.
		/// </summary>
		public virtual void OnContentChanged()
		{
			SetIcon();
		}

		public virtual void OnExitState()
		{
		}

		/// <summary>
		/// The Set methods are public so states can refresh one part of the look without a full
		/// re-entry.
		/// </summary>
		public void SetDropInfo()
		{
			wu.dropInfo.color = ChangeAlpha(wu.dropInfo.color, GetDropInfoAlpha());
		}

		public void SetHighlight()
		{
			wu.highlight.color = ChangeAlpha(wu.highlight.color, GetHighlightAlpha());
		}

		/// <summary>
		/// Sprite name, alpha and scale are written together so the filler never mixes two states'
		/// values.
		/// </summary>
		public void SetFiller()
		{
			wu.filler.spriteName = GetFillerSpriteName();
			wu.filler.color = ChangeAlpha(wu.filler.color, GetFillerAlpha());
			wu.filler.transform.localScale = GetFillerLocalScale();
		}

		/// <summary>
		/// Atlas is set before sprite name so the name is resolved in the new atlas.
		/// </summary>
		public void SetIcon()
		{
			wu.icon.atlas = GetIconAtlas();
			wu.icon.spriteName = GetIconSpriteName();
			wu.icon.color = ChangeAlpha(wu.icon.color, GetIconAlpha());
			wu.icon.transform.localScale = GetIconLocalScale();
		}

		/// <summary>
		/// Defaults: everything transparent, no atlas, empty names and unit scale; a subclass
		/// overrides only what its state shows.
		/// </summary>
		protected virtual float GetDropInfoAlpha() {
			return 0f;
		}

		protected virtual float GetHighlightAlpha() {
			return 0f;
		}

		protected virtual string GetFillerSpriteName() {
			return string.Empty;
		}

		protected virtual float GetFillerAlpha() {
			return 0f;
		}

		protected virtual Vector3 GetFillerLocalScale() {
			return Vector3.one;
		}

		protected virtual UIAtlas GetIconAtlas() {
			return null;
		}

		protected virtual string GetIconSpriteName() {
			return string.Empty;
		}

		protected virtual float GetIconAlpha() {
			return 0f;
		}

		protected virtual Vector3 GetIconLocalScale() {
			return Vector3.one;
		}

	}

	/// <summary>
	/// Starting state: ignores input and, if useCollider is set, turns the collider off so the slot
	/// cannot be hit.
	/// </summary>
	public class DisabledState : InventorySlotState
	{
		public DisabledState(InventorySlot owner) : base(owner) {}

		/// <summary>
		/// The base OnEnter applies the appearance first, then the collider is turned off.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			if (owner.useCollider) {
				owner.myCollider.enabled = false;
			}
		}

		/// <summary>
		/// Re-enables the collider on any exit, so every path out of disabled restores hit testing.
		/// </summary>
		public override void OnExit()
		{
			base.OnExit();
			if (owner.useCollider) {
				owner.myCollider.enabled = true;
			}
		}

		/// <summary>
		/// Enabling picks the in-place or empty resting state from whether the slot currently holds
		/// an item.
		/// </summary>
		public override void Enable()
		{
			if (owner.GetContent() != null)
				throw new LWChangeStateException(owner.inPlaceDeemphasizedState);
			else
				throw new LWChangeStateException(owner.emptyDeemphasizedState);
		}
	}

	/// <summary>
	/// Shared base for the three empty states; it routes emphasis events to the matching empty
	/// variant.
	/// </summary>
	public class EmptyState : InventorySlotState
	{
		public EmptyState(InventorySlot owner) : base(owner) {}

		/// <summary>
		/// Icon fields are cleared before base.OnEnter so the appearance applied next reads the
		/// empty values.
		/// </summary>
		public override void OnEnter()
		{
			owner.iconDefaultAtlas = null;
			owner.iconDesaturatedAtlas = null;
			owner.iconDefaultSpriteName = string.Empty;
			owner.iconGlowSpriteName = string.Empty;
			owner.iconDefaultScale = Vector3.one;
			owner.iconGlowScale = Vector3.one;

			base.OnEnter();
		}

		/// <summary>
		/// Each show request moves to the empty variant of the same kind; Fade and Select stay
		/// invalid here and only log.
		/// </summary>
		public override void Deemphasize()
		{
			throw new LWChangeStateException(owner.emptyDeemphasizedState);
		}

		public override void ShowCanDropInfo()
		{
			throw new LWChangeStateException(owner.emptyCanDropInfoState);
		}

		public override void ShowCannotDropInfo()
		{
			throw new LWChangeStateException(owner.emptyCannotDropInfoState);
		}
	}

	public class EmptyDeemphasizedState : EmptyState
	{
		public EmptyDeemphasizedState(InventorySlot owner) : base(owner) {}

		public override void Deemphasize()
		{
			// already deemphasized, do nothing
		}

		/// <summary>
		/// When an item arrives, the slot moves to the in-place state with the same emphasis.
		/// </summary>
		public override void ContentChanged()
		{
			base.ContentChanged();
			if (owner.GetContent() != null)
			{
				throw new LWChangeStateException(owner.inPlaceDeemphasizedState);
			}
		}
	}

	public class EmptyCanDropInfoState : EmptyState
	{
		public EmptyCanDropInfoState(InventorySlot owner) : base(owner) {}

		public override void ShowCanDropInfo()
		{
			// already showing the info, do nothing
		}

		/// <summary>
		/// An item arriving while the can-drop hint shows keeps that hint in the in-place form.
		/// </summary>
		public override void ContentChanged()
		{
			base.ContentChanged();
			if (owner.GetContent() != null)
			{
				throw new LWChangeStateException(owner.inPlaceCanDropInfoState);
			}
		}
	}

	/// <summary>
	/// Shows the drop hint at full alpha over a half-transparent default filler; the icon stays
	/// hidden.
	/// </summary>
	public class EmptyCanDropInfoAppearance : InventorySlotAppearance
	{
		public EmptyCanDropInfoAppearance(InventorySlot owner) : base(owner) {}

		protected override float GetDropInfoAlpha() {
			return 1f;
		}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 0.5f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}
	}

	/// <summary>
	/// Same pattern as the can-drop variant, but for the cannot-drop hint.
	/// </summary>
	public class EmptyCannotDropInfoState : EmptyState
	{
		public EmptyCannotDropInfoState(InventorySlot owner) : base(owner) {}

		public override void ShowCannotDropInfo()
		{
			// already showing these info, do nothing
		}

		public override void ContentChanged()
		{
			base.ContentChanged();
			if (owner.GetContent() != null)
			{
				throw new LWChangeStateException(owner.inPlaceCannotDropInfoState);
			}
		}
	}

	/// <summary>
	/// Shared base for slots holding an item: any emphasis request moves to the matching in-place
	/// state.
	/// </summary>
	public class InPlaceState : InventorySlotState
	{
		public InPlaceState(InventorySlot owner) : base(owner) {}

		public override void Deemphasize()
		{
			throw new LWChangeStateException(owner.inPlaceDeemphasizedState);
		}

		public override void Fade()
		{
			throw new LWChangeStateException(owner.inPlaceFadedState);
		}

		public override void ShowCanDropInfo()
		{
			throw new LWChangeStateException(owner.inPlaceCanDropInfoState);
		}

		public override void ShowCannotDropInfo()
		{
			throw new LWChangeStateException(owner.inPlaceCannotDropInfoState);
		}

		public override void Select()
		{
			throw new LWChangeStateException(owner.inPlaceSelectedState);
		}
	}

	/// <summary>
	/// Resting state for an occupied slot; click selects, drag starts dragging, hover may show the
	/// hover look.
	/// </summary>
	public class InPlaceDeemphasizedState : InPlaceState
	{
		public InPlaceDeemphasizedState(InventorySlot owner) : base(owner) {}

		/// <summary>
		/// With isSelectable the slot plays a sound and selects itself; otherwise the click goes to
		/// the parent as usual.
		/// </summary>
		public override void OnClick()
		{
			if (owner.isSelectable)
			{
				AudioManager.instance.PlaySound("sfx_paper_switch");
				Select();
			}
			else
			{
				base.OnClick();
			}
		}
		/// <summary>
		/// Nothing happens if the slot is not draggable. Otherwise initialDelta is stored before
		/// the transition because DraggedState.OnEnter reads it to place the drag target.
		/// </summary>
		public override void OnDrag(Vector2 delta)
		{
			if (owner.isDraggable)
			{
				AudioManager.instance.PlaySound("sfx_item_pick");
				owner.draggedState.initialDelta = delta;
				throw new LWChangeStateException(owner.draggedState);
			}
		}

		/// <summary>
		/// Hovering over an ItemContainerSlot that is not the parent's current bag shows the hover
		/// look; any other hover acts like a click.
		/// </summary>
		public override void OnHover(bool isOver)
		{
			if (isOver)
			{
				if (owner is ItemContainerSlot && !owner.parent.IsCurrentBag(owner as ItemContainerSlot))
				{
					// The hover sound is skipped once when the shared inhibit flag is set; the
					// flag is cleared either way so only one sound is suppressed.
					if (!InventorySlotState.inhibitNextOnClickSound)
					{
						AudioManager.instance.PlaySound("sfx_hover");
					}

					InventorySlotState.inhibitNextOnClickSound = false;

					throw new LWChangeStateException(owner.inPlaceDeemphasizedHoverState);
				}
				else
				{
					// A hover here runs the full OnClick logic, so on a selectable slot it selects
					// and plays the switch sound.
					OnClick();
				}
			}
		}

		/// <summary>
		/// New content only refreshes the icon; losing the content drops the slot to the empty
		/// resting state.
		/// </summary>
		public override void ContentChanged()
		{
			base.ContentChanged();

			if (owner.GetContent() != null)
			{
				appearance.OnContentChanged();
			}
			else
			{
				throw new LWChangeStateException(owner.emptyDeemphasizedState);
			}
		}

		public override void Deemphasize()
		{
			// already deemphasized, do nothing
		}
	}

	/// <summary>
	/// Normal look: full-alpha default filler and default icon, no highlight or drop hint.
	/// </summary>
	public class InPlaceDeemphasizedAppearance : InventorySlotAppearance
	{
		public InPlaceDeemphasizedAppearance(InventorySlot owner) : base(owner) {}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas() {
			return wu.iconDefaultAtlas;
		}

		protected override string GetIconSpriteName() {
			return wu.iconDefaultSpriteName;
		}

		protected override float GetIconAlpha() {
			return 1f;
		}

		protected override Vector3 GetIconLocalScale() {
			return wu.iconDefaultScale;
		}
	}

	/// <summary>
	/// Derives from InPlaceFadedState, so its click, drag, content-change and Fade behaviour are
	/// the faded ones and IsFaded is true here; only hover exit differs.
	/// </summary>
	public class InPlaceDeemphasizedHoverState : InPlaceFadedState
	{
		public InPlaceDeemphasizedHoverState(InventorySlot owner) : base(owner) {}

		/// <summary>
		/// Leaving the hover returns to the plain deemphasized state.
		/// </summary>
		public override void OnHover(bool isOver)
		{
			if (!isOver)
			{
				throw new LWChangeStateException(owner.inPlaceDeemphasizedState);
			}
		}
	}

	/// <summary>
	/// Currently the same values as the deemphasized appearance; it is a separate type so
	/// subclasses can change the hover look alone.
	/// </summary>
	public class InPlaceDeemphasizedHoverAppearance : InventorySlotAppearance
	{
		public InPlaceDeemphasizedHoverAppearance(InventorySlot owner) : base(owner) {}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas() {
			return wu.iconDefaultAtlas;
		}

		protected override string GetIconSpriteName() {
			return wu.iconDefaultSpriteName;
		}

		protected override float GetIconAlpha() {
			return 1f;
		}

		protected override Vector3 GetIconLocalScale() {
			return wu.iconDefaultScale;
		}
	}

	/// <summary>
	/// Occupied state that reports IsFaded; handles click, drag and content changes like the
	/// deemphasized state.
	/// </summary>
	public class InPlaceFadedState : InPlaceState
	{
		public InPlaceFadedState(InventorySlot owner) : base(owner) {}

		/// <summary>
		/// Same click logic as InPlaceDeemphasizedState: select if selectable, else forward to the
		/// parent.
		/// </summary>
		public override void OnClick()
		{
			if (owner.isSelectable)
			{
				AudioManager.instance.PlaySound("sfx_paper_switch");
				Select();
			}
			else
			{
				base.OnClick();
			}
		}
		public override void OnDrag(Vector2 delta)
		{
			if (owner.isDraggable)
			{
				AudioManager.instance.PlaySound("sfx_item_pick");
				owner.draggedState.initialDelta = delta;
				throw new LWChangeStateException(owner.draggedState);
			}
		}

		/// <summary>
		/// Any ItemContainerSlot shows the hover look here, whether or not it is the current bag,
		/// and no hover sound is played.
		/// </summary>
		public override void OnHover(bool isOver)
		{
			if (isOver)
			{
				if (owner is ItemContainerSlot)
				{
					throw new LWChangeStateException(owner.inPlaceFadedHoverState);
				}
				else
				{
					OnClick();
				}
			}
		}

		/// <summary>
		/// Losing content from a faded slot ends in emptyDeemphasizedState, so the fade is not
		/// kept.
		/// </summary>
		public override void ContentChanged()
		{
			base.ContentChanged();
			if (owner.GetContent() != null)
			{
				appearance.OnContentChanged();
			}
			else
			{
				throw new LWChangeStateException(owner.emptyDeemphasizedState);
			}
		}

		/// <summary>
		/// Throws with inPlaceFadedState instead of doing nothing; the hover states inherit this,
		/// so Fade from a hover state goes back to plain faded.
		/// </summary>
		public override void Fade()
		{
			throw new LWChangeStateException(owner.inPlaceFadedState);
		}
			
	}

	/// <summary>
	/// Uses the same values as the deemphasized look.
	/// </summary>
	public class InPlaceFadedAppearance : InventorySlotAppearance
	{
		public InPlaceFadedAppearance(InventorySlot owner) : base(owner) {}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas() {
			return wu.iconDefaultAtlas;
		}

		protected override string GetIconSpriteName() {
			return wu.iconDefaultSpriteName;
		}

		protected override float GetIconAlpha() {
			return 1f;
		}

		protected override Vector3 GetIconLocalScale() {
			return wu.iconDefaultScale;
		}
	}

	/// <summary>
	/// Hover variant of faded; leaving the hover restores the faded state.
	/// </summary>
	public class InPlaceFadedHoverState : InPlaceFadedState
	{
		public InPlaceFadedHoverState(InventorySlot owner) : base(owner) {}

		public override void OnHover(bool isOver)
		{
			if (!isOver)
			{
				throw new LWChangeStateException(owner.inPlaceFadedState);
			}
		}
	}

	/// <summary>
	/// Same values as the faded look; kept as its own type for overriding.
	/// </summary>
	public class InPlaceFadedHoverAppearance : InventorySlotAppearance
	{
		public InPlaceFadedHoverAppearance(InventorySlot owner) : base(owner) {}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas() {
			return wu.iconDefaultAtlas;
		}

		protected override string GetIconSpriteName() {
			return wu.iconDefaultSpriteName;
		}

		protected override float GetIconAlpha() {
			return 1f;
		}

		protected override Vector3 GetIconLocalScale() {
			return wu.iconDefaultScale;
		}
	}

	/// <summary>
	/// Selected occupied slot: a click opens the item info popup, and leaving the hover sends the
	/// parent a click.
	/// </summary>
	public class InPlaceSelectedState : InPlaceState
	{
		public InPlaceSelectedState(InventorySlot owner) : base(owner) {}

		/// <summary>
		/// The parent is told about the selection before the selected appearance is applied.
		/// </summary>
		public override void OnEnter()
		{
			owner.parent.SlotSelected(owner);
			base.OnEnter();
		}

		/// <summary>
		/// Losing content clears the selection look by moving to the empty resting state.
		/// </summary>
		public override void ContentChanged()
		{
			base.ContentChanged();
			if (owner.GetContent() != null)
			{
				appearance.OnContentChanged();
			}
			else
			{
				throw new LWChangeStateException(owner.emptyDeemphasizedState);
			}
		}

		/// <summary>
		/// A second click on a selected, selectable slot opens the info popup; a non-selectable
		/// slot forwards the click like other states.
		/// </summary>
		public override void OnClick()
		{
			if (owner.isSelectable)
			{
				// A new popup is instantiated from the parent's prefab on every such click and
				// placed at the bookstand's current center.
				var go = UnityEngine.Object.Instantiate(owner.parent.ItemInfoPopupPrefab) as GameObject;
				var itemInfoPopup = go.GetComponent<ItemInfoPopup>();
				go.transform.position = BookstandFsm.Instance.CurrentCenterPosition;
				itemInfoPopup.Initialize(owner.GetContent(), ItemInfoPopup.InfoType.OpenedFromInventory);

				// force-deselect this item when discard or use is clicked
				itemInfoPopup.OnDiscardItem = owner.parent.DiscardItemCallback;
				// Discard and use go through the parent's callbacks; the closed callback is
				// cleared so closing the popup triggers nothing extra.
				itemInfoPopup.OnHandleItem = owner.parent.HandleItemCallback;
				itemInfoPopup.OnItemInfoClosed = null;
				// Button visibility is asked of the parent for this slot instead of being decided
				// here.
				itemInfoPopup.ShowDiscardButton = owner.parent.CanDiscardSlot(owner);
				itemInfoPopup.ShowHandleButton = owner.parent.CanHandleSlot(owner);
			}
			else
			{
				base.OnClick();
			}
		}

		public override void OnDrag(Vector2 delta)
		{
			if (owner.isDraggable)
			{
				AudioManager.instance.PlaySound("sfx_item_pick");
				owner.draggedState.initialDelta = delta;
				throw new LWChangeStateException(owner.draggedState);
			}
		}

		/// <summary>
		/// Leaving a selected slot sends OnClick to the parent with Unity's default options, which
		/// require a receiver.
		/// </summary>
		public override void OnHover(bool isOver)
		{
			if (!isOver)
			{
				owner.parent.SendMessage("OnClick");
			}
		}

		public override void Select()
		{
			// already selected, do nothing
		}
	}

	/// <summary>
	/// Selected look: full highlight, glow filler sprite and scale, and the pressed icon atlas with
	/// the glow sprite.
	/// </summary>
	public class InPlaceSelectedAppearance : InventorySlotAppearance
	{
		public InPlaceSelectedAppearance(InventorySlot owner) : base(owner) {}

		protected override float GetHighlightAlpha() {
			return 1f;
		}
		protected override string GetFillerSpriteName() {
			return wu.fillerGlowSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerGlowScale;
		}

		protected override UIAtlas GetIconAtlas() {
			return wu.iconPressedAtlas;
		}

		protected override string GetIconSpriteName() {
			return wu.iconGlowSpriteName;
		}

		protected override float GetIconAlpha() {
			return 1f;
		}

		/// <summary>
		/// Enlarges the icon by 7 percent; e.g. a glow scale of 32 gives 34.24.
		/// </summary>
		protected override Vector3 GetIconLocalScale() {
			return wu.iconGlowScale * 1.070f;
		}
	}

	/// <summary>
	/// Occupied slot showing that the dragged item can drop here; content must stay present while
	/// shown.
	/// </summary>
	public class InPlaceCanDropInfoState : InPlaceState
	{
		public InPlaceCanDropInfoState(InventorySlot owner) : base(owner) {}

		public override void ContentChanged()
		{
			base.ContentChanged();
			if (owner.GetContent() != null)
			{
				appearance.OnContentChanged();
			}
			else
			{
				// Unlike the other in-place states, losing content here is treated as an error and
				// throws a plain exception, not a transition.
				throw new Exception(string.Format("Content cannot become null while in state InPlaceCanDropInfoState"));
			}
		}

		public override void ShowCanDropInfo()
		{
			// already showing can drop, do nothing
		}
	}

	/// <summary>
	/// Drop hint at full alpha, filler at half alpha, and a desaturated half-transparent icon.
	/// </summary>
	public class InPlaceCanDropInfoAppearance : InventorySlotAppearance
	{
		public InPlaceCanDropInfoAppearance(InventorySlot owner) : base(owner) {}

		protected override float GetDropInfoAlpha() {
			return 1f;
		}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 0.5f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas() {
			return wu.iconDesaturatedAtlas;
		}

		protected override string GetIconSpriteName() {
			return wu.iconDefaultSpriteName;
		}

		protected override float GetIconAlpha() {
			return 0.5f;
		}

		/// <summary>
		/// Shrinks the icon to 93 percent, e.g. 32 becomes 29.76.
		/// </summary>
		protected override Vector3 GetIconLocalScale() {
			return wu.iconDefaultScale * 0.93f;
		}
	}

	/// <summary>
	/// Occupied slot showing that the dragged item cannot drop here; losing content throws, as in
	/// the can-drop state.
	/// </summary>
	public class InPlaceCannotDropInfoState : InPlaceState
	{
		public InPlaceCannotDropInfoState(InventorySlot owner) : base(owner) {}

		public override void ContentChanged()
		{
			base.ContentChanged();
			if (owner.GetContent() != null)
			{
				appearance.OnContentChanged();
			}
			else
			{
				throw new Exception(string.Format("Content cannot become null while in state InPlaceCannotDropInfoState"));
			}
		}

		public override void ShowCannotDropInfo()
		{
			// already showing the info, do nothing
		}
	}

	/// <summary>
	/// No drop hint is shown; the desaturated half-alpha icon keeps its normal scale, unlike the
	/// can-drop look.
	/// </summary>
	public class InPlaceCannotDropInfoAppearance : InventorySlotAppearance
	{
		public InPlaceCannotDropInfoAppearance(InventorySlot owner) : base(owner) {}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas() {
			return wu.iconDesaturatedAtlas;
		}

		protected override string GetIconSpriteName() {
			return wu.iconDefaultSpriteName;
		}

		protected override float GetIconAlpha() {
			return 0.5f;
		}

		protected override Vector3 GetIconLocalScale() {
			return wu.iconDefaultScale;
		}
	}

	/// <summary>
	/// Active drag: the parent's drag target follows accumulated pointer movement with smoothing,
	/// and releasing the press performs the drop through the parent.
	/// </summary>
	public class DraggedState : InventorySlotState
	{
		/// <summary>
		/// Cached in OnEnter because the drag target belongs to the parent.
		/// </summary>
		private Transform dragTargetTr;
		/// <summary>
		/// Written by the in-place states just before they switch here; it holds the first drag
		/// delta in screen units.
		/// </summary>
		public Vector2 initialDelta;
		private readonly BookCameraController bookCameraController;
		/// <summary>
		/// Read from settings once at construction; with the default of 0 the SmoothDamp calls in
		/// OnUpdate give no smoothing delay.
		/// </summary>
		private readonly float dragSmoothTime;
		private float dragVelocityX;
		private float dragVelocityY;
		private Vector3 dragEndPosition;

		/// <summary>
		/// Settings and the camera controller instance are read when the state is built in Awake,
		/// so both must already exist then.
		/// </summary>
		public DraggedState(InventorySlot owner) : base(owner)
		{
			bookCameraController = BookCameraController.Instance;
			dragSmoothTime = LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/DragSmoothTime", 0f);
		}

		/// <summary>
		/// Converts a screen-space pixel delta into world units, then rotates it by the camera's z
		/// roll so drag direction matches the rotated view.
		/// </summary>
		static Vector3 ScreenToWorld(Vector3 delta, float cameraSize, float zRotation)
		{
			// k is world units per pixel; e.g. camera size 5 and screen height 1000 give k = 0.01,
			// so a (20, 10) delta becomes (0.2, 0.1) before rotation.
			var k = 2 * cameraSize / LWApplication.GetInstance().ScreenHeight;
			var worldDelta = delta * k;
			return RotateZ(worldDelta, zRotation);
		}

		/// <summary>
		/// Rotates only x and y by angle degrees counter-clockwise; z is left as is.
		/// </summary>
		static Vector3 RotateZ(Vector3 v, float angle)
		{
			// Zero skips the trig calls and returns the vector unchanged.
			if (angle != 0f)
			{
				angle = angle * Mathf.Deg2Rad;
				var s = Mathf.Sin(angle);
				var c = Mathf.Cos(angle);

				var originalX = v.x;
				var originalY = v.y;
				// Both lines use the saved original values; e.g. 90 degrees maps (1, 0) to (0, 1).
				v.x = c * originalX - s * originalY;
				v.y = c * originalY + s * originalX;
			}

			return v;
		}

		/// <summary>
		/// Starts the drag: applies the dragged look to the slot, shows the drag target under the
		/// pointer and notifies the parent.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			// Velocities are reset so smoothing from a previous drag does not carry over.
			dragTargetTr = owner.parent.dragTarget.transform;
			dragVelocityX = 0f;
			dragVelocityY = 0f;

			// The first drag delta is converted to world units so the target starts where the
			// pointer already is.
			owner.ActivateDragTarget(ScreenToWorld(initialDelta, bookCameraController.Size, bookCameraController.ZRotation));
			// initialize the drag target
			dragEndPosition = dragTargetTr.position;

			// The goal is set equal to the target's current position so nothing moves until more
			// drag events arrive; the parent is notified last, once the target is placed.
			owner.parent.SlotDraggedStart(owner);
		}

		/// <summary>
		/// Deltas accumulate into the goal position; OnUpdate moves the target toward it.
		/// </summary>
		public override void OnDrag(Vector2 delta)
		{
			// The camera size and roll are read on each event, so a camera change mid-drag affects
			// only later deltas.
			dragEndPosition += ScreenToWorld(delta, bookCameraController.Size, bookCameraController.ZRotation);
		}

		/// <summary>
		/// Only the release matters: it finds what lies under the drag target and lets the parent
		/// resolve the drop.
		/// </summary>
		public override void OnPress(bool isPressed)
		{
			if (!isPressed)
			{
				// The ray starts at the drag target's x and y but at the Scroll camera's z, and
				// points along that camera's forward axis.
				var cameraTr = bookCameraController.GetCameraByLayer("Scroll").transform;

				var rayOrigin = dragTargetTr.position;
				rayOrigin.z = cameraTr.position.z;
				var ray = new Ray(rayOrigin, cameraTr.forward);
				RaycastHit hit;
				// Only colliders on the Scroll layer can be hit.
				var layerMask = 1 << LayerMask.NameToLayer("Scroll");
				GameObject target = null;
				// With no hit, target stays null and the parent still gets PerformDrop, with no
				// drop target.
				if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
				{
					target = hit.collider.gameObject;
				}

				// Leaving this state is left to the parent, presumably via StopDrag; the release
				// itself causes no transition here.
				owner.parent.PerformDrop(owner, target);
			}
		}

		/// <summary>
		/// An immediate stop hides the target at once and picks a resting state from content;
		/// otherwise the target animates back in returningState.
		/// </summary>
		public override void StopDrag(bool returnImmediately)
		{
			// An immediate stop always ends deemphasized, even if the slot was selected before;
			// only the returning path checks selection.
			if (returnImmediately)
			{
				owner.DeactivateDragTarget();
				if (owner.GetContent() == null) {
					throw new LWChangeStateException(owner.emptyDeemphasizedState);
				}
				throw new LWChangeStateException(owner.inPlaceDeemphasizedState);
			}
			// Reached only when returnImmediately is false, since both branches above throw first.
			throw new LWChangeStateException(owner.returningState);
		}

		/// <summary>
		/// A dragged slot must keep its item; losing it throws.
		/// </summary>
		public override void ContentChanged()
		{
			base.ContentChanged();

			if (owner.GetContent() == null)
			{
				throw new Exception(string.Format("Content cannot become null while in state {0}", GetType().ToString()));
			}
		}

		/// <summary>
		/// Moves the drag target toward the goal each frame, x and y separately, then keeps it on
		/// the allowed side of the horizontal limit; z is not changed.
		/// </summary>
		public override void OnUpdate()
		{
			var currentDragPosition = dragTargetTr.position;

			// Velocities persist across frames in the fields, which SmoothDamp needs to ease
			// smoothly.
			currentDragPosition.x = Mathf.SmoothDamp(
				currentDragPosition.x, dragEndPosition.x,
				ref dragVelocityX,
				dragSmoothTime,
				Mathf.Infinity, Time.deltaTime);
			currentDragPosition.y = Mathf.SmoothDamp(
				currentDragPosition.y,
				dragEndPosition.y,
				ref dragVelocityY,
				dragSmoothTime,
				Mathf.Infinity,
				Time.deltaTime);

			// The offset from the limit is projected onto the limit's right axis, using only x and
			// y.
			var pos = currentDragPosition - owner.parent.horizontalDragLimit.position;
			var dot = Vector2.Dot(owner.parent.horizontalDragLimit.right, pos);
			// A negative projection means the target is behind the limit, so x is pinned to the
			// limit's x; e.g. limit at x 0 facing +x and target at -0.5 gives x 0. dragEndPosition
			// is not clamped, so the goal can stay past the limit.
			if (dot < 0)
			{
				currentDragPosition.x = owner.parent.horizontalDragLimit.position.x;
			}

			dragTargetTr.position = currentDragPosition;
		}
	}

	/// <summary>
	/// While dragging, the slot shows only a faint filler (alpha 0.3) and hides its icon, since the
	/// drag target carries the icon.
	/// </summary>
	public class DraggedAppearance : InventorySlotAppearance
	{
		public DraggedAppearance(InventorySlot owner) : base(owner) {}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 0.3f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}
	}

	/// <summary>
	/// Animates the drag target from where it was released back to the slot's icon, blocking page
	/// input meanwhile, then returns the slot to selected or deemphasized.
	/// </summary>
	public class ReturningState : InventorySlotState
	{
		/// <summary>
		/// Static count of slots in this state across all slots; it goes up in OnEnter and down in
		/// OnExit.
		/// </summary>
		public static int returningStateCount = 0;
		/// <summary>
		/// Both values come from settings once; the precision is how close to 1 progress must be
		/// before it snaps to finished.
		/// </summary>
		private readonly float returnSmoothTime;
		private readonly float returnPrecision;
		private Transform dragTargetTr;
		private float returningProgress;
		private float returningVelocity;
		private Vector3 returningStartPosition;
		private Vector3 returningEndPosition;

		/// <summary>
		/// Settings are read when Awake builds the state; missing keys give 0.
		/// </summary>
		public ReturningState(InventorySlot owner) : base(owner)
		{
			var settings = LWApplication.GetInstance().Settings;

			returnSmoothTime = settings.GetFloat("Book/Inventory/ReturnSmoothTime", 0f);
			returnPrecision = settings.GetFloat("Book/Inventory/ReturnPrecision", 0f);
		}

		/// <summary>
		/// The input bypass and collider changes here are undone in OnExit, so every entry must be
		/// followed by an exit.
		/// </summary>
		public override void OnEnter()
		{
			returningStateCount++;
			base.OnEnter();

			// Enabled for the whole return and disabled in OnExit.
			PageInputBypass.Instance.Enable();

			dragTargetTr = owner.parent.dragTarget.transform;
			// The collider is off while returning so the slot cannot be clicked mid-animation.
			if (owner.useCollider) {
				owner.myCollider.enabled = false;
			}

			// Start and end are fixed on entry; the end is the slot icon's position at that
			// moment, so later icon movement is not followed.
			returningProgress = 0f;
			returningVelocity = 0f;
			returningStartPosition = dragTargetTr.position;
			returningEndPosition = owner.icon.transform.position;
		}

		public override void ContentChanged()
		{
			base.ContentChanged();

			if (owner.GetContent() == null)
			{
				throw new Exception(String.Format("Content cannot become null while in state {0}", GetType().ToString()));
			}
		}

		/// <summary>
		/// Eases progress from 0 toward 1 and places the drag target along the line from the start
		/// to the end position.
		/// </summary>
		public override void OnUpdate()
		{
			returningProgress = Mathf.SmoothDamp(
				returningProgress, 1f,
				ref returningVelocity,
				returnSmoothTime,
				Mathf.Infinity,
				Time.deltaTime);

			// Snaps to exactly 1 once close enough; e.g. precision 0.01 and progress 0.995 give
			// 0.005 <= 0.01, so progress becomes 1. With precision 0 only an exact 1 finishes.
			if (1-returningProgress <= returnPrecision)
			{
				returningProgress = 1f;
			}

			// Only x and y are interpolated; the target keeps its own z.
			var currentPos = Vector3.Lerp(returningStartPosition, returningEndPosition, returningProgress);
			currentPos.z = dragTargetTr.position.z;
			dragTargetTr.position = currentPos;

			// The exact comparison works because the snap above sets exactly 1.
			if (returningProgress == 1f)
			{
				// The parent learns the drag has ended before the slot picks its resting state,
				// and the parent decides whether that state is selected.
				owner.parent.SlotDraggedEnd(owner);

				// Returns to the selected state only if the parent still lists this slot as
				// selected; otherwise it rests deemphasized.
				if (owner.parent.IsSelected(owner))
				{
					throw new LWChangeStateException(owner.inPlaceSelectedState);
				}
				throw new LWChangeStateException(owner.inPlaceDeemphasizedState);
			}
		}

		/// <summary>
		/// Undoes everything OnEnter set up: restores the collider, hides the shared drag target,
		/// releases the input bypass and decrements the count.
		/// </summary>
		public override void OnExit()
		{
			// deactivate the drag target
			base.OnExit();

			if (owner.useCollider) {
				owner.myCollider.enabled = true;
			}
			// Hiding the drag target here means every exit from returning hides it, whichever
			// state comes next.
			owner.DeactivateDragTarget();
			PageInputBypass.Instance.Disable();
			returningStateCount--;
		}
	}

	/// <summary>
	/// Same faint filler as dragging, so the slot keeps its look until the drag target arrives
	/// back.
	/// </summary>
	public class ReturningAppearance : InventorySlotAppearance
	{
		public ReturningAppearance(InventorySlot owner) : base(owner) {}

		protected override string GetFillerSpriteName() {
			return wu.fillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha() {
			return 0.3f;
		}

		protected override Vector3 GetFillerLocalScale() {
			return wu.fillerDefaultScale;
		}
	}
}
