/*
 * Declares an input module that reports the GameObject its raycast hit.
 */
using UnityEngine;

namespace UI4
{
    public interface IExtensionInputModule
    {
        GameObject RaycastedGameObject();
    }
}
