/*
 * Carries gold, experience and diamond amounts for a money prompt and tags the message as EMoney.
 */
using ComponentEngine;
public class MoneyPromptMsg : PromptMsg
{
    public int iGold;
    public int iExp;
    public int iDiamond;

    public MoneyPromptMsg(int gold,int exp = 0,int diamond = 0)
    {
        iGold = gold;
        iExp = exp;
        iDiamond = diamond;
        msgType = EMsgType.EMoney;
    }

}
