/*
 * Displays a value as a row of count pips. The PackedSprite on this object is the first pip, and
 * Awake clones it count-1 times as children placed by EZScreenPlacement at multiples of offset.
 * Setting value stores its absolute value and flags a refresh that Update applies, and pip i
 * counts as filled when the value exceeds i.
 */
using UnityEngine;

using LORROTEC.FendeTia.Ai.Units;

[RequireComponent(typeof(PackedSprite))]
public class IgUnitInfoArmor : MonoBehaviour {
	private PackedSprite[] sprites;
	private int val;
	private bool needUpdate;
	
	public int count = 5;
	public Vector3 offset = new Vector3(20f, 10f, 0.01f);
	
	private void Awake () {
		IgMath.UpdateMax(ref count, 1);
		sprites = new PackedSprite[count];
		sprites[0] = GetComponent<PackedSprite>();
		for (int i = 1; i < count; i++) {
			// Pip i sits i*offset from the base; with the default offset the third pip (i 2) is at
			// screen offset (40, 20).
			sprites[i] = MakeSprite(sprites[0], offset*i);
		}
	}
	
	public bool visible {
		set { IgUtils.ForeachRecursively(gameObject, o => {
			if (o.renderer != null) o.renderer.enabled = value; }); }
	}

	public bool isFloating
	{
		get { return GetComponent<EZScreenPlacement>() == null; }
	}
	
	public int value {
		set {
			val = Mathf.Abs(value);
			needUpdate = true;
		}
	}

	void Update()
	{
		if (needUpdate) {
			needUpdate = false;
			for (int i = 0; i < sprites.Length; ++i) {
				bool v = val > i;
				// With a multi-frame first animation, frame 1 draws filled pips and frame 0 empty
				// ones, all rendered; otherwise empty pips are hidden. E.g. value 3 with 5 pips
				// fills pips 0-2.
				if (sprites[i].animations.Length > 0 && sprites[i].animations[0].GetFrameCount() > 1) {
					UVAnimation animation = sprites[i].animations[0];
					sprites[i].SetUVs(animation.GetFrame(v ? 1 : 0).uvs);
					sprites[i].SetRenderableRecursively(true);
				} else {
					sprites[i].SetRenderableRecursively(v);
				}
				// Clones are given the base sprite's render camera again on every refresh.
				if (i > 0)
					sprites[i].SetCamera(sprites[0].RenderCamera);
			}
		}
	}

	private static PackedSprite MakeSprite(PackedSprite baseSprite, Vector3 offset)
	{		
		GameObject obj = new GameObject();
		obj.transform.parent = baseSprite.transform;
		obj.transform.localPosition = new Vector3(0f, 0f, offset.z);
		obj.transform.localScale = Vector3.one;
		obj.transform.localRotation = Quaternion.identity;
		obj.layer = baseSprite.gameObject.layer;
		
		// Uses the base sprite's runtime type, so a derived sprite class is cloned as that class.
		PackedSprite result = (PackedSprite)obj.AddComponent(baseSprite.GetType());
		result.Copy(baseSprite);
		result.SetMaterial(baseSprite.renderer.sharedMaterial);
		result.RenderCamera = baseSprite.RenderCamera;
		
		EZScreenPlacement screen = obj.AddComponent<EZScreenPlacement>();
		screen.ignoreZ = true;
		screen.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
		screen.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
		screen.relativeObject = baseSprite.transform;
		screen.realScreenPos = offset;
		screen.SetCamera(baseSprite.RenderCamera);
		
		return result;
	}
}
