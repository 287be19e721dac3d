/*
 * Holds a unit's combat state. Health, AP and armor are private and serialized, and the change
 * counters and teams are open fields. Each setter returns early on an unchanged value. Otherwise
 * it assigns inside an IgUnit.AnticheatUnitHashChecker scope, then calls unit.Modified().
 */
using UnityEngine;

[SaveGameSerialize]
public struct IgUnitState
{
    [Serialize]
    private int health;

    [Serialize]
    private int ap;

    [Serialize]
    private int armor;

    public int healthChange;
    public int apChange;
    public int apChangeCurrent;
    public int moveCostChange;
    public int rangeChanged;
    public IgTeam currentTeam;
    public IgTeam originalTeam;

    public int GetHealth()
    {
        return health;
    }

    /// <summary>
    /// This is a struct, so calling a setter on a copy updates only that copy, although
    /// unit.Modified() still runs.
    /// </summary>
    public void SetHealth(int v, IgUnit unit)
    {
        if (health == v)
            return;

        using (new IgUnit.AnticheatUnitHashChecker(unit))
            health = v;

        unit.Modified();
    }

    public int GetAP()
    {
        return ap;
    }
    public void SetAP(int v, IgUnit unit)
    {
        if (ap == v)
            return;

        using (new IgUnit.AnticheatUnitHashChecker(unit))
            ap = v;

        unit.Modified();
    }

    public int GetArmor()
    {
        return armor;
    }
    public void SetArmor(int v, IgUnit unit)
    {
        if (armor == v)
            return;

        using (new IgUnit.AnticheatUnitHashChecker(unit))
            armor = v;

        unit.Modified();
    }  
}
