/*
 * Projectile items read level and damage from a shared prototype; the prototype creates an item
 * holding a typed reference to itself, so every item made from that prototype reports the same
 * values.
 */
using System;

public class LWProjectileItemPrototype : LWItemPrototype
{
    public int level;
    public float damage;

    public override LWItem Instantiate()
    {
        return new LWProjectileItem(this);
    }
}

[Serializable]
[DoNotSerializePublic]
public class LWProjectileItem : LWItem
{
    protected LWProjectileItemPrototype projectilePrototype;

    /// <summary>
    /// Leaves projectilePrototype null until OnDeserialization runs.
    /// </summary>
    public LWProjectileItem() { }

    public LWProjectileItem(LWProjectileItemPrototype proto) : base(proto)
    {
        this.projectilePrototype = proto;
    }

    public override void OnDeserialization(object sender)
    {
        base.OnDeserialization(sender);
        // Rebuilds the typed reference from the base itemPrototype; if that is not a projectile
        // prototype the cast gives null, and Level and Damage then throw.
        this.projectilePrototype = itemPrototype as LWProjectileItemPrototype;
    }

    public override int Level
    {
        get
        {
            return projectilePrototype.level;
        }
    }

    public float Damage
    {
        get
        {
            return projectilePrototype.damage;
        }
    }
}
