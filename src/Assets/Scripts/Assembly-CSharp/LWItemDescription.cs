/// <summary>
/// Pairs a short and a long description text for an item.
/// </summary>
public class LWItemDescription
{
    public string shortDesc;
    public string longDesc;

    public LWItemDescription(string sd, string ld)
    {
        this.shortDesc = sd;
        this.longDesc  = ld;
    }
}
