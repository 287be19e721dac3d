/*
 * Inspector-set data only: coordinates, a half-transparent white draw color, difficulty, unit id,
 * perception state and a hide flag.
 */
using LORROTEC.FendeTia.Ai.Units;
using UnityEngine;

public class IgUnitsVisibilitySelector : MonoBehaviour
{
    public IgCoord[] coords;
    public Color drawColor = new Color(1, 1, 1, 0.5f);
    public IgMissionDifficulty diff = IgMissionDifficulty.HARD;
    public string unitId = null;
    public PerceptionState ps;
    public bool hide = false;
}
