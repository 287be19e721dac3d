/*
 * A thrown object that leaves a dropped object on its landing cell. It holds its damage task until
 * the object lands, then releases the task, hides its own renderers and places the skill's drop
 * object. Units touching the new object are processed, and the cells are processed only when no
 * unit was and the cell already held a drop object affected by skills.
 */
using UnityEngine;

public class IgThrowableMine : IgThrowableObject
{
	public override void OnStart()
	{
		if(task != null)
		{
			// Makes the task wait for the OnExternalEvent call that OnFire sends when the object
			// lands.
			task.WaitForExternalEvent();
		}
		base.OnStart();
	}
	
	/// <summary>
	/// Created once as a static delegate and used to hide every renderer under the mine.
	/// </summary>
	static IgUtils.ForeachAction foa = delegate(GameObject o)
	{
		if(o.renderer != null)
			o.renderer.enabled = false;
	};
	
	public override void OnFire()
	{
		base.OnFire();
		if(task != null)
			task.OnExternalEvent();
		
		IgUtils.ForeachRecursively(gameObject, foa);
		
		if(task.skill.dropObject != null)
		{
			IgCoord targetCell = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(transform.position);
			IgCombat.DropObject oldDropObject = IgSingletonMonoBehaviour<IgCombat>.i.FindDropObjectAt(targetCell);
			IgCombat.DropObject newDropObject = IgSingletonMonoBehaviour<IgCombat>.i.AddDropObject(task.skill, targetCell);
			// Keeps only the yaw of the thrown object, so the placed object stands upright.
			newDropObject.model.transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
			bool processed = false;
			foreach(IgUnit u in IgSingletonMonoBehaviour<IgCombat>.i.CheckDropObjectContact(newDropObject))
			{
				if(IgSingletonMonoBehaviour<IgCombat>.i.ProcessDropObjectContact(newDropObject, u))
				{
					processed = true;
				}
			}
			if(oldDropObject != null && oldDropObject.desc.raw.affected_by_skills != 0 && !processed)
			{
				IgSingletonMonoBehaviour<IgCombat>.i.ProcessDropObjectOnCells(newDropObject, new IgCoord[] { targetCell }, 0);
			}
		}
	}

	public override void OnFinish()
	{
		DestroyObject(gameObject);
	}
}
