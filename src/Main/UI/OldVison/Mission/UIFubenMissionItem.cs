/*
 * Shows one dungeon task's name and progress and exposes position, width and scale so mission
 * animations can slide and grow the row. The constructor hides the background image; with a task
 * it writes the texts and registers Modify as the task's onProgressModify callback, so each later
 * progress string updates the row, and Free clears that callback.
 */
using UnityEngine;
using UnityEngine.UI;

using ComponentEngine;

public class UIFubenMissionItem : UIBaseItem
{
    Text txt_name;
    Text txt_progress;
    public Task currTask;
    Image img_bg;

    public UIFubenMissionItem(IGUI gui, Transform trans, Task task) :
        base(gui, trans)
    {
        img_bg = trans.GetComponent<Image>();
        img_bg.enabled = false;
        txt_name = GameTools.GetComponent<Text>(trans, "Txt_name");
        txt_progress = GameTools.GetComponent<Text>(trans, "Txt_progress");
        currTask = task;
        // A null task leaves the texts as they are in the prefab and registers no callback.
        if (currTask == null)
        {
            return;
        }
        txt_name.text = currTask.strFubenDes;
        txt_progress.text = currTask.Progress;
        // Plain assignment replaces any earlier callback, so only the latest row built for this
        // task receives progress updates.
        currTask.onProgressModify = Modify;
    }

    public override void Free()
    {
        base.Free();
        currTask.onProgressModify = null;
    }

    /// <summary>
    /// Toggles the background image, which works as the row's highlight.
    /// </summary>
    public void SetActive(bool ok)
    {
        img_bg.enabled = ok;
    }

    /// <summary>
    /// Moves only the anchored x; y is kept, so sliding animations stay on their row.
    /// </summary>
    public float PosX
    {
        get { return this.rectTrans.anchoredPosition.x; }
        set
        {
            this.rectTrans.anchoredPosition = new Vector2(value, this.rectTrans.anchoredPosition.y);
        }
    }

    public float Width
    {
        get { return this.rectTrans.rect.width; }
    }

    public Vector3 Scale
    {
        get { return trans.localScale; }
        set { trans.localScale = value; }
    }

    public void Modify(string progress)
    {
        txt_progress.text = progress;
    }
}
