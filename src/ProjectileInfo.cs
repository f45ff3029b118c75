/// <summary>
/// Pairs a projectile item with how many of it there are.
/// </summary>
public class ProjectileInfo 
{
	public LWProjectileItem projectile;
	public int count;
}
