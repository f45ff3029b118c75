// Stand-in for UnitySerializer's attributes (the plug-in is absent): read by Serialization.UnitySerializer.
using System;

/// <summary>Serializes a member that would be left out: a non-public one, or a public one of a [DoNotSerializePublic] class.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SerializeThis : Attribute
{
}

/// <summary>Leaves a member (or a whole type) out of the serialized data.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct)]
public class DoNotSerialize : Attribute
{
}

/// <summary>Leaves the public members of a class out, except those marked [SerializeThis].</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class DoNotSerializePublic : Attribute
{
}
