/*
 * Marks a GameObject with a marker component: Add attaches at most one instance and skips objects
 * that already have one, while Check reports whether any is present.
 */
using UnityEngine;

[AddComponentMenu("IG/Object Without Contour")]
public class IgObjectWithoutContour : MonoBehaviour
{
    public static void Add(GameObject obj)
    {
        var list = obj.GetComponents<IgObjectWithoutContour>();
        if (list != null && list.Length > 0)
        {
            return;
        }
        obj.AddComponent<IgObjectWithoutContour>();
    }

    public static bool Check(GameObject obj)
    {
        var list = obj.GetComponents<IgObjectWithoutContour>();
        return list != null && list.Length > 0;
    }
}
