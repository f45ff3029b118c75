/// <summary>
/// Event callback receiving the single LWProjectile the event concerns.
/// </summary>
public delegate void ProjectileEvent(LWProjectile projectile);
