/// <summary>
/// Four parameterless void delegate types, so handlers receive no data when invoked.
/// </summary>
public delegate void ShowBookGui();
public delegate void HideBookGui();
public delegate void GoToLandscape();
public delegate void GoToPortrait();
