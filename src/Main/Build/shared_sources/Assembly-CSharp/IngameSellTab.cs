using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IngameSellTab : MonoBehaviour {
	
	public GameObject itemsListRoot;
	
	private ShopItemList shopItemsList;
	private Merchant currentMerchant;
	private ShopItem transactionItem; //Item ao qual temos acesso aquando do envio de parametros para os popups de compra/venda
	private Transform transactionItemTr; //Transform do transaction item precisa ser guardado para podermos eliminar esse item da lista
	private Transform listSeparator;
	
	public void InitMerchantData(Merchant m) {
		currentMerchant = m;
		shopItemsList = itemsListRoot.GetComponent<ShopItemList>();
		shopItemsList.Init();
		
		//Items do inventario à venda, antes do separador
		GameObject listElementPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementTrade);
		bool isFirstItem = true;
		foreach (ShopItemSell i in GetSaleableItems()) {
			AddNewItemToList(i, listElementPrefab, ref isFirstItem);
		}
		
		GameObject separator = Instantiate(BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementSeparator)) as GameObject;
		separator.name = "Separator";
		listSeparator = separator.transform;
		shopItemsList.Add(listSeparator);
		
		//Items para recompra, depois do separador
		isFirstItem = true;
		foreach (ShopItemBuyBack i in m.OnBuyBackItems()) {
			AddNewItemToList(i, listElementPrefab, ref isFirstItem);
		}
	}
	
	public void ClearMerchantData() {
		//Limpa toda a informacao relativa ao merchant actualmente activo, para podermos carregar os items de outro merchant, por exemplo.
		
		//Apaga todos os elementos da shopItemsList
		Transform[] tChildren = shopItemsList.RemoveAll();
		foreach (Transform tChild in tChildren) {
			tChild.gameObject.SetActive(false);
			Destroy(tChild.gameObject);
		}
		
		//Poe a referencia currentMerchant a null.
		currentMerchant = null;
	}
	
	private void OnEnable(){
		if (currentMerchant != null) { //Para correr esta funçao é mesmo necessario ter o merchant setado
			Dictionary<string, ShopItemSell> saleableItemsDict = GetSaleableItemsDict();
			Transform elementTr;
			int itemsCount = shopItemsList.IndexOf(listSeparator);
			ShopItemListElement listElement;
			ShopItemSell shopItemSell, saleableItemSell;
			
			//Vai actualizar os items à venda na lista
			for (int i = 0; i < itemsCount; ) {
				elementTr = shopItemsList.GetElementAt(i);
				listElement = elementTr.GetComponent<ShopItemListElement>();
				shopItemSell = listElement.GetShopItem() as ShopItemSell; //Os items que vao à venda nesta tab sao todos do tipo ShopItemSell
				saleableItemSell = null;
				saleableItemsDict.TryGetValue(shopItemSell.Id, out saleableItemSell);
				if (saleableItemSell == null) {
					//Este item ja nao esta à venda (acontece quando, por exemplo, vendemos um item que nao é empilhavel)
					shopItemsList.Remove(elementTr);
					elementTr.gameObject.SetActive(false);
					Destroy(elementTr.gameObject);
					itemsCount--;
				} else {
					if (shopItemSell.SellQuantity != saleableItemSell.SellQuantity) {
						listElement.SetShopItem(saleableItemSell);
					}
					
					//Durability tambem pode ser alterado
					listElement.SetDurability(shopItemSell.Item.GetDurabilityStep());
					
					saleableItemsDict.Remove(saleableItemSell.Id);
					i++;
				}
			}
			
			//Vai adicionar os items que restam no dictionary à lista de shop items.
			GameObject listElementPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementTrade);
			bool isFirstItem = shopItemsList.IndexOf(listSeparator) == 0;
			foreach (ShopItemSell i in saleableItemsDict.Values) {
				AddNewItemToList(i, listElementPrefab, ref isFirstItem, listSeparator);
			}
		}
	}
	
	private void OnItemClicked(GameObject sender){
		transactionItemTr = sender.transform.parent;
		transactionItem = transactionItemTr.GetComponent<ShopItemListElement>().GetShopItem();
		if (transactionItem is ShopItemSell) {
			BookstandFsm.Instance.ShowSellItemPopup(transactionItem as ShopItemSell, OnItemSold);
		} else {
			BookstandFsm.Instance.ShowBuyBackItemPopup(transactionItem as ShopItemBuyBack, OnItemPurchased, OnInventoryButtonClicked);
		}
	}
	
	private void OnItemPurchased(int quantity){
		ShopItemBuyBack shopItemBuyBack = transactionItem as ShopItemBuyBack;

		shopItemBuyBack.BuyBackQuantity -= quantity; //Faz decremento da quantidade de buyback items

		bool maxStackBiggerThanOne = shopItemBuyBack.Item.MaxStack > 1;
		bool buyBackItemRemoved = shopItemBuyBack.BuyBackQuantity < 1;		

		if (buyBackItemRemoved) {
			//Foram compradas todas as unidades disponiveis para recompra - Item sai da lista
			shopItemsList.Remove(transactionItemTr);

			//Se ainda houver items de buyback, o primeiro depois do separador passa a ter a decoracao de primeiro elemento
			int since = shopItemsList.IndexOf(listSeparator);
			if (since < shopItemsList.Count - 1) {
				Transform sinceTr = shopItemsList.GetElementAt(since + 1);
				sinceTr.GetComponent<ShopItemListElement>().ShowFirstElementDecoration(true);
			}
		}

		if (!maxStackBiggerThanOne) {
			//Item nao é empilhavel, tenho de passar para a lista de items à venda
			bool isFirstItem = shopItemsList.IndexOf(listSeparator) == 0;
			ShopItemSell shopItemSell = new ShopItemSell(shopItemBuyBack.Item);
			AddExistingItemToList(shopItemSell, transactionItemTr, ref isFirstItem, listSeparator);
			currentMerchant.RemoveOnBuyBackItem(shopItemBuyBack);
		} else {
			//Item é empilhavel, ou fico com ele numa das pilhas, ou crio uma pilha para ele
			ShopItemSell stackableItem = GetOnSaleItemById(shopItemBuyBack.Id);

			if (stackableItem == null) {
				//Nao existe pilha empilhavel deste item na shop, criar uma nova pilha com este item
				stackableItem = new ShopItemSell(buyBackItemRemoved ? shopItemBuyBack.Item : shopItemBuyBack.Item.Prototype.Instantiate());
				stackableItem.SellQuantity = quantity; 

				bool isFirstItem = shopItemsList.IndexOf(listSeparator) == 0;
				if (!buyBackItemRemoved) {
					//A lista de buyback nao ficou sem nenhum item deste id, por isso temos mesmo de criar um novo elemento na lista de shop items
					GameObject listElementPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementTrade);
					AddNewItemToList(stackableItem, listElementPrefab, ref isFirstItem, listSeparator);
				} else {
					//Tudo o que havia do item em listas de buyback foi comprado e os items já nao estao à frente do separador. Mais simples! :] 
					AddExistingItemToList(stackableItem, transactionItemTr, ref isFirstItem, listSeparator);
				}
			} else {
				//Ja existe pilha de items empilháveis deste tipo na lista de items à venda, basta incrementar a quantidade
				stackableItem.SellQuantity += quantity;
				if (buyBackItemRemoved) {
					//Durante o preenchimento do diálogo de compra foram "consumidos" todos os items deste id!
					transactionItemTr.gameObject.SetActive(false);
					Destroy(transactionItemTr.gameObject);
				}
			}

			//Fim das alterações à lista de items à venda. Temos de dar Remove ao item de buyback (porque a sua quantidade é menor que 1).
			if (buyBackItemRemoved) {
				currentMerchant.RemoveOnBuyBackItem(shopItemBuyBack);
			}
		}

		//Check if it's time to fix the crossbow's arrow / scabbard knife's ammo level
		LWEquipment eq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		LWItem bbItem = shopItemBuyBack.Item;
		if ((bbItem.HasTag(ItemTag.Arrow) && eq.RangedWeapon.HasTag(ItemTag.CrossBow)) ||
			(bbItem.HasTag(ItemTag.Knife) && eq.RangedWeapon.HasTag(ItemTag.Scabbard))) {
			eq.FixRangedWeaponAmmoLevel(false);
		}

		ExtensionMethods.GetComponentInAncestors<MerchantPage>(gameObject).SaveCheckpointOnExit();
	}
	
	private void OnItemSold(int quantity){
		ShopItemSell shopItemSell = transactionItem as ShopItemSell;
		
		shopItemSell.SellQuantity -= quantity; //Faz decremento da quantidade de sell items
		
		bool maxStackBiggerThanOne = shopItemSell.Item.MaxStack > 1;
		bool sellItemRemoved = shopItemSell.SellQuantity < 1;
		
		//Verificamos se merece aceder à lista para fazer os updates necessarios
		if (sellItemRemoved) {
			//Foram vendidas todas as unidades disponiveis para venda - Item sai da lista, e adiciono à lista de items para recompra OU incremento item empilhado na lista

			//O novo primeiro elemento da lista passa a ter a decoracao de primeiro elemento, se nao for o separador
			shopItemsList.Remove(transactionItemTr);
			Transform nextInLine = shopItemsList.GetElementAt(0);
			if (nextInLine != listSeparator) {
				nextInLine.GetComponent<ShopItemListElement>().ShowFirstElementDecoration(true);
			}
		}
		
		if (!maxStackBiggerThanOne) {
			//Item nao é empilhavel, tenho de passar para a lista de buyback
			bool isFirstItem = shopItemsList.IndexOf(listSeparator) == shopItemsList.Count - 1;
			ShopItemBuyBack buyBackItem = new ShopItemBuyBack(shopItemSell.Item);
			AddExistingItemToList(buyBackItem, transactionItemTr, ref isFirstItem);
			currentMerchant.AddBuyBackItem(buyBackItem);
		} else {
			//Item é empilhavel, ou fico com ele numa das pilhas, ou crio uma pilha para ele
			ShopItemBuyBack stackableItem = currentMerchant.GetStackableBuyBackItem(shopItemSell.Id);
			if (stackableItem == null) {
				//Nao existe pilha empilhavel deste item na buyback list, criar uma nova pilha com este item
				stackableItem = new ShopItemBuyBack(sellItemRemoved ? shopItemSell.Item : shopItemSell.Item.Prototype.Instantiate());
				stackableItem.BuyBackQuantity = quantity;

				//Update information regarding buy back list elements
				bool isFirstItem = shopItemsList.IndexOf(listSeparator) == shopItemsList.Count - 1;
				if (!sellItemRemoved) {
					GameObject listElementPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementTrade);
					AddNewItemToList(stackableItem, listElementPrefab, ref isFirstItem);
				} else {
					//O prefab do item actual pode ser usado perfeitamente pois tudo o que havia do item à venda foi vendido!
					AddExistingItemToList(stackableItem, transactionItemTr, ref isFirstItem);
				}
				currentMerchant.AddBuyBackItem(stackableItem);
			} else {
				//Ja existe pilha de items empilháveis deste tipo na lista de buyback, basta incrementar a quantidade
				stackableItem.BuyBackQuantity += quantity;
				if (sellItemRemoved) {
					//Durante o preenchimento do diálogo de venda foram "consumidos" todos os items deste id!
					transactionItemTr.gameObject.SetActive(false);
					Destroy(transactionItemTr.gameObject);
				}
			}
		}

		//Check if it's time to fix the crossbow's arrow / scabbard knife's ammo level
		LWEquipment eq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		LWItem sItem = shopItemSell.Item;
		if ((sItem.HasTag(ItemTag.Arrow) && eq.RangedWeapon.HasTag(ItemTag.CrossBow)) ||
			(sItem.HasTag(ItemTag.Knife) && eq.RangedWeapon.HasTag(ItemTag.Scabbard))) {
			eq.FixRangedWeaponAmmoLevel(false);
		}

		ExtensionMethods.GetComponentInAncestors<MerchantPage>(gameObject).SaveCheckpointOnExit();
	}
	
	private void OnInventoryButtonClicked(){
		Scroll.Instance.ShowContent(ScrollPageType.Inventory, null, null);
    }
	
	/// <summary>
	/// Returns the list of inventory items that may be sold.
	/// Stackable items of the same prototype are grouped into a single pile, while non-stackable items each get their own entry.
	/// </summary>
	private IList<ShopItemSell> GetSaleableItems(){
		Dictionary<string, ShopItemSell> dict = new Dictionary<string, ShopItemSell>();
		List<ShopItemSell> result = new List<ShopItemSell>();
		
		LWEquipment eq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		
		foreach (LWItem i in eq.BrowseInventoryItems(false, true)){
			ShopItemSell shopItemSell;
			
			if (i.MaxStack < 2) { //Nao é empilhavel, pode ir directo para a lista
				shopItemSell = new ShopItemSell(i);
				result.Add(shopItemSell);
			} else if (!dict.ContainsKey(i.Prototype.id)) { //Ainda nao existe pilha
				shopItemSell = new ShopItemSell(i);
				dict.Add(i.Prototype.id, shopItemSell);
				result.Add(shopItemSell);
			} else { //Ja existe pilha
				shopItemSell = dict[i.Prototype.id];
				shopItemSell.SellQuantity += i.StackCounter;
			}
		}
		
		return result;
	}
	
	private Dictionary<string, ShopItemSell> GetSaleableItemsDict(){
		Dictionary<string, ShopItemSell> dict = new Dictionary<string, ShopItemSell>();
		
		foreach (ShopItemSell i in GetSaleableItems()) { //Faço esta conversao para depois comparar Ids da lista e do dictionary
			dict.Add(i.Id, i);
		}
		
		return dict;
	}

	private ShopItemSell GetOnSaleItemById(string id) {
		ShopItemSell result = null;
		Transform stackableItemTr = shopItemsList.GetElementByName(id, shopItemsList.IndexOf(listSeparator));
		if (stackableItemTr != null) {
			result = stackableItemTr.GetComponent<ShopItemListElement>().GetShopItem() as ShopItemSell;
		}
		return result;
	}
	
	#region List maintenance
	private void AddNewItemToList(ShopItem i, GameObject listElementPrefab, ref bool firstItem, Transform beforeThis = null) {
		GameObject newListElement = Instantiate(listElementPrefab) as GameObject;
		newListElement.name = i.Id;
		ShopItemListElement cmp = newListElement.GetComponent<ShopItemListElement>();
		cmp.SetShopItem(i);
		UIEventListener.Get(cmp.actionButton.gameObject).onClick = OnItemClicked;
		if (firstItem) {
			cmp.ShowFirstElementDecoration(true);
			firstItem = false;
		}
		if (beforeThis != null) {
			shopItemsList.AddBefore(newListElement.transform, beforeThis);
		} else {
			shopItemsList.Add(newListElement.transform);
		}
	}
	
	private void AddExistingItemToList(ShopItem i, Transform existingItem, ref bool firstItem, Transform beforeThis = null) {
		ShopItemListElement cmp = existingItem.GetComponent<ShopItemListElement>();
		cmp.SetShopItem(i);
		if (firstItem) {
			cmp.ShowFirstElementDecoration(true);
			firstItem = false;
		}
		if (beforeThis != null) {
			shopItemsList.AddBefore(existingItem, beforeThis);
		} else {
			shopItemsList.Add(existingItem);
		}
	}
	#endregion
}
