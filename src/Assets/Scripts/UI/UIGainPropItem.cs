/*
 * Shows a collected item's icon as a short UI effect. InitAttr parents it under a RectTransform at
 * a world position, it rises for UP_TIME, then Action eases it toward the player's screen
 * position, and IsDone tells the owner when to call Free.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIGainPropItem : UIBaseItem {

    enum EStatus
    {
        ENone,
        EUp,
        EMoveToPlayer,
    }

    Vector3 screenPos;
    Vector3 name_pos;
    string strIcon;
    Texture2D tex;
    EStatus status;
    const float UP_TIME = 1f;
    const float UP_SPEED = 20f;
    float up_value = 0;
    RectTransform parent;
    Vector2 out_point;
    RawImage rimg_tex;

    /// <summary>
    /// Set once the move toward the player has lasted SMOOTH_TIME; it is never reset.
    /// </summary>
    public bool IsDone = false;

    const float SMOOTH_TIME = 0.2f;
    float fStartTime;
    Vector2 currPosition;
    Vector2 targetPosition;
    float velocity_x;
    float velocity_y;

    public UIGainPropItem(Transform trans) : base(null, trans)
    {
        rimg_tex = trans.GetComponent<RawImage>();
    }

    /// <summary>
    /// Loads a 60×60 icon by name, starts the rise phase, and sizes the image to the texture's
    /// native size.
    /// </summary>
    public void InitAttr(RectTransform parent, Vector3 pos, string icon)
    {
        this.parent = parent;
        name_pos = pos;
        strIcon = icon;
        tex = Resource.GetIcon(icon,60,60,false,false);
        status = EStatus.EUp;
        rimg_tex.texture = tex;

        trans.SetParent(parent, false);
        fStartTime = Time.time;
        rimg_tex.SetNativeSize();
    }

    public override void Action()
    {
        switch (status)
        {
            case EStatus.EUp:
                {
                    if (Time.time - fStartTime < UP_TIME)
                    {
                        // At 20 units/s for 1 s, the icon rises about 20 local units above the
                        // projected world point.
                        up_value += Time.deltaTime * UP_SPEED;
                        // Projects again each frame, so the icon follows the world point as the
                        // camera moves. A null camera in the conversion suits a screen-space
                        // overlay canvas.
                        screenPos = Camera.main.WorldToScreenPoint(name_pos);
                        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, null, out out_point))
                        {
                            trans.localPosition = new Vector3(out_point.x, out_point.y+up_value, 0);
                        }
                    }
                    else
                    {
                        fStartTime = Time.time;
                        status = EStatus.EMoveToPlayer;
                        currPosition = trans.localPosition;
                        // The player's position is read once, at the switch, so the target stays
                        // fixed during the move.
                        screenPos = Camera.main.WorldToScreenPoint(PlayerManager.currPlayerUnit.CenterPos);
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, null, out targetPosition);
                    }
                }
                break;
            case EStatus.EMoveToPlayer:
                {
                    currPosition.x = Mathf.SmoothDamp(currPosition.x, targetPosition.x, ref velocity_x, SMOOTH_TIME);
                    currPosition.y = Mathf.SmoothDamp(currPosition.y, targetPosition.y, ref velocity_y, SMOOTH_TIME);
                    trans.localPosition = currPosition;
                    // Marks the effect done after 0.2 s, whether or not SmoothDamp has fully
                    // reached the target.
                    if (Time.time - fStartTime > SMOOTH_TIME)
                    {
                        IsDone = true;
                    }
                }
                break;
        }        
    }

    /// <summary>
    /// Releases the icon by the name it was loaded with, then destroys the object.
    /// </summary>
    public override void Free()
    {
        Resource.FreeIcon(strIcon);
        trans.SetParent(null);
        GameObject.Destroy(gameObject);
    }
}
