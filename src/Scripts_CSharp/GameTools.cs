/*
 * Static helpers for building UI: one clones a prefab under a parent, the other finds a named
 * child and returns one of its components.
 */
using UnityEngine;

/// <summary>
/// 工具方法
/// </summary>
public static class GameTools
{
    private static Transform temp;

    /// <summary>
    /// 添加资源
    /// </summary>
    public static GameObject AddChild(Transform parent, GameObject prefab)
    {
        GameObject child = GameObject.Instantiate(prefab) as GameObject;
        if (child != null && parent != null)
        {
            Transform t = child.transform;
            // worldPositionStays false keeps the prefab's local transform values under the new
            // parent; only the root clone takes the parent's layer.
            t.SetParent(parent, false);
            child.layer = parent.gameObject.layer;
        }
        return child;
    }

    /// <summary>
    /// 查找Component
    /// </summary>
    public static T GetComponent<T>(this Transform trans, string name)
    {
        // If no child has that name, default(T) is returned, which is null for reference types.
        temp = trans.FindChild(name);
        if (temp == null)
        {
            return default(T);
        }
        return temp.gameObject.GetComponent<T>();
    }
}
