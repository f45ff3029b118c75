/// <summary>
/// Two plain data classes pairing an LWItemTechnique with a count; the second adds a selectable
/// flag and handler string.
/// </summary>
public class LWCurativeTechnique {
    public LWItemTechnique technique;
    public int count;
}

public class LWEnemySpecialTechnique {
    public LWItemTechnique technique;
    public int count;
    public bool selectable;
    public string conditionHandler;
}
