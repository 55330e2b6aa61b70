/*
 * Confirms opening a chest trigger. OK stops if the player lacks the chest's cost in its currency
 * type; otherwise it opens the chest for the unit, marks it triggered, calls TriggerUnit and
 * closes the question. Cancel only closes it.
 */
using ComponentEngine;

public class OpenTreasureChestQuestion : IGUIEvent
{
    private Props prop;
    private DomeUnitCore unit;
    private ChestsTrigger chest;

    public OpenTreasureChestQuestion(ChestsTrigger chest, DomeUnitCore unit)
    {
        this.chest = chest;
        this.unit = unit;
    }

    public void ProcessOK()
    {
        if (!PropsManager.CheckHadEnoughProps((int)chest.treasureChest.Type, chest.treasureChest.iComsumeValue))
        {
            return;
        }

        ChestsTrigger.OpenTreasureChest(chest.treasureChest, unit);
        //开过的不能再开
        chest.hadTrigger = true;
        SceneLayout.TriggerUnit(unit);
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
    }
}
