/*
 * Component holding an array of unit skill zones set on a model.
 */
using UnityEngine;

public class IgZonesInModel : MonoBehaviour
{
    public IgUnit.SkillZone[] skillZones;
}
