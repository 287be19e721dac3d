/*
 * Declares a registered object that exposes its GameObject and whether it may unregister.
 */
using UnityEngine;

namespace UI4
{
    public interface IHaveRegister
    {
        bool CanUnregister { get; }
        GameObject gameObject { get; }
    }
}
