/*
 * Confirms a one-tap sale. OK hands the stored list to HandleSellOrDelProps, adds the gold total
 * given at construction and shows a tip with that total; cancel closes the question.
 */
using System.Collections.Generic;

public class OnKeySellQuestion : IGUIEvent
{
    private List<Props> toSell;
    private int iTotalSellGold;

    public OnKeySellQuestion(List<Props> list, int gold)
    {
        this.toSell = list;
        iTotalSellGold = gold;
    }

    public void ProcessOK()
    {
        PropsManager.HandleSellOrDelProps(toSell);
        PlayerManager.currRecord.ModifyGold(iTotalSellGold, S._("一键出售"));

        Control.guiManager.OpenGUI(new TipsInfoGUI(2, string.Format(S._("获得黄金 x{0}"), iTotalSellGold)));
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }
}
