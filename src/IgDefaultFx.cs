/*
 * Skill effect whose activation does nothing, for effects needing no per-unit setup.
 */
using UnityEngine;

public class IgDefaultSkillFx : IgSkillFx
{
    public override void OnActivate(IgUnit unit)
    {
        
    }
}
