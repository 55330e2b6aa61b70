/// <summary>
/// Holds the goods id, count and weight of one reward entry.
/// </summary>
public class AwardGoods
{
    public int iGoods;
    public int iCount;
    public int iWeight;
}
