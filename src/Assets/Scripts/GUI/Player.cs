global using static Player;

/// <summary>
/// Player-wide definitions shared by the combat and its GUI.
/// </summary>
public class Player
{
	/// <summary>
	/// Identifiers of the buffs, debuffs and behaviours a fighter can have.
	/// </summary>
	public enum BuffId
	{
		NONE,
		SIXTH_SENSE,
		CAMOUFLAGE,
		SURVIVAL,
		WEAPON_SKILL,
		ANIMAL_KINSHIP,
		HOWL,
		RAGE,
		SACRIFICE,
		DEFENSIVE_STANCE,
		SUNDER_ARMOR,
		STUNNED,
		CRIPPLE,
		BLEEDING,
		HEMORRHAGE,
		POISONED,
		ENDLESS_POISONED,
		BURNING,
		HOLY_BURNING,
		BLIND,
		PETRIFIED,
		INFECTION,
		MINDBLAST,
		SILENCE,
		CURSED,
		PREPAIRING_CURSE,
		REFILL,
		SHADOW,
		ILLUSION,
		BARRIER,
		DISARMED,
		FRENZY,
		ENDLESS_FRENZY,
		ELIXIR_02,
		GOURGAZ_SPIT_WARNING,
		GUNZAR_ENHANCED_ATTACK,
		GUNZAR_ENHANCED_DEFENSE
	}
}
