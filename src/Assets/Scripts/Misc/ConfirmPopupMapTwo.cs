/// <summary>
/// Adds nothing to PopupController; it only gives the popup its own type.
/// </summary>
public class ConfirmPopupMapTwo : PopupController
{
}
