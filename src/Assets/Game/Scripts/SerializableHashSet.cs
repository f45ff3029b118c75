using System;
using System.Collections.Generic;

/// <summary>
/// A HashSet that the save games can hold: it is saved as the list of its items.
/// </summary>
[Serializable]
public class SerializableHashSet<T> : HashSet<T> {
}
