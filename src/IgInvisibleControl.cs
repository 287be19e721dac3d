/*
 * A control with no visual states or transitions that passes pointer input on to its input
 * delegate and sizes a box collider on request. Sizing adds a collider when none exists and then
 * treats it as a BoxCollider. On destroy it detargets itself from UIManager and, during play,
 * retags the object before base cleanup.
 */
using UnityEngine;

/// <summary>
/// Invisible button
/// </summary>
[AddComponentMenu("EZ GUI/Controls/Invisible Control")]
public class IgInvisibleControl : ControlBase {

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (inputDelegate != null) inputDelegate(ref ptr);
	}
	
	public override string[] States { get { return null; } }
		
	public override EZTransitionList GetTransitions(int index) { return null; }

	public override EZTransitionList[] Transitions { get { return null; } set { } }
	
	/// <summary>
	/// The sprite argument is not used; only width and height are applied, with zero depth.
	/// </summary>
	public void UpdateColliderBySprite(float newWidth, float newHeight, SpriteRoot sprite)
	{
		SetColliderSize(newWidth, newHeight);
	}
	
	public void SetColliderSize(float newWidth, float newHeight)
	{
		if(!collider) AddCollider();
		var boxCollider = (BoxCollider)collider;
		boxCollider.size = new Vector3(newWidth, newHeight, 0f);
	}
	
	public void SetColliderSize(float newWidth, float newHeight, float def)
	{
		if(!collider) AddCollider();
		var boxCollider = (BoxCollider)collider;
		boxCollider.size = new Vector3(newWidth, newHeight, def);
	}
	
	
	
	public override void OnDestroy ()
	{
		if(UIManager.IsInstantiated) UIManager.instance.Detarget(this);
		
		if(Application.isPlaying) gameObject.tag = "DEST";
		
		base.OnDestroy ();
	}
}
