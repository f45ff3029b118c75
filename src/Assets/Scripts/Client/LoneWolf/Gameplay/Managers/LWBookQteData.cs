using System;

/// <summary>
/// Values for the change field for the damage.
/// </summary>
[Serializable]
public enum LWBookQteDamageType
{
	Health,				///< Apply damage value to the health of Lone Wolf.
	HealthPercentage,	///< Apply damage value to the max health percentage of Lone Wolf.
	Endurance,			///< Apply damage value to the endurance of Lone Wolf.
	EndurancePercentage,///< Apply damage value to the max endurance percentage of Lone Wolf.
	Kai,				///< Apply damage value to the kai of Lone Wolf.
	KaiPercentage		///< Apply damage value to the max kai percentage of Lone Wolf.
}
