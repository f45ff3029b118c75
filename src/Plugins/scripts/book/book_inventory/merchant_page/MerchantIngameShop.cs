/*
 * Holds the four tab buttons that MerchantPage wires to the in-game tabs.
 */
using UnityEngine;

public class MerchantIngameShop : MonoBehaviour
{
    public GameObject buyButton;
    public GameObject depositButton;
    public GameObject sellButton;
    public GameObject upgradeButton;
}
