/// <summary>
/// Predicate deciding from an LWTechniqueButton whether that button counts as enabled.
/// </summary>
public delegate bool EnabledConditionDelegate (LWTechniqueButton button);
