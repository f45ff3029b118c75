/// <summary>
/// Callback notified with an AttackData that returns a bool to its caller.
/// </summary>
public delegate bool OnAttackNotificationEvent(AttackData AttackData);
