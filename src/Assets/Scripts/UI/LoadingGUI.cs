/*
 * Loading screen whose Open and Close only show and hide its GameObject; Init and GUIEvent do
 * nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LoadingGUI : IGUI
{
    static Rect rect;

    public override void Close()
    {
        gameObject.SetActive(false);
    }

    public override void Open()
    {
        base.Open();
        gameObject.SetActive(true);
    }

    public override void Init()
    {

    }

    public override void GUIEvent(int eventType)
    {
    }
}
