/// <summary>
/// Callbacks a BookshelfManager reports through: product list updates, and completion of data
/// requests, purchases (with a user-canceled flag) and restores, each with an error message string.
/// </summary>
public interface BookshelfManagerDelegate
{
	void BookshelfProductListUpdated(BookshelfManager bookshelfManager);
	void BookshelfProductDataRequestCompleted(BookshelfManager bookshelfManager, string errorMsg);
	void BookshelfProductPurchaseCompleted(BookshelfManager bookshelfManager, bool userCanceled, string errorMsg);
	void BookshelfRestorePurchaseCompleted(BookshelfManager bookshelfManager, string errorMsg);
}
