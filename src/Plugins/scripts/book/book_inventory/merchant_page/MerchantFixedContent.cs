/*
 * Shows exactly one of the two shop roots; passing any other object hides both.
 */
using UnityEngine;

public class MerchantFixedContent : MonoBehaviour
{
    public GameObject ingameShopRoot;
    public GameObject premiumShopRoot;

    public void SetDisplayedContent(GameObject content)
    {
        ingameShopRoot.SetActive(content == ingameShopRoot);
        premiumShopRoot.SetActive(content == premiumShopRoot);
    }
}
