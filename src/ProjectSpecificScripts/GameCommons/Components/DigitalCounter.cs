/*
 * Renders a non-negative integer as a row of sprite digits, with one child sprite object per
 * character slot. Awake checks `digits`, builds a "DigitRoot" child scaled by `digitScale` and
 * creates `digits` hidden sprite children under it. Those arrays must exist before SetValue or
 * SetColor run. SetValue clamps and formats the number, places one active sprite per character at
 * `fixedWidth` steps from an offset chosen by `alignment`, and hides the unused slots. Increment
 * and Decrement go through SetValue, so the same clamping applies.
 */
using System;
using System.Text;

public class DigitalCounter : UnityEngine.MonoBehaviour
{
	public enum Alignment
	{
		Left,
		Center,
		Right
	};
	
	/// <summary>
	/// Number of sprite slots and the most characters ever shown; it also caps the value at
	/// 10^digits - 1.
	/// </summary>
	public int digits;
	public float digitScale = 1;
	public UIAtlas atlas;
	/// <summary>
	/// Each shown sprite is named this prefix followed by the digit character, e.g. prefix "num_"
	/// and digit 7 give "num_7".
	/// </summary>
	public string spritePrefix = string.Empty;
	/// <summary>
	/// Horizontal step between slots in the root's local space, so the root's `digitScale` scales
	/// it too.
	/// </summary>
	public float fixedWidth;
	public int depth;
	public Alignment alignment;
	public bool zeroPadding;

	private UnityEngine.Transform myTransform;
	protected UnityEngine.Transform digitRootTransform;
	
	private StringBuilder builder;
	
	private UnityEngine.Transform[] digitTransforms;
	private UISprite[] digitSprites;
	
	protected int value;
	/// <summary>
	/// Count of slots activated by the last SetValue call.
	/// </summary>
	protected int usedDigits;
	
	public virtual void Awake()
	{
		if (digits <= 0)
		{
			throw new Exception(
				string.Format(
					"Value of 'digits' of component {0} of object {1} must be greater than zero, is {2}",
					typeof(DigitalCounter).ToString(), 
					this.name, 
					digits.ToString()));
		}
		
		myTransform = this.transform;
		
		// Create and setup the digit-root transform
		UnityEngine.GameObject digitRoot = new UnityEngine.GameObject(string.Format("DigitRoot"));
		digitRootTransform = digitRoot.transform;
		digitRoot.layer = this.gameObject.layer;
		digitRootTransform.parent = myTransform;
		digitRootTransform.localPosition = UnityEngine.Vector3.zero;
		digitRootTransform.localRotation = UnityEngine.Quaternion.identity;
		// Z scale stays 1, so only x and y are affected.
		digitRootTransform.localScale = new UnityEngine.Vector3(digitScale, digitScale, 1);
		
		// Create and setup the digit objects
		digitTransforms = new UnityEngine.Transform[digits];
		digitSprites = new UISprite[digits];
		for (int i = 0; i < digits; ++i)
		{
			UnityEngine.GameObject digit = new UnityEngine.GameObject(string.Format("Digit{0}", i.ToString()));
			digitTransforms[i] = digit.transform;
			digit.layer = this.gameObject.layer;
			digitTransforms[i].parent = digitRootTransform;
			digitTransforms[i].localRotation = UnityEngine.Quaternion.identity;
			
			digitSprites[i] = digit.AddComponent("UISprite") as UISprite;
			digitSprites[i].atlas = atlas;
			// A left pivot makes each localPosition the digit's left edge, which the alignment
			// offsets in SetValue rely on.
			digitSprites[i].pivot = UIWidget.Pivot.Left;
			digitSprites[i].depth = depth;
			// Slots stay hidden until SetValue activates them.
			digit.SetActive(false);
		}
		
		builder = new StringBuilder(digits);
	}
	
	public UISprite[] DigitSprites
	{
		get { return this.digitSprites; }
	}
	
	public void SetValue(int newValue)
	{
		// Example with digits = 3: the range is 0..999, so 1234 becomes 999 and -5 becomes 0.
		value = UnityEngine.Mathf.Clamp(newValue, 0, (int)UnityEngine.Mathf.Pow(10, digits) - 1);
		
		builder.Length = 0;
		string format = string.Empty;
		if (zeroPadding)
		{
			// Doubled braces yield literal braces: digits = 3 gives "{0:D3}", so 7 is shown as
			// "007".
			format = string.Format("{{0:D{0}}}", digits);
		}
		else
		{
			format = "{0}";
		}
		builder.Append(string.Format(format, value));
		// The width comes from the characters actually shown, not from `digits`.
		float totalWidth = fixedWidth * builder.Length;
		
		UnityEngine.Vector3 startPosition = UnityEngine.Vector3.zero;
		// Example with fixedWidth 20 and value 42 without padding: totalWidth is 40. Left starts
		// at 0. Right starts at -40, placing digits at -40 and -20. Center starts at -20, placing
		// them at -20 and 0.
		if (alignment == Alignment.Right)
		{
			startPosition.x = - totalWidth;
		}
		else if (alignment == Alignment.Center)
		{
			startPosition.x = - totalWidth * 0.5f;
		}
		
		int i = 0;
		usedDigits = builder.Length;
		for(; i < builder.Length; ++i)
		{
			SetDigit(i, builder[i], ref startPosition);
		}
		
		// Slots past the formatted length are hidden so digits left over from a longer earlier
		// value disappear.
		for(; i < digits; ++i)
		{
			digitTransforms[i].gameObject.SetActive(false);
		}
	}
	
	// In case the getter is needed
	public int GetValue()
	{
		return value;
	}
	
	public void SetColor(UnityEngine.Color spriteColor)
	{
		// Hidden slots are colored too, so they match when shown later.
		foreach (UISprite sprite in digitSprites)
		{
			sprite.color = spriteColor;
		}
	}
	
	public void Increment(int delta)
	{
		SetValue(value + delta);
	}
	
	public void Decrement(int delta)
	{
		SetValue(value - delta);
	}
	
	private void SetDigit(int index, char symbol, ref UnityEngine.Vector3 startPosition)
	{
		// startPosition is passed by ref, so each call leaves it at the next slot's x.
		digitTransforms[index].localPosition = startPosition;
		startPosition.x += fixedWidth;
		
		digitTransforms[index].gameObject.SetActive(true);
		digitSprites[index].spriteName = string.Format("{0}{1}", spritePrefix, symbol);
		digitSprites[index].MakePixelPerfect();
		digitSprites[index].MarkAsChanged();
	}
}
