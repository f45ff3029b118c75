/*
 * Builds one bookshelf slot from a prefab and a product. It fills in the title and price text and
 * swaps the vignette sprite. It then shifts the button by the vignette's height change and removes
 * or re-icons the button according to the product's state. A button that survives is wired to call
 * back with the product.
 */
using UnityEngine;

public class BookshelfButton : MonoBehaviour {
	public UniTextBox title;
	public UniTextBox price;

	public BookGuiButton button;
	public UISprite vignette;

	public UIAtlas disabledAtlas;

	/// <summary>
	/// Height is read from the vignette's local y scale, which the sprite swap below can change.
	/// </summary>
	public float height { get { return vignette.transform.localScale.y; } }
	public bool hasButton { get { return button != null; } }

	public static BookshelfButton CreateButton(GameObject prefab, BookshelfProduct product, System.Action<BookshelfProduct> callback) {
		GameObject go = Instantiate(prefab) as GameObject;
		BookshelfButton button = go.GetComponent<BookshelfButton>();

		button.Initialize(product, callback);

		return button;
	}

	void Initialize(BookshelfProduct product, System.Action<BookshelfProduct> callback) {
		title.text = product.title;
		title.FormatText();

		price.text = (product.price != null) ? product.price : string.Empty;
		price.FormatText();

		// Measured before the sprite swap so the button can follow the change: old 100 and new 80
		// raise the button by 20.
		float oldHeight = height;

		vignette.spriteName = product.icon;
		vignette.MakePixelPerfect();

		float newHeight = height;
		
		if (oldHeight != newHeight) {
			button.transform.localPosition += new Vector3(0.0f, oldHeight - newHeight, 0.0f);
		}

		// Checks run in priority order: a product not in the store gets the disabled atlas and no
		// button, an owned product gets no button, and a blocked one keeps its button with a lock
		// icon.
		if (!product.isAvailableInStore) {
			vignette.atlas = disabledAtlas;
			Destroy(button.gameObject);
			button = null;
		}
		else if (product.userHasLicenseToPlay) {
			Destroy(button.gameObject);
			button = null;
		}
		else if (product.purchaseBlockedByPrerequisite) {
			button.foregroundImage.spriteName = "shop_slot_lock";
			button.foregroundImage.MakePixelPerfect();
		}

		// Only still-purchasable or locked slots reach here with a button, so only they get the
		// click handler.
		if (button != null) {
			UIEventListener.Get(button.gameObject).onClick = (GameObject sender) => {
				callback(product);
			};
		}
	}
}
