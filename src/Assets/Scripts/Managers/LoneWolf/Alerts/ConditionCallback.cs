/// <summary>
/// Parameterless callback that answers a yes-or-no condition with a bool.
/// </summary>
public delegate bool ConditionCallback();
