/*
 * Holds static GUIStyle fields shared by UI code, plus a private flag.
 */
using UnityEngine;

public class CommonStyle
{
    public static GUIStyle orangeSquareBtnStyle;
    public static GUIStyle borderStyle;
    public static GUIStyle sliderBarStyle;
    public static GUIStyle loginBtnStle;
    private static bool hadLoadStyle = false;
}
