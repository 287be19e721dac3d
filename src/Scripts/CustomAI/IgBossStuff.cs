/*
 * Picks target zones and cells for boss units and has IgCombat use their skills. Desperado's
 * primary uses the left or right custom zone, and its test wrapper alternates sides through a
 * static flag. Secondary B fires at up to three distinct random cells. Aden's routine runs as a
 * coroutine that turns toward a wall, plays an idle, then uses secondary B on itself.
 */
using LORROTEC.FendeTia.Ai.Units;
using System.Collections;
using System.Linq;
using UnityEngine;

public static class IgBossStuff
{
    /// <summary>
    /// Static, so it is shared by every desperado; each test call flips it, alternating left,
    /// right, left.
    /// </summary>
    static bool DesperadoPrimarySide = false;
    public static bool DesperadoPrimary(IgUnit desperado, bool leftSide)
    {
        var skill = leftSide ? "primary_left" : "primary_right";
        var zone = desperado.GetSkillCustomZone(skill);
        if (!zone)
        {
            return false;
        }
        // Stores the chosen side's zone under "primary" before the skill fires at its first cell.
        desperado.SetSkillCustomZone("primary", zone);
        IgCombat.i.UseSkill(desperado.parms.primary, zone.cells[0]);
        return true;
    }

    public static void DesperadoPrimaryTest(IgUnit desperado)
    {
        DesperadoPrimary(desperado, DesperadoPrimarySide);
        DesperadoPrimarySide = !DesperadoPrimarySide;
    }

    public static bool DesperadoSecondaryATest(IgUnit desperado)
    {
        var skill = "primary_left";
        var zone = desperado.GetSkillCustomZone(skill);
        if (!zone)
        {
            return false;
        }
        // RandomItem returns an index rather than an element, so it is used to index cells.
        var i = IgMath.RandomItem(zone.cells);
        IgCombat.i.UseSkill(desperado.parms.secondaryA, zone.cells[i]);
        return true;
    }

    public static bool DesperadoSecondaryB(IgUnit desperado)
    {
        var zone = desperado.GetSkillCustomZone(desperado.parms.secondaryB);
        if (!zone)
        {
            return false;
        }

        // Filter valid ones.
        var cells = zone.cells;
        // Keeps only cells whose id exists in the grid and that hold no drop object.
        var validCells = cells.Where(c =>
            IgGrid.i.FindCellIndexById(c.id) != -1 &&
            IgCombat.i.FindDropObjectAt(c) == null).ToArray();

        // Add them one by one.
        var result = new IgCoord[] { IgCoord.invalid, IgCoord.invalid, IgCoord.invalid };
        var counter = 0;
        while (validCells.Length > 0 && counter < result.Length)
        {
            var index = IgMath.RandomItem(validCells);
            result[counter++] = validCells[index];
            // Removing the picked cell stops it being chosen twice.
            IgUtils.ArrayRemoveAt(ref validCells, index);
        }
        if (counter > 0)
        {
            IgCombat.i.UseSkill(desperado.parms.secondaryB, result);
            return true;
        }

        return false;
    }
    public static void AdenAngerHealth(IgUnit aden)
    {
        RadicalRoutine.Create(AdenAngerHealthImpl(aden)).Run();
    }
    private static IEnumerator AdenAngerHealthImpl(IgUnit aden)
    {
            var point = aden.position;
            // bestDirection is a yaw, and facing a point 5 units along it turns Aden toward the
            // wall.
            var foundDirection = SamBossAssaultAi.FindBestWall(point, aden.angle, out var bestDirection, true);
            var aname = string.Empty;
            if (foundDirection)
            {
                aden.FaceTarget(point + IgMath.YawToDirection(bestDirection) * 5f);
                while (aden.IsBusy())
                {
                    yield return null;
                }
                // Range(0, 2) yields 0 or 1, so each idle is equally likely.
                aname = UnityEngine.Random.Range(0, 2) != 0 ? "special_idle_2" : "special_idle_1";
            }
            else
            {
                aname = "transitional";
            }

            var length = aden.animator.PlaySpecialIdle(aname);
            // Waits for the length returned by the animation before the skill is used.
            yield return new WaitForSeconds(length);
            IgCombat.instance.UseSkill(aden.parms.secondaryB, aden, false);
            yield break;
    }
}
