/*
 * Describes one unit for save games by its stat id, experience, ammunition ids, item slots and
 * uuid. The number of item slots comes from the ammunition, and ResizeItems brings items to that
 * count. Clone copies the arrays. Equals and Compare differ in which fields they check.
 */
using System;
using UnityEngine;

[Serializable, SaveGameSerialize]
public class IgUnitDesc
{
    public IgUnitDesc()
    {
    }

    [Serialize]
    public int exp = 0;

    // клонировали, а кого-бы и не надо было - неволевое убийство
    [DoNotSerialize]
    public bool allClonesDied = false;

    /// <summary>
    /// Any positive experience means an upgrade is pending.
    /// </summary>
    [DoNotSerialize]
    public bool NeedUpgradeByExp
    {
        get
        {
            return exp > 0;
        }
    }

    /// <summary>
    /// Recomputed from the database on each read. Unknown ids and ammunition not meant for statId
    /// add nothing. For example, two fitting entries with slot_change 2 and 1 give 3.
    /// </summary>
    [DoNotSerialize]
    public int ItemsCount
    {
        get
        {
            if (ammunitions == null)
                return 0;

            int ret = 0;

            for (int i = 0; i < ammunitions.Length; ++i)
            {
                var optAmmo = IgDatabase.i.FindAmmunitionById(ammunitions[i]);
                if (optAmmo == null) continue;
                if (!optAmmo.IsAmmunitionFor(statId)) continue;

                ret += optAmmo.slot_change;
            }

            return ret;
        }
    }

    [Serialize]
    public string statId;

    [Serialize]
    public string[] ammunitions;

    [Serialize]
    public string[] items;

    [Serialize]
    public string uuid = string.Empty;

    /// <summary>
    /// Array.Resize keeps existing entries up to the new size and pads with nulls, so shrinking
    /// drops trailing items.
    /// </summary>
    public void ResizeItems()
    {
        int size = ItemsCount;

        if (items == null)
            items = new string[size];
        else
            Array.Resize(ref items, size);
    }

    /// <summary>
    /// Array copies are shallow but separate, so editing the clone's arrays leaves the original
    /// alone. allClonesDied is carried over although it is not serialized.
    /// </summary>
    public IgUnitDesc Clone()
    {
        var ret = new IgUnitDesc();
        ret.statId = statId;

        if (ammunitions != null)
            ret.ammunitions = ammunitions.Clone() as string[];
        if (items != null)
            ret.items = items.Clone() as string[];
        ret.exp = exp;
        ret.uuid = uuid;
        ret.allClonesDied = allClonesDied;
        return ret;
    }

    /// <summary>
    /// Ignores exp and uuid. items and ammunitions are passed to ArrayCompare with different third
    /// arguments.
    /// </summary>
    public bool Equals(IgUnitDesc od)
    {
        if (od == null)
            return false;

        if (statId != od.statId)
            return false;

        if (!IgUtils.ArrayCompare(items, od.items, true))
            return false;

        if (!IgUtils.ArrayCompare(ammunitions, od.ammunitions, false))
            return false;

        return true;
    }

    /// <summary>
    /// Unlike Equals, this also requires equal exp, and equal uuid unless the uuid argument is
    /// false. Two nulls compare equal.
    /// </summary>
    public static bool Compare(IgUnitDesc a, IgUnitDesc b, bool uuid = true)
    {
        if (a == null && b == null)
            return true;

        if (a == null || b == null)
            return false;

        if (a.statId != b.statId)
            return false;

        if (a.exp != b.exp)
            return false;

        if (uuid)
        {
            if (a.uuid != b.uuid)
                return false;
        }

        if (!IgUtils.ArrayCompare(a.ammunitions, b.ammunitions, false))
            return false;

        if (!IgUtils.ArrayCompare(a.items, b.items, true))
            return false;

        return true;
    }
}
