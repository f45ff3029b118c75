/// <summary>
/// Event callback receiving an array of LWProjectile objects for a shot.
/// </summary>
public delegate void ShootEvent(LWProjectile[] projectile);
