/*
 * Builds a radial choice menu in which each shown option gets an option button and a paired
 * confirm button. Both are instantiated from prefabs on first use and cached per IconKey until
 * ResetMenu destroys them. Callers call ShowOption once per choice and then PositionOptions, which
 * spreads the shown options on a circle and honours any preferred direction. OptionSelected
 * reveals the matching confirm and locks the chosen option, and OptionConfirmed stops that
 * confirm's alpha tween. Sprites come from the configuration asset, and the IsOptionAvailable
 * callback greys out choices, either at creation time or again through RefreshButtons.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CircularMenuRoot : MonoBehaviour 
{
	public GameObject optionPrefab;
	public GameObject confirmPrefab;
    /// <summary>
    /// Must hold a CircularMenuConfiguration: every lookup casts it with "as", so any other asset
    /// yields null and the following GetConfiguration call throws.
    /// </summary>
    public ScriptableObject configuration;
    /// <summary>
    /// When left null every option is treated as available; when it returns false the option and
    /// its confirm get unselected sprites and a disabled look.
    /// </summary>
    public System.Func<StorySchema.Icon, bool> IsOptionAvailable;

    private CircularMenuConfirm _currentConfirm;
    private CircularMenuOption _currentOption;
    [SerializeField]
    public float _innerRadius = 100f;
	/// <summary>
	/// Options shown in the current round, in ShowOption order; PositionOptions rewrites it so that
	/// slot i is drawn at angles[i].
	/// </summary>
	private List<CircularMenuOption> _innerElements = new List<CircularMenuOption> ();
    /// <summary>
    /// Caches keyed by IconKey so repeated ShowOption or OptionSelected calls reuse one instance
    /// per type; entries live until ResetMenu.
    /// </summary>
    private Dictionary<StorySchema.IconKey, CircularMenuOption> _options = new Dictionary<StorySchema.IconKey, CircularMenuOption>();
    private Dictionary<StorySchema.IconKey, CircularMenuConfirm> _confirms = new Dictionary<StorySchema.IconKey, CircularMenuConfirm>();

	public void ResetMenu()
	{
		foreach (Transform child in transform.FindChild("ButtonsRoot"))
		{
			GameObject.Destroy(child.gameObject);
		}
		// Confirm instances are parented to the menu root rather than ButtonsRoot, so they are not
		// covered by the loop above and are destroyed through their own parent here.
		foreach (CircularMenuConfirm button in _confirms.Values)
		{
			GameObject.Destroy(button.transform.parent.gameObject);
		}
		_innerElements.Clear ();
		_currentConfirm = null;
		_currentOption = null;
		_options.Clear ();
		_confirms.Clear ();
	}
    
	public void EnableObjectsForQte()
	{
		// Only QteRoot is switched on; the objects hidden by DisableObjectsForQte stay hidden.
		transform.FindChild ("QteRoot").gameObject.SetActive (true);
	}

	public void DisableObjectsForQte()
	{
		transform.FindChild ("ButtonsRoot").gameObject.SetActive (false);
		transform.FindChild ("ConfirmBackgroundRoot").gameObject.SetActive (false);
		transform.FindChild ("ConfirmInnerRing").gameObject.SetActive (false);
		transform.FindChild ("SmallBurnRoot").gameObject.SetActive (false);
		transform.FindChild ("LargeBurnRoot").gameObject.SetActive (false);
		transform.FindChild ("ConfirmOuterRing").gameObject.SetActive (false);
	}

	public void SetQTEIcon (UIAtlas qteAtlas, string qteSprite, bool flipX)
	{
		UIFreeSprite iconSprite = transform.FindChild ("QteRoot/QteIcon").GetComponent<UIFreeSprite>();
		iconSprite.atlas = qteAtlas;
		iconSprite.spriteName = qteSprite;
		iconSprite.MakePixelPerfect();
		// The flip is applied after MakePixelPerfect, so the negated x scale is the last scale
		// written to the sprite.
		if(flipX)
		{
			Vector3 iconScale = iconSprite.transform.localScale;
			iconScale.x = (-1) * iconScale.x;
			iconSprite.transform.localScale = iconScale;
		}
		iconSprite.MarkAsChanged();
	}

	public void DisableObjectsForDamage()
	{
		transform.FindChild ("ButtonsRoot").gameObject.SetActive (false);
	}

	public void PositionOptions()
	{
        CircularMenuOption up = null;
        CircularMenuOption down = null;
        List<CircularMenuOption> unmanagedPositions = new List<CircularMenuOption>();
        List<CircularMenuOption> managedPositions = new List<CircularMenuOption>();
        // The count is captured before the loop empties every slot, because the angle offset below
        // is chosen from it.
        int count = _innerElements.Count;
        for(int i = 0; i < _innerElements.Count; ++i)
        {
            var o = _innerElements[i];
            switch(o.PreferredPosition)
            {
            case CircularMenuOptionConfiguration.PreferredPosition.Up:
                up = o;
                managedPositions.Add(o);
                _innerElements[i] = null;
                break;
            case CircularMenuOptionConfiguration.PreferredPosition.Left:
                managedPositions.Add(o);
                _innerElements[i] = null;
                break;
            case CircularMenuOptionConfiguration.PreferredPosition.Right:
                managedPositions.Add(o);
                _innerElements[i] = null;
                break;
            case CircularMenuOptionConfiguration.PreferredPosition.Down:
                down = o;
                managedPositions.Add(o);
                _innerElements[i] = null;
                break;
            default:
                unmanagedPositions.Add(o);
                _innerElements[i] = null;
                break;
            }
        }

		// Each slot gets an equal share of the circle, for example 72 degrees for five options;
		// with no options the arrays are empty and nothing is placed.
		float angleInterval = 360.0f / (float)_innerElements.Count;
		float[] angles = new float[_innerElements.Count];
		float angleOffset = 0;
        // Offsets rotate the ring so that an Up or Down option lands on an exact slot. With three
        // options the default gives 90, 210, 330 degrees, a top slot, but with a Down and no Up
        // option 30 gives 30, 150, 270, a bottom slot. With five options 18 yields a slot at 90,
        // while 54 yields one at 270. Counts of 1 or above 6 keep offset 0.
        switch (count)
        {
           case 2:
                if (down != null && up != null)
                    angleOffset = 90.0f;
                else
                    angleOffset = 0.0f;
                break;
            case 3:
                if (down != null && up == null)
                    angleOffset = 30.0f;
                else
                    angleOffset = 90.0f; //120 120 120
                break;
            case 4:
                angleOffset = 0.0f;
                break;
            case 5:
                if (down != null && up == null)
                    angleOffset = 54.0f;
                else
                    angleOffset = 18.0f;
                break;
            case 6:
                angleOffset = 30.0f;
                break;
        }
		for(int i = 0; i < _innerElements.Count; ++i)
		{
			angles[i] = Mathf.Deg2Rad * ((float)i * angleInterval + angleOffset);
		}
        // Each option with a preferred direction takes the slot whose angle is nearest its
        // preferred angle; ties keep the earliest slot because the comparison is strict.
        for(int o = 0; o < managedPositions.Count; ++o)
        {
            var p = managedPositions[o];
            var dmin = 360.0f;
            var index = -1;
            for(int i = 0; i < angles.Length; ++i)
            {
                var preferredAngle = Mathf.Deg2Rad * p.GetPreferredAngle();
                var ang = Mathf.Abs(Mathf.DeltaAngle(angles[i], preferredAngle));
                var dmax = Mathf.Abs(2 * Mathf.PI - ang);
                var d = Mathf.Min(ang, dmax);
                if(d < dmin)
                {
                    dmin = d;
                    index = i;
                }
            }
            // If an earlier managed option already holds the chosen slot, that earlier option is
            // moved to the first empty slot. For example, two Up options end with the second at
            // the top and the first displaced.
            var previous = _innerElements[index];
            _innerElements[index] = p;
            if(previous != null)
            {
                for(int i = 0; i < _innerElements.Count; ++i)
                {
                    if(_innerElements[i] == null)
                    {
                        _innerElements[i] = previous;
                        break;
                    }
                }
            }
        }
        // Options with no preferred position fill the remaining empty slots in the order they were
        // shown.
        var index2 = 0;
        for(int i = 0; i < unmanagedPositions.Count; ++i)
        {
            var o = unmanagedPositions[i];
            while(_innerElements[index2] != null)
            {
                ++index2;
            }
            _innerElements[index2] = o;

        }
		// Positions use standard circle coordinates, so with y up an angle of 0 is to the right
		// and 90 degrees is at the top.
		for(int i = 0; i < _innerElements.Count; ++i)
		{
            var o = _innerElements[i];
            if(o == null) continue;
            GameObject option = o.transform.parent.parent.gameObject;
			Vector3 optionPosition = option.transform.localPosition;
			optionPosition.x = _innerRadius * Mathf.Cos(angles[i]);
			optionPosition.y = _innerRadius * Mathf.Sin(angles[i]);
			option.transform.localPosition = optionPosition;

			// The bar is rotated to point along the same angle as its option.
			Transform bar = o.transform.parent.FindChild("BarRoot");
			bar.localRotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * angles[i]);
			ContentAnimationDelay contentAnimationDelay = o.transform.parent.GetComponent<ContentAnimationDelay>();
			float contentDelay = contentAnimationDelay.GetDelay("Intro");
			// progress bar animation angle
			contentDelay += 0.5f * ((1.28f - Mathf.Rad2Deg * angles[i] / 360.0f)% 1.0f);
			contentAnimationDelay.SetDelay("Intro", contentDelay);
		}
	}

    /// <summary>
    /// Returns the cached option for the type, or creates one under ButtonsRoot, registers it and
    /// leaves it hidden until ShowOption activates it.
    /// </summary>
    private CircularMenuOption GetOptionButton(StorySchema.IconKey optionType)
	{
		var button = _options.ContainsKey(optionType)? _options[optionType] : null;
		if(button == null)
		{
			GameObject option = (GameObject)Instantiate(optionPrefab);
			AttachToParent(option, transform.FindChild("ButtonsRoot").gameObject);
			GameObject optionButton = option.transform.FindChild("Parent/CircularOptionButton").gameObject;
			// Sets the radio root to the menu, which groups every option's checkbox together.
			optionButton.GetComponent<UICheckbox>().radioButtonRoot = this.transform;
			button = optionButton.GetComponent<CircularMenuOption>();

            button.OptionType = optionType;
            button.MenuRoot = this;
            SetOptionButton(button);

            var conf = (configuration as CircularMenuConfiguration).GetConfiguration(optionType.type);
            if(conf != null && conf.atlas != null)
            {
                button.SetSprites(conf.optionSprite, conf.optionSpriteSelected);
                // For an unavailable option both sprites are the unselected one, so selecting it
                // shows no visual change.
                if(IsOptionAvailable != null && !IsOptionAvailable(optionType.type))
                    button.SetSprites(conf.optionSprite, conf.optionSprite);
            }

            // Without a configuration entry the button keeps the PreferredPosition it was created
            // with.
            if(conf != null)
                button.PreferredPosition = conf.preferredPosition;
        }

        return button;
	}

    /// <summary>
    /// Returns the cached confirm for the type, or creates one directly under the menu root, hidden
    /// until OptionSelected shows it.
    /// </summary>
    private CircularMenuConfirm GetConfirmButton(StorySchema.IconKey optionType)
	{
		var button = _confirms.ContainsKey(optionType)? _confirms[optionType] : null;
		if(button == null)
		{
			GameObject confirm = (GameObject)Instantiate(confirmPrefab);
			AttachToParent(confirm, gameObject);
			GameObject confirmButton = confirm.transform.GetChild(0).gameObject;
			button = confirmButton.GetComponent<CircularMenuConfirm>();

            button.OptionType = optionType;
            button.MenuRoot = this;
            SetConfirmButton(button);

            var conf = (configuration as CircularMenuConfiguration).GetConfiguration(optionType.type);
            if(conf != null && conf.atlas != null)
            {
                UIImageButton b = confirmButton.GetComponent<UIImageButton>();
                b.target.atlas = conf.atlas;
                b.target.spriteName = conf.optionSpriteSelected;
                b.target.MakePixelPerfect();
                b.target.MarkAsChanged();
                
                // this is to have the same sprite on button hover as the scale
                // animation smoothes out the boundaries of the options. Without
                // this animation the button shape jumps.
                b.normalSprite = conf.optionSpriteSelected;
                b.hoverSprite = conf.optionSpriteSelected;
                b.pressedSprite = conf.optionSpriteSelected;

                button.SetSelectionColor(conf.selectionColor);
                button.SetEnabled();

                // An unavailable confirm uses the unselected sprite in every state, a grey tint
                // that keeps its alpha, and SetDisabled.
                if(IsOptionAvailable != null && !IsOptionAvailable(optionType.type))
                {
                    b.target.spriteName = conf.optionSprite;
                    b.target.MakePixelPerfect();
                    b.target.MarkAsChanged();

                    // HACKish, because setting this up on the designer gave issues
                    b.target.color = new Color(0.5f, 0.5f, 0.5f, b.target.color.a);

                    b.normalSprite = conf.optionSprite;
                    b.hoverSprite = conf.optionSprite;
                    b.pressedSprite = conf.optionSprite;

                    button.SetDisabled();
                }
            }
        }

        return button;
    }

    /// <summary>
    /// Re-applies configuration and availability to every cached button, for use after the
    /// IsOptionAvailable answer changes. Types without a configuration entry or atlas keep their
    /// previous look.
    /// </summary>
    public void RefreshButtons()
    {
        foreach(var b in _options.Values)
        {
            var optionType = b.OptionType;
            var conf = (configuration as CircularMenuConfiguration).GetConfiguration(optionType.type);
            if(conf != null && conf.atlas != null)
            {
                b.SetSprites(conf.optionSprite, conf.optionSpriteSelected);
                if(IsOptionAvailable != null && !IsOptionAvailable(optionType.type))
                {
                    b.SetSprites(conf.optionSprite, conf.optionSprite);
                }
            }
        }

        foreach(var b in _confirms.Values)
        {
            var optionType = b.OptionType;
            var conf = (configuration as CircularMenuConfiguration).GetConfiguration(optionType.type);
            if(conf != null && conf.atlas != null)
            {
                // The component is read from the confirm's own GameObject, the same object whose
                // UIImageButton was configured at creation.
                UIImageButton but = b.GetComponent<UIImageButton>();
                but.target.atlas = conf.atlas;
                but.target.spriteName = conf.optionSpriteSelected;
                but.target.MakePixelPerfect();
                // The colour, collider and alpha tween are reset to the enabled state first, so a
                // confirm disabled earlier becomes usable again once its type is available.
                but.target.color = Color.white;
                but.target.MarkAsChanged();

                // this is to have the same sprite on button hover as the scale
                // animation smoothes out the boundaries of the options. Without
                // this animation the button shape jumps.
                but.normalSprite = conf.optionSpriteSelected;
                but.hoverSprite = conf.optionSpriteSelected;
                but.pressedSprite = conf.optionSpriteSelected;

                b.SetSelectionColor(conf.selectionColor);
                but.collider.enabled = true;

                b.SetAlphaTweenEnabled(true);
                b.SetEnabled();

                if(IsOptionAvailable != null && !IsOptionAvailable(optionType.type))
                {
                    but.target.spriteName = conf.optionSprite;
                    but.target.MakePixelPerfect();
                    but.target.MarkAsChanged();

                    // HACKish, because setting this up on the designer gave issues
                    but.target.color = new Color(0.5f, 0.5f, 0.5f, but.target.color.a);

                    but.normalSprite = conf.optionSprite;
                    but.hoverSprite = conf.optionSprite;
                    but.pressedSprite = conf.optionSprite;
                    but.collider.enabled = false;

                    // do not tween the alpha as we MUST show the disabled
                    // version of the button
                    b.SetAlphaTweenEnabled(false);
                    b.SetDisabled();
                }
            }
        }
    }

    /// <summary>
    /// Called only on a cache miss, so Add never meets a duplicate key. Only x and y are zeroed,
    /// which keeps the prefab's z depth.
    /// </summary>
    private void SetOptionButton(CircularMenuOption button)
	{
		_options.Add (button.OptionType, button);
		Vector3 pos = button.transform.localPosition;
		pos.x = pos.y = 0.0f;
		button.transform.localPosition = pos;

		// Set references.
		button.MenuRoot = this;
        
		button.gameObject.SetActive(false);
	}

    /// <summary>
    /// Hides the whole confirm instance, the parent of the button, rather than the button alone.
    /// </summary>
    private void SetConfirmButton(CircularMenuConfirm button)
	{
		_confirms.Add (button.OptionType, button);
		Vector3 pos = button.transform.localPosition;
		pos.x = pos.y = 0.0f;
		button.transform.localPosition = pos;

		// Set references.
		button.MenuRoot = this;
		
		button.transform.parent.gameObject.SetActive(false);
	}

    /// <summary>
    /// Activates the option for this round and (re)binds both callbacks, replacing any from an
    /// earlier round. The confirm is created here so that OptionSelected finds it already cached.
    /// </summary>
    public void ShowOption(StorySchema.IconKey optionType, CircularMenuOptionSelected onSelect, CircularMenuOptionConfirmed onConfirm)
	{
        CircularMenuOption button = GetOptionButton(optionType);
        if(button == null)
		{
			throw new Exception(string.Format("Option {0} not set in this menu!", optionType.ToString()));
		}
        // A duplicate type only logs a warning; the same button is then added twice, takes two
        // slots in PositionOptions, and ends at the position of its later slot.
        if(_innerElements.Contains(button))
		{
			Log.LogWarning("Choice contains two options of the same type");
		}
		button.gameObject.SetActive(true);
		_innerElements.Add(button);

        var conf = (configuration as CircularMenuConfiguration).GetConfiguration(optionType.type);
        if (conf != null && conf.atlas != null)
		{
			UISprite sprite = button.transform.parent.FindChild("IconRoot/Icon").GetComponent<UISprite>();
            sprite.atlas = conf.atlas;
            sprite.spriteName = conf.optionSprite;
			sprite.MakePixelPerfect();
			sprite.MarkAsChanged();
		}
        button.OnSelect = onSelect;

        var buttonConfirm = GetConfirmButton(optionType);
        if(buttonConfirm == null)
		{
			throw new Exception(string.Format("Confirm button for type {0} not set in this menu!", optionType.ToString()));
		}

        buttonConfirm.OnConfirm = onConfirm;
	}

    /// <summary>
    /// Switches the visible confirm to this type's, then re-enables the previous option's collider
    /// before disabling the new one's. Choosing the same option twice therefore leaves its collider
    /// off.
    /// </summary>
    public void OptionSelected(StorySchema.IconKey optionType)
	{
		if(_currentConfirm != null)
		{
			_currentConfirm.transform.parent.gameObject.SetActive(false);
			_currentConfirm = null;
		}
        
        var buttonConfirm = GetConfirmButton(optionType);
        if(buttonConfirm == null)
		{
			throw new Exception(string.Format("Confirm button for type {0} not set in this menu!", optionType.ToString()));
		}
		// This can only fail if a cached confirm's OptionType differs from the key it was stored
		// under.
		if(buttonConfirm.OptionType != optionType)
		{
			throw new Exception(string.Format("Different option types! {0} expected, found {1} instead", optionType.ToString(), buttonConfirm.OptionType.ToString()));
		}
		buttonConfirm.transform.parent.gameObject.SetActive(true);
		_currentConfirm = buttonConfirm;

		if(_currentOption != null)
		{
			_currentOption.collider.enabled = true;
		}
        _currentOption = GetOptionButton(optionType);
		_currentOption.collider.enabled = false;
	}

	/// <summary>
	/// The reference is kept, so the next OptionSelected still re-enables this option's collider.
	/// </summary>
	public void DisableCurrentOption()
	{
		if(_currentOption != null)
		{
			_currentOption.ForceDeselect();
		}
	}

	/// <summary>
	/// The confirm is hidden but stays current; a later OptionSelected hides it again before
	/// showing the new one.
	/// </summary>
	public void DisableCurrentConfirm()
	{
		if(_currentConfirm != null)
		{
			_currentConfirm.transform.parent.gameObject.SetActive(false);
		}
	}

	public void DisableCurrentConfirmCollision()
	{
		if(_currentConfirm != null)
		{
			_currentConfirm.collider.enabled = false;
		}
	}

    /// <summary>
    /// The argument is unused. OptionSelected must have run first, since a null current confirm
    /// throws here.
    /// </summary>
    public void OptionConfirmed(StorySchema.IconKey optionType)
	{
        _currentConfirm.SetAlphaTweenEnabled(false);
	}

	/// <summary>
	/// Keeps the child's local position, rotation and scale across the reparenting. Assigning
	/// transform.parent preserves world placement, so without restoring them the prefab's local
	/// layout would shift relative to the new parent.
	/// </summary>
	public static void AttachToParent(GameObject child, GameObject parent)
	{
        var position = child.transform.localPosition;
        var rotation = child.transform.localRotation;
        var scale = child.transform.localScale;

		// Get everything in the right layer first. This also ensures that newly added components will receive the correct layer.
		NGUITools.SetLayer(child, parent.layer);

		child.transform.parent = parent.transform;
		child.transform.localPosition = position;
		child.transform.localRotation = rotation;
		child.transform.localScale = scale;
    }
}
