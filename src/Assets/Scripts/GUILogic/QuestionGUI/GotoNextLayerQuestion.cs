/*
 * Hides the unit's name while asking. OK calls GotoNextLayer; cancel closes the question and shows
 * the name again.
 */
using ComponentEngine;

public class GotoNextLayerQuestion : IGUIEvent
{
    private DomeUnitCore unit;

    public GotoNextLayerQuestion(DomeUnitCore unit)
    {
        this.unit = unit;
        unit.Draw.IsShowName = false;
    }

    public void ProcessOK()
    {
        Control.chapterManager.GotoNextLayer();
    }

    public void ProcessCancel()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_QuestionGUI);
        unit.Draw.IsShowName = true;
    }
}
