/*
 * Attaches a trap effect to the unit's child object named by trap_anchor, matched without regard
 * to case, and keeps the effect at that object's x and z with y snapped to the grid cell height.
 * Boss units track it in Update and all others in LateUpdate, where the first frame with a locator
 * also plays a hit reaction on the unit. The effect destroys itself once its unit is gone.
 */
using UnityEngine;
using System;

public class IgTrapFx : IgSkillFx
{
	public GameObject locator;
	public IgUnit unit;
	public bool playHit = false;
	public bool useUpdate = false;

    public override void OnActivate(IgUnit unit)
    {
	    this.unit = unit;
	   
        IgUtilsExtensions.FindRecursively(unit.gameObject, delegate(GameObject x)
        {
            if (x.name.Equals(unit.parms.raw.resources.trap_anchor, StringComparison.InvariantCultureIgnoreCase))
            {
                locator = x;
                return true;
            }
            return false;
        });

		if (locator != null) UpdatePosition();
		
		useUpdate = unit.parms.clas == IgUnit.Class.Boss;
        playHit = true;
    }
    
    private void UpdatePosition()
    {
		IgGrid grid = IgGrid.i;
		Vector3 v = locator.transform.position;
		int cellIndex = grid.FindCellIndexAt(v);
		// Outside the grid (index -1), the height falls back to 0.
		v.y = cellIndex == -1 ? 0f : grid[cellIndex].height;
		transform.position = v;
    }
    
    private void LateUpdate()
    {
    	if(useUpdate) return;
		if (unit == null)
        {
			GameObject.DestroyObject(gameObject);
			return;
        }
        if (locator != null) 
        {
            if (playHit)
            {
                unit.animator.PlayHit(false);
                playHit = false;
            }
            UpdatePosition();
        }
    }
    
	private void Update()
    {
    	if(!useUpdate) return;
    	if (unit == null)
        {
			GameObject.DestroyObject(gameObject);
			return;
        }
        if (locator != null)
        {
        	UpdatePosition();
        }
    }
}
