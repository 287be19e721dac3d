/*
 * Runs a scripted turret that fires a fixed skill at live units standing in its attack zone, but
 * holds fire while any live unit is inside its own zone. TurretesAttack drives a group of turrets
 * inside one cutscene. For each turret that can fire, it clears bodies from the own zone and
 * focuses the camera. It then waits for idle and plays the in, primary and out animations, dealing
 * damage between in and primary. Finally it removes the fade marks. Play attaches
 * IgAudioSourceControl and IgTurretEventHandler to the animated body before playing.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class IgTurret : MonoBehaviour
{
    public IgZone attackZone;
    public IgZone ownZone;

    public GameObject hatch;
    public string weapon;

    IgSkill skill;

    const string skillName = "w_flameturret_1";

    /// <summary>
    /// The hatch starts hidden. The skill is built once as a world skill with its parameters
    /// computed, and DoDamage reuses it. The weapon prefab is attached only when a Wp_R transform
    /// exists.
    /// </summary>
    void Start() {
        Util.SetActiveSafe(hatch, false);
        skill = IgSkill.CreateSkill(IgDatabase.instance.FindSkill(skillName), IgSkill.Type.World);
        skill.CalculateParametersFull();
        string dummy = "skill1";
        var wp_r = IgUtils.FindTransform("Wp_R", transform);
        if (wp_r) {
            IgUtils.InstantiatePrefab("Prefabs/Weapon/" + weapon + "_R", dummy, wp_r.gameObject, true);
        }
    }

    /// <summary>
    /// A live unit in ownZone blocks the attack whatever its team. Otherwise the method returns
    /// true as soon as one live unit is in attackZone. A null attackZone never fires.
    /// </summary>
    public bool CheckAttack() {
        if (ownZone != null)
            foreach (var unit in IgUnit.aliveUnits)
                if (ownZone.Check(unit.coord))
                    return false;

        if (attackZone == null)
            return false;

        foreach (var unit in IgUnit.aliveUnits) {
            if (attackZone.Check(unit.coord))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Buries bodies and marks each own-zone cell for body fading before affecting objects there.
    /// AfterAttack removes those marks, so the two calls must be paired.
    /// </summary>
    public void BeforeAttack() {
        if (ownZone != null) {
            foreach (var cell in ownZone.cells) {
                IgGame.i.BuryDeadBodyInCell(cell);
                IgCombat.i.AddFadeDeadBodiesCell(cell);
            }
            IgCombat.i.AffectObjects(null, ownZone.cells, 0);
        }
    }

    public void AfterAttack() {
        if (ownZone != null) {
            foreach (var cell in ownZone.cells) {
                IgCombat.i.RemoveFadeDeadBodiesCell(cell);
            }
        }
    }

    /// <summary>
    /// Yields once per frame until the animation stops. Without an Animation child it ends at once,
    /// so the sequence moves straight on.
    /// </summary>
    public IEnumerator Play(string anim) {
        var bodyAnimation = GetComponentInChildren<Animation>();
        if (bodyAnimation == null) yield break;
        if (bodyAnimation.gameObject.GetComponentIfExist<IgAudioSourceControl>() == null) {
            bodyAnimation.gameObject.AddComponent<IgAudioSourceControl>();
        }
        if (bodyAnimation.gameObject.GetComponentIfExist<IgTurretEventHandler>() == null) {
            bodyAnimation.gameObject.AddComponent<IgTurretEventHandler>();
        }
        bodyAnimation.Play(anim);
        while (bodyAnimation.isPlaying) {
            yield return null;
        }
    }

    /// <summary>
    /// Applies the skill to each live unit in attackZone and affects objects in all its cells. It
    /// then highlights the cells that map to graph nodes.
    /// </summary>
    public void DoDamage() {
        if (attackZone == null)
            return;

        foreach (var unit in IgUnit.aliveUnits) {
            if (attackZone.Check(unit.coord)) {
                DoDamage(unit);
            }
        }
        {
            var cells = attackZone.cells;
            IgCombat.i.AffectObjects(null, cells, 0);
            {
                // imap is sized for every cell, then compacted. Cells with no graph node give a
                // negative index and are skipped. For example, 5 cells with 2 off-graph give imi
                // 3, and the array is trimmed to 3 entries.
                var imap = new int[cells.Length];
                int imi = 0;
                foreach (var coord in cells) {
                    var i = IgGame.i.graph.FindNodeIndexAt(coord);
                    if (i >= 0) {
                        imap[imi++] = i;
                    }
                }
                if (imi < imap.Length) {
                    System.Array.Resize(ref imap, imi);
                }
                IgSceneUI.instance.ShowAffectedBySkill(imap, IgGame.instance.graph, false);
            }
        }
    }

    void DoDamage(IgUnit target) {
        if (target != null && target.alive && skill != null) {
            target.InterruptFollowPath();
            IgCombat.i.UseSkill(skill, target, false);
        }
    }

    /// <summary>
    /// The first pass avoids opening a cutscene when no turret would fire. CheckAttack runs again
    /// for each turret because an earlier turret's damage can change the set of live units. In
    /// turbo mode the camera move is skipped.
    /// </summary>
    public static IEnumerator TurretesAttack(IgTurret[] turretes) {
        if (turretes.Any(t => t.CheckAttack()) == false)
            yield break;

        using (new IgMissionScript.Cutscene(true))
            foreach (var t in turretes) {
                if (t.CheckAttack() == false)
                    continue;

                t.BeforeAttack();

                if (IgCombat.i.turboMode == false) {
                    yield return IgCamera.i.AddThread(new IgCameraLookAt(t.gameObject, 2f) & new IgCameraZoom(0f, 2f));
                }

                yield return IgMissionScript.WaitForIdle();
                yield return t.Play("in");
                t.DoDamage();
                yield return t.Play("primary");
                yield return t.Play("out");
                t.AfterAttack();
            }
    }
}
