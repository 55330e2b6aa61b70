// 药水
public class Potion
{
    public int iId;
    public int iTempleteId;
    public EComsumeType comsumeType;
    /// <summary>
    /// Holds the price XORed with RandomValue; the getter XORs again. For example, with RandomValue
    /// 6, setting 10 stores 12 and reading returns 10. Changing RandomValue after setting the price
    /// changes what Price returns.
    /// </summary>
    int iPrice;
    public int RandomValue;
    //link loaclProps
    public Props link_prop;

    public Potion()
    {
        Price = 0;
    }

    public int Price
    {
        get
        {
            return iPrice ^ RandomValue;
        }
        set
        {
            iPrice = (value ^ RandomValue);
        }
    }
}
