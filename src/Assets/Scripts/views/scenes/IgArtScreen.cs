/*
 * A full-screen art viewer. Show releases the previous texture and loads the named texture from
 * "Art/" through IgResources. It puts the texture on a private material clone, sizes the sprites
 * to the render camera and brings the panel in. SetHideByClick arms a click handler and a
 * coroutine that hide on a click, "End Turn" or escape. Hide dismisses the panel and unloads the
 * texture once dismissal completes. Start finds the camera, and any later camera change resizes
 * the sprites again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IgArtScreen : IgSingletonMonoBehaviour<IgArtScreen>, IUseCamera {
	#region Constants

	#endregion
	#region Variables

	// --- inspector variables ---
	[SerializeField]
	private UIPanelBase panel;
	[SerializeField]
	private SimpleSprite artSprite;
	[SerializeField]
	private SimpleSprite background;
	[SerializeField]
	private IgGUIInputHelper control;
	// --- public variables ---

	// --- private variables ---
	bool				shown = false;
	Camera				renderCamera = null;
	Material			materialClone = null;
	Texture				artTexture = null;
	#endregion
	#region  Properties

	//------------------- interface ---------------------
	public bool isShown { get { return shown; } }

	#endregion
	#region  Methods

	//------------------- IgSingletonMonoBehaviour -------------------
	public override bool Awake() {
		if(!base.Awake()) {
			return false;
		}

		// Cloned so that assigning the art texture affects only this sprite, not the shared
		// material asset.
		materialClone = new Material(artSprite.renderer.sharedMaterial);
		artSprite.renderer.sharedMaterial = materialClone; 

		return true;
	}
	void Start() {
		FindCamera(this, ref renderCamera);
		ResizeSprites();
	}
	public override void OnDestroy() {
		base.OnDestroy(); 
		UnloadTexture();
		IgUtils.SafeDestroyImmediate<Material>(ref materialClone);
	}
	void UnloadTexture() {
		if(artTexture == null) { return; }
		materialClone.mainTexture = null;

		// Released through IgResources, which loaded it.
		IgSingletonClassic<IgResources>.i.Unload(artTexture);
		artTexture = null;
	}

	// ------------ public -----------
	public void Show(string artName) {
		// cleanup previous texture 
		UnloadTexture();

		// load new texture
		artTexture = IgSingletonClassic<IgResources>.i.Load("Art/" + artName) as Texture;
		// On a failed load nothing else changes, but the previous texture has already been
		// unloaded.
		if(artTexture == null) { return; }
		materialClone.mainTexture = artTexture;

		ResizeSprites();

		if(!shown) {
			panel.BringIn();
		}
		shown = true;
	}

	public void SetHideByClick() {
		control.Clicked = Hide;
		StopCoroutine("WaitKeyPressed");
		StartCoroutine("WaitKeyPressed");

	}

	IEnumerator WaitKeyPressed() {
		// The loop ends when Clicked is cleared (Hide already ran) or a key is pressed; only in
		// the key case does it call Hide.
		while(control.Clicked != null && !IgSingletonClassic<IgInputManager>.i.GetButtonDown("End Turn") && !IgSingletonClassic<IgInputManager>.i.GetEscapeDown()) {
			yield return null;
		}
		if(control.Clicked != null) {
			Hide();
		}
	}
	public void Hide() {
		control.Clicked = null;
		if(shown) {
			panel.Dismiss();
			panel.onDismissed += () => { 
				UnloadTexture();
				shown = false;
			};
		}
	}
	public static void ResizeSprite(Camera renderCamera, SimpleSprite sprite, float textureRatio, bool inner) {
		if(renderCamera == null) { return; }

		Texture texture = sprite.renderer.sharedMaterial.mainTexture;
		if(texture != null) {
			// Maps the sprite to the whole texture, with the lower-left pixel at (0, height).
			sprite.SetPixelToUV(texture.width, texture.height);
			sprite.SetPixelDimensions(new Vector2(texture.width, texture.height));
			sprite.SetLowerLeftPixel(new Vector2(0, texture.height));
		}

		float screenHeight = renderCamera.orthographicSize * 2;
		float screenWidth = renderCamera.orthographicSize * 2 * renderCamera.aspect;
		// Example: aspect 1.78 with ratio 16/9 and inner true fits the height, so the art sits
		// inside the screen. Background ratio 1 with inner false fits the width, giving a square
		// that covers the screen.
		if((renderCamera.aspect >= textureRatio) == inner) {
			sprite.SetSize(screenHeight * textureRatio, screenHeight);
		} else {
			sprite.SetSize(screenWidth, screenWidth / textureRatio);
		}
	}
	void ResizeSprites() {
		ResizeSprite(renderCamera, artSprite, 16f / 9f, true); 
		ResizeSprite(renderCamera, background, 1f, false);
	}

	//------------------- IUseCamera -------------------
	public static void FindCamera(MonoBehaviour obj, ref Camera renderCamera) {

		if(renderCamera == null)
		{
			// Borrows the camera from another IUseCamera component on the same object, skipping
			// obj itself. If none has one, it falls back to UIManager.
			Component[] cs = obj.GetComponents(typeof(IUseCamera));
			foreach(Component c in cs)
			{
				IUseCamera ic = c as IUseCamera;
				if(ic != (IUseCamera)obj && ic.RenderCamera != null)
				{
					renderCamera = ic.RenderCamera;
					break;
				}
			}
		}
		if(renderCamera == null) {
			renderCamera = UIManager.FindCamera(obj.gameObject, Util.MainCamera);
		}
	}

	public Camera RenderCamera {
		get { return renderCamera; } 
		set { SetCamera(value); }
	}

	public void UpdateCamera() {
		SetCamera(renderCamera);
	}
	public void SetCamera()
	{
		SetCamera(renderCamera);
	}
	public void SetCamera(Camera c)
	{
		// A null camera is ignored, and the previous camera is kept.
		if(c == null) { return; }

		renderCamera = c;

		ResizeSprites();
	}

	
	#endregion
}
