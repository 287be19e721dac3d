using UnityEngine;

/// <summary>
/// Юнити не отображает размер иерархически, приходится использовать эту заглушку.
/// </summary>
[ExecuteInEditMode]
public class IgBoundingBox : MonoBehaviour
{
    /// <summary>
    /// Size is set by hand, since Unity does not show it hierarchically; col is its display colour.
    /// </summary>
    public Vector3 size;
    public Color col = Color.red;
}
