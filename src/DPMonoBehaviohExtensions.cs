using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class DPMonoBehaviohExtensions
{
    public static void DestroyChildrenImmediate(this Transform transform)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.DestroyImmediate(transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// True for null and for a destroyed Unity object.
    /// </summary>
    public static bool IsNull(this object obj)
    {
        return obj == null || (obj is UnityEngine.Object && (UnityEngine.Object)obj == null);
    }

    /// <summary>
    /// Calls action after delay seconds of game time, unless the behaviour is disabled first.
    /// </summary>
    public static void Invoke(this MonoBehaviour behaviour, Action action, float delay)
    {
        behaviour.StartCoroutine(InvokeAfter(action, delay));
    }

    static IEnumerator InvokeAfter(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    public static string ToDebugString<T>(this IEnumerable<T> list)
    {
        return "[" + string.Join(", ", list) + "]";
    }

    /// <summary>
    /// Makes rect a child of parent that fills it: anchors at the corners, no offsets, scale 1.
    /// </summary>
    public static void SetAndStretchToParentSize(this RectTransform rect, RectTransform parent)
    {
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = Vector2.zero;
        rect.localScale = Vector3.one;
    }
}
