/*
 * Base for skill effects, which receive their owning unit on activation.
 */
using UnityEngine;

public abstract class IgSkillFx : MonoBehaviour
{
    public int refCounter;

    public abstract void OnActivate(IgUnit unit);
}
