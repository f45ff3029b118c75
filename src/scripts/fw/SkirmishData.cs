/*
 * Holds the record of one combat exchange: the attack's technique, damage, timing marks, flags and
 * buffs, together with the defender's response and the damage taken. SkirmishData creates one
 * AttackData and one DefenseData in its constructor and passes Reset and Copy on to both, so a
 * record can be cleared and refilled rather than reallocated.
 */
using System.Collections.Generic;
public class AttackData
{
  public LWItemTechnique attackTechnique;
  public float damagePoints;
  public float timeOfDamage;
  public float timeOfParryNotification;
  public float timeOfDodgeNotification;
  public float endOfQte;
  public bool isCritic;
  public bool causeHeavyDamage;
  public bool forceDamage;

  public List<BuffId> buffs;

  /// <summary>
  /// The buffs list is created once here and never replaced; Reset and Copy only clear and refill
  /// it.
  /// </summary>
  public AttackData()
  {
    buffs = new List<BuffId>();
  }
  
  public void Reset()
  {
    attackTechnique = null;
    damagePoints = 0.0f;
    timeOfDamage = 0.0f;
    timeOfParryNotification = 0.0f;
    timeOfDodgeNotification = 0.0f;
    endOfQte = 0.0f;
    isCritic = false;
    causeHeavyDamage = false;
    forceDamage = false;
    buffs.Clear();
  }

  public void Copy( AttackData source )
  {
    attackTechnique = source.attackTechnique;
    damagePoints = source.damagePoints;
    timeOfDamage = source.timeOfDamage;
    timeOfParryNotification = source.timeOfParryNotification;
    timeOfDodgeNotification = source.timeOfDodgeNotification;
    endOfQte = source.endOfQte;
    isCritic = source.isCritic;
    forceDamage = source.forceDamage;
    causeHeavyDamage = source.causeHeavyDamage;
    // Clearing and then adding each source buff means the two objects never share a list instance.
    buffs.Clear();
    foreach ( BuffId buff in source.buffs )
    {
      buffs.Add ( buff );
    }
  }
}

public class DefenseData 
{
  public AttackResponseType responseType;
  public float damagePointsTaken;
  public bool isMortalAttack;

  public void Reset()
  {
    responseType = AttackResponseType.NOT_DEFINED;
    damagePointsTaken = 0.0f;
    isMortalAttack = false;
  }

  public void Copy( DefenseData source )
  {
    responseType = source.responseType;
    damagePointsTaken = source.damagePointsTaken;
    isMortalAttack = source.isMortalAttack;
  }
}

public class SkirmishData
{
  public AttackData  attackData;
  public DefenseData defenseData;

  public SkirmishData()
  {
    attackData = new AttackData();
    defenseData = new DefenseData();
  }

  public void Reset()
  {
    attackData.Reset();
    defenseData.Reset();
  }

  /// <summary>
  /// Values are copied into this instance's own attack and defense objects, so this record keeps no
  /// reference to the source's objects.
  /// </summary>
  public void Copy( SkirmishData source )
  {
    attackData.Copy( source.attackData );
    defenseData.Copy( source.defenseData );     
  }
}
