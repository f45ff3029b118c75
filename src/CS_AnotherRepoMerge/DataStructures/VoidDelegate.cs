/// <summary>
/// Internal callback that takes no arguments and returns nothing.
/// </summary>
internal delegate void VoidDelegate();
