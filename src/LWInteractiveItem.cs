/*
 * Drives a clickable item's highlight by writing colors into one material property. When the item
 * is selectable and blinking is enabled, Update moves the color between transparent white and the
 * selectable color, reversing at each end. Select shows a fixed selected color, Unselect resumes
 * blinking or restores the base, and OnClick selects the item once and then calls the assigned
 * action.
 */
using System;
using UnityEngine;

public class LWInteractiveItem : MonoBehaviour 
{
	public Renderer rendererComponent;
	public string colorParameterName = "_Color";
	public bool blinkWhenSelectable = true;

	private Color currentColor;
	private Color startColor;
	private Color endColor;
	private float colorAmount;

	private bool _updateBlink;

	private Color _selectableColor;
	private Color _selectedColor;
	
	protected Material material;
	protected Color baseColor;
	
	protected EventHandler _onClickAction;
	
	protected bool _selectable;
	protected bool _selected;
	
	public bool Selected { get { return _selected; } }
	public bool Selectable 
	{ 
		get { return _selectable; } 
		set 
		{ 
			_selectable = value; 

			// Clearing selectability stops blinking and drops any selection; Unselect then writes
			// the base color because _selectable is already false.
			if (!_selectable)
			{
				PauseBlink();
				Unselect();
			}
			else if (blinkWhenSelectable)
			{
				SetTargetBlinkColor(_selectableColor);
			}
		}
	}
	
	public Color SelectableColor { set { _selectableColor = value; } }
	public Color SelectedColor { set { _selectedColor = value; } }
	public EventHandler OnClickAction { set { _onClickAction = value; } }
	
	protected virtual void Awake() 
	{
		// Reading Renderer.material gives this renderer its own material instance, so color
		// changes do not reach other objects sharing the asset.
		material = rendererComponent.material;
		baseColor = new Color(1, 1, 1, 0);
	}
	
	protected virtual void Start() {}
	
	protected virtual void Update() 
	{ 
		if (_updateBlink) { UpdateColorBlink(); }
	}
	
	private void UpdateColorBlink()
	{
		if (colorAmount < 1)
		{
			// A rate of 2 per second makes each half of the blink last half a second.
			colorAmount = Mathf.Min(1, colorAmount + 2 * Time.deltaTime);
			currentColor = Color.Lerp(startColor, endColor, colorAmount);
			material.SetColor(colorParameterName, currentColor);
			
			// Once the color has arrived at one end, the next target is the other end, which keeps
			// the blink going back and forth.
			if (currentColor == baseColor)
			{
				SetTargetBlinkColor(_selectableColor);
			}
			else if (currentColor == _selectableColor)
			{
				SetTargetBlinkColor(baseColor);
			}
		}
	}
	
	private void SetTargetBlinkColor(Color newColor)
	{
		// Starting from the material's current color lets a blink begin smoothly from whatever is
		// shown, such as the selected color.
		startColor = material.GetColor(colorParameterName);
		currentColor = startColor;
		endColor = newColor;
		colorAmount = 0;
		_updateBlink = true;
	}
	
	public void PauseBlink() { _updateBlink = false; }
	
	public void ResumeBlink() { _updateBlink = true; }
	
	public void StopBlink()
	{
		material.SetColor(colorParameterName, baseColor);
		_updateBlink = false;
	}
	
	public virtual void Select() 
	{
		PauseBlink();
		material.SetColor(colorParameterName, _selectedColor); 
		_selected = true;
	}
	
	public void Unselect() 
	{
		if (_selectable && blinkWhenSelectable)
		{
			SetTargetBlinkColor(_selectableColor);
		}
		else
		{
			material.SetColor(colorParameterName, baseColor);   
		}
		
		_selected = false;   
	}
	
	protected virtual void OnClick() 
	{ 
		if (_selectable && !_selected) 
		{ 
			Select();
			// The action is invoked with no null check, so it must be assigned before the item can
			// be clicked.
			_onClickAction(this, null);
		}
	}
}
