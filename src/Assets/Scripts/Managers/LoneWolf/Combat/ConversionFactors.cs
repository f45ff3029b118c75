/// <summary>
/// Constant scaling factors for combat numbers: dodge and critical probabilities, damage, armor,
/// maximum health, endurance and kai, countdown, durability, techniques and kai refills. Being
/// const, each value is fixed at compile time and read without any instance.
/// </summary>
internal struct ConversionFactors
{
	public const float DODGE_PROBABILITY_CF = 0.005f;
	public const float CRITIC_PROBABILITY_CF = 0.005f; 
	public const float DAMAGE_CF = 10;
	public const float ARMOR_CF = 0.2f;
	public const float MAX_HEALTH_CF = 200;
	public const float MAX_ENDURANCE_CF = 150;
	public const float MAX_KAI_CF = 100;
	public const float COUNTDOWN_CF = 0.5f;
	public const float OUTFIT_ARMOR_TO_DURABILITY_CF = 0.1f;
	public const float WEAPON_DAMAGE_TO_DURABILITY_CF = 0.005f;
	public const float MIND_BLAST_DAMAGE_CF = 35;
	public const float MIND_SHIELD_ARMOR_CF = 1;
	public const float WOLF_DAMAGE_CF = 0.025f;
	public const float SWORD_OF_THE_SUN_CF = 0.015f;
	public const float KAI_REFILL_ON_ENEMY_DEATH_CF = 25;
	public const float KAI_REFILL_ON_ENEMY_FINISHING_CF = 50;
}
