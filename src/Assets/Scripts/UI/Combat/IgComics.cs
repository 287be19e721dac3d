/*
 * Plays a sequence of comic pages on a UI panel. ShowPages brings the panel in, and once it has
 * arrived the ProcessShowPages coroutine walks the page ids, running ProcessShowPage for each
 * page. Each page stacks its pictures one after another, plays each picture's pan animation, fades
 * an optional localized caption in and out, and dims the previous picture. Input handlers only
 * write pressedState and autoShowMode, and the coroutines poll these every frame. Caption fades
 * run on a separate IgCoroutine stepped from Update. When the pages end, Hide fades the pictures
 * out, unloads textures and invokes the finish callback once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgComics : IgSingletonMonoBehaviour<IgComics>
{
	private enum PressedState
	{
		Normal,
		Skip,
		Pause,
		Prev,
		Next,
	}

	/// <summary>
	/// One displayed picture: its container object, its own material copy, its loaded texture and
	/// clip, and its current dim and stroke levels.
	/// </summary>
	private class Picture
	{
		public GameObject go;
		public SimpleSprite sprite;
		public AnimationClip clip;
		public Animation moving;
		public Material material;
		public Texture texture;
		public float currFading;
		public float currStroke;

		/// <summary>
		/// fading maps linearly from brightness 1 to fadedFactor, so 0 gives full colour and 1
		/// gives half brightness. stroke drives the stroke alpha and alpha drives the overall
		/// alpha. The values are stored so a later fade-out can keep them while changing only
		/// alpha.
		/// </summary>
		public void SetupMode(float fading, float stroke, float alpha)
		{
			currFading = fading;
			currStroke = stroke;
			float oppFading = Mathf.Lerp(1f, fadedFactor, fading);
			material.SetColor("_Color", new Color(oppFading, oppFading, oppFading, alpha));
			material.SetColor("_FrameFactors", new Color(oppFading, oppFading, oppFading, 1f));
			material.SetColor("_StrokeFactors", new Color(oppFading, oppFading, oppFading, stroke));
		}

		/// <summary>
		/// Releases everything CreatePicture set up: the added move clip, the loaded clip and
		/// texture through IgResources, the per-picture material, and the container object.
		/// </summary>
		public void Destroy()
		{
			if (moving != null)
			{
				AnimationClip moveClip = moving.GetClip(moveClipName);
				if (moveClip != null)
				{
					moving.RemoveClip(moveClip);
					DestroyObject(moveClip);
				}
			}
			
			IgComics.UnloadResource(ref clip);
			IgComics.UnloadResource(ref texture);

			if (material != null)
				DestroyObject(material);
			if (go != null)
				DestroyObject(go);
		}
	}

	private const string resourcesPath = "Art/Comics/";

	private const string moveClipName = "move";

	private const int mainPictureWidth = 1920; 
	private const int mainPictureHeight = 1080;
	
	private const int borderWidth = 1920;
	private const int borderHeight = 1296;
	
	private const float depthStep = 0.5f;
	
	private const float fadedFactor = 0.5f;
	private const float dismissPeriod = 0.3f;

	private const float fadePeriod = 1f;
	private const float minWaitPeriod = 1f;
	private const float letterWaitPeriod = 1f;
	private const float showTextPeriod = 1f;
	private const float waitAfterText = 1f;

	private const float animationSpeed = 1.2f;
	
	private const float minDragOffet = 10f;
	private const float maxDragAngle = 60f;

	[SerializeField] private GameObject picturePrefab;
	[SerializeField] private UIPanel panel;
	[SerializeField] private SpriteText text;
	[SerializeField] private ControlBase skipControl;
	[SerializeField] private IgGUIInputHelper prevButton;
	[SerializeField] private IgGUIInputHelper pauseButton;
	[SerializeField] private IgGUIInputHelper nextButton;
	[SerializeField] private PackedSprite pauseButtonIcon;

	private readonly List<Picture> pictures = new List<Picture>();
	private Action onFinish;
	
	private IgCoroutine textAlphaCoroutine;
	
	/// <summary>
	/// Set to finish the running caption fade at once; each FadeText call resets it.
	/// </summary>
	private bool skipFadeTextAlpha = false;
	/// <summary>
	/// True until the user presses any control, which switches the current page to manual
	/// advancing.
	/// </summary>
	private bool autoShowMode = false;

	/// <summary>
	/// Swipe tracking for the skip area: dragMode is true once a start position has been recorded,
	/// and waitToDrag is false after a swipe has fired, until the next release, tap or move-off.
	/// </summary>
	private bool dragMode = false;
	private bool waitToDrag = false;
	private Vector3 startDragPos;
	
	private PressedState pressedStateValue;

	private Texture borderTexture;
	private Texture strokeTexture;
	
	private bool wasStarted = false;

	private PressedState pressedState
	{
		get
		{
			return pressedStateValue;
		}
		// Refreshes the pause icon only when the state actually changes.
		set
		{
			if (value == pressedStateValue)
				return;
			
			pressedStateValue = value;
			UpdatePauseButton();
		}
	}

	public override void OnDestroy()
	{
		UnloadResources();

		base.OnDestroy();
	}

	/// <summary>
	/// ShowPages may run before Unity calls Start, so it calls Start itself; the flag keeps the
	/// setup from running twice.
	/// </summary>
	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		
		skipControl.AddInputDelegate(SkipInputDelegate);
		
		prevButton.Clicked = OnPrevClick;
		pauseButton.Clicked = OnPauseClick;
		nextButton.Clicked = OnNextClick;
		
		panel.DismissImmediate();
		Util.SetActiveSafe(skipControl.gameObject, false);
	}

	public void ShowPages(string[] pages, Action finish)
	{
		if (!wasStarted)
			Start();

		onFinish = finish;

		// With no pages, nothing is shown and the callback runs immediately.
		if (pages == null)
		{
			if (onFinish != null)
			{
				onFinish();
				onFinish = null;
			}
		}
		else
		{
			text.Text = string.Empty;
			
			// Pages start only after the panel has finished its bring-in transition.
			panel.onBroughtIn += () => StartCoroutine(ProcessShowPages(pages));
			panel.BringIn();

			InitButton(prevButton);
			InitButton(pauseButton);
			InitButton(nextButton);
			UpdatePauseButton();
		}
	}
	
	void Hide()
	{		
		Util.SetActiveSafe(skipControl.gameObject, false);
		
		StartCoroutine(HideImpl());
	}

	/// <summary>
	/// Calls process with normalized progress measured in real time, so it ignores the game time
	/// scale. For example, with period 0.3 after 0.15 s it passes 0.5. It always ends with exactly
	/// one call with 1, either when the period elapses or as soon as skipped returns true.
	/// </summary>
	private IEnumerator ProcessByPeriod(float period, Action<float> process, Func<bool> skipped)
	{
		float t = Time.realtimeSinceStartup;
		while (true)
		{
			float dt = Time.realtimeSinceStartup - t;
			if (dt >= period || skipped())
			{
				process(1f);
				break;
			}
			process(dt / period);
			yield return null;
		}
	}

	private void InitButton(IgGUIInputHelper button)
	{
		PackedSprite[] sprs = button.gameObject.GetComponentsRecursively<PackedSprite>();
		foreach (PackedSprite spr in sprs)
		{
			spr.Start();
			if (spr.animations != null && spr.animations.Length > 0)
				spr.PlayAnim(0);
		}
	} 
	
	private IEnumerator HidePictures()
	{
		// Fades every picture's alpha from 1 to 0 over dismissPeriod, keeping each picture's dim
		// and stroke levels, then destroys the pictures. This cannot be skipped.
		yield return StartCoroutine(ProcessByPeriod(dismissPeriod, 
			delegate(float f)
			{
				foreach (var p in pictures)
					p.SetupMode(p.currFading, p.currStroke, 1f - f);
			}, () => false));

		DestroyPictures();
	}
	
	private IEnumerator HideImpl()
	{
		panel.Dismiss();

		yield return StartCoroutine(HidePictures());

		UnloadResources();

		if (onFinish != null)
		{
			onFinish();
			onFinish = null;
		}
	}

	/// <summary>
	/// Loads only when the slot is empty, so shared textures are loaded once and reused by later
	/// pictures.
	/// </summary>
	private static void LoadTextureResource(ref Texture texture, string path)
	{
		if (texture != null)
			return;
		
		texture = IgResources.i.Load(path) as Texture;
		if (texture == null)
			IgDebug.LogError("Missing texture '" + path + "'");
	}

	/// <summary>
	/// Clears the reference after unloading, so a later LoadTextureResource call loads the texture
	/// again.
	/// </summary>
	private static void UnloadResource<T>(ref T obj) where T: UnityEngine.Object
	{
		if (obj == null)
			return;
		
		IgResources.i.Unload(obj);
		
		obj = null;
	}

	private static AnimationClip LoadAnimationResource(string path)
	{
		AnimationClip res = IgResources.i.Load(path) as AnimationClip;
		if (res == null)
			IgDebug.LogError("Missing animation '" + path + "'");
		return res;
	}
	
	private void LoadResources()
	{
		LoadTextureResource(ref borderTexture, resourcesPath + "border");
		LoadTextureResource(ref strokeTexture, resourcesPath + "border_stroke");
	}

	private void DestroyPictures()
	{
		foreach (Picture p in pictures)
			p.Destroy();

		pictures.Clear();
	}

	private void UnloadResources()
	{
		DestroyPictures();
		
		UnloadResource(ref borderTexture);
		UnloadResource(ref strokeTexture);
	}

	private static Vector2 CenterOffset(Vector2 scale)
	{
		return new Vector2((1f - scale.x) * 0.5f, (1f - scale.y) * 0.5f);
	}
	
	/// <summary>
	/// Each picture gets its own material copy so that dimming one picture does not change the
	/// others. The main texture scale (1, 1.2) is centered by CenterOffset, which gives an offset
	/// of (0, -0.1).
	/// </summary>
	private Picture CreatePicture(string picturePath, float depth, string animationPath)
	{
		Picture res = new Picture();
		res.go = new GameObject("picture");
		res.go.transform.parent = panel.transform;
		res.go.transform.localPosition = new Vector3(0f, 0f, depth);

		GameObject pictureBgGO = picturePrefab.InstantiateGameObject();
		pictureBgGO.transform.parent = res.go.transform;
		res.sprite = pictureBgGO.GetComponentInChildrenSafe<SimpleSprite>();
		
		res.texture = null;
		LoadTextureResource(ref res.texture, resourcesPath + picturePath);
		res.material = new Material(res.sprite.renderer.sharedMaterial);
		res.sprite.renderer.sharedMaterial = res.material;
		res.material.mainTexture = res.texture;
		
		// Loads the border and stroke textures only for the first picture; later calls find them
		// already set.
		LoadResources();
		res.material.SetTexture("_FrameTex", borderTexture);
		res.material.SetTexture("_StrokeTex", strokeTexture);
		
		Vector2 mainTextureScale = new Vector2(1.0f, animationSpeed);
		res.material.mainTextureScale = mainTextureScale;
		res.material.mainTextureOffset = CenterOffset(mainTextureScale);
		
		Vector2 maskTextureScale = new Vector2(mainTextureScale.x * 0.544f, mainTextureScale.y * 0.492f);
		res.material.SetTextureScale("_MaskTex", maskTextureScale);
		res.material.SetTextureOffset("_MaskTex", CenterOffset(maskTextureScale));
		
		// New pictures start undimmed, with the stroke and alpha at full.
		res.SetupMode(0f, 1f, 1f);

		string animationsFolder = IgGameOptions.i.IsMobileGUIMode ? "Animations Mobile" : "Animations";
		res.clip = LoadAnimationResource(resourcesPath + animationsFolder + "/" + animationPath);
		res.moving = pictureBgGO.animation;
		if (res.clip != null)
		{
			// The clip is added under a fixed name so that skipping and Destroy can find it again.
			res.moving.AddClip(res.clip, moveClipName);
			res.moving.Play(moveClipName);
			AnimationState moveState = res.moving[moveClipName];
			if (moveState != null)
				moveState.speed = animationSpeed;
		}

		pictures.Add(res);

		return res;
	}

	/// <summary>
	/// A missing page id moves forward. Prev steps back one page, or ends the comic if the current
	/// page is the first one. Any other outcome moves on to the next page. The state is reset to
	/// Normal before each page.
	/// </summary>
	private IEnumerator ProcessShowPages(string[] pages)
	{
		Util.SetActiveSafe(skipControl.gameObject, true);
		
		for (int pageId = 0; pageId < pages.Length;)
		{
			var page = IgDatabase.i.GetComicsPage(pages[pageId]);
			if (page == null)
			{
				++pageId;
				continue;
			}
			
			pressedState = PressedState.Normal;
			
			if (pictures.Count != 0)
				yield return StartCoroutine(HidePictures());
			
			yield return StartCoroutine(ProcessShowPage(page));
			
			if (pressedState == PressedState.Prev)
			{
				if (pageId > 0)
					--pageId;
				else
					break;
			}
			else
			{
				++pageId;
			}
		}
		
		Hide();
    }

	/// <summary>
	/// Pause is checked both before and after dimming the previous picture, and Prev aborts the
	/// page at either point. Pictures are placed at z values of 0, -0.5, -1.0 and so on.
	/// </summary>
	private IEnumerator ProcessShowPage(IgDatabase.ComicsPage page)
	{
		dragMode = false;
		waitToDrag = true;
		autoShowMode = true;

		float depth = 0f;
		Picture picture = null;

		foreach (var i in page.pictures)
		{
			while (pressedState == PressedState.Pause)
				yield return null;
			
			if (pressedState == PressedState.Prev)
				yield break;
			
			if (picture != null)
			{
				yield return StartCoroutine(ProcessByPeriod(dismissPeriod, 
					delegate(float f)
					{
						picture.SetupMode(f, 1f - f, 1f);
					}, NeedSkip));
				
				ResetSkip();
			}

			while (pressedState == PressedState.Pause)
				yield return null;
			
			if (pressedState == PressedState.Prev)
				yield break;
			
			picture = CreatePicture(i.picture, depth, i.animation);

			string locText = null;
			// The fade-in runs on textAlphaCoroutine, stepped by Update alongside the pan
			// animation.
			if (!string.IsNullOrEmpty(i.text) && pressedState != PressedState.Next)
			{
				IgLocalizationTag tag = new IgLocalizationTag(i.text);
				if (IgLocalization.i.IsString(tag))
				{
					locText = IgLocalization.i.GetString(new IgLocalizationTag(i.text));
					text.Text = locText;
					textAlphaCoroutine = new IgCoroutine(FadeText(fadePeriod, 1f));
				}
			}
			
			depth -= depthStep;

			// wait move end
			while (picture.moving.isPlaying)
			{
				// Skipping jumps the pan to its last frame and completes the caption fade-in at
				// once. The animation then stops playing, which ends this loop.
				if (NeedSkip())
				{
					ResetSkip();
					
					AnimationState state = picture.moving[moveClipName];
					if (state != null)
						state.time = state.clip.length;
					skipFadeTextAlpha = true;
				}
				yield return null;
			}

			// wait next page
			if (autoShowMode)
			{
				// In auto mode the wait is one second per caption character minus showTextPeriod,
				// but never less than minWaitPeriod. A 12-character caption waits 11 s, and no
				// caption waits 1 s.
				float period = Mathf.Max(locText != null ? locText.Length * letterWaitPeriod - showTextPeriod : 0f, minWaitPeriod);
				yield return StartCoroutine(WaitCanSkip(period));
			}
			else
			{
				// In manual mode the page holds until skip, next or prev. Pressing pause here
				// changes Pause to Skip.
				pressedState = PressedState.Pause;
				while (!NeedSkip())
					yield return null;
			}

			while (pressedState == PressedState.Pause)
				yield return null;
			
			// Without a skip the caption fades out, and a skip during the fade completes it at
			// once. With a skip the caption is hidden instantly. The skip state is then cleared
			// after the next picture's dimming.
			if (!NeedSkip())
			{
				// wait text end
				textAlphaCoroutine = new IgCoroutine(FadeText(fadePeriod, 0f));
				
				while (textAlphaCoroutine != null)
				{
					if (NeedSkip())
						skipFadeTextAlpha = true;
					yield return null;
				}
			}
			else
			{
				SetTextAlpha(0f);
			}
		}

		// After the last picture the page waits in Pause for user input, unless the user has
		// already skipped or gone back.
		if (pressedState != PressedState.Prev && pressedState != PressedState.Skip)
			pressedState = PressedState.Pause;

		while (pressedState == PressedState.Pause)
			yield return null;
	}

	void Update()
	{
		// Once the fade enumerator reports that it is finished, the field becomes null, which
		// ProcessShowPage waits for.
		if (textAlphaCoroutine != null && !textAlphaCoroutine.Process())
			textAlphaCoroutine = null;
	}

	private IEnumerator WaitCanSkip(float period)
	{
		float waitT = Time.realtimeSinceStartup + period;
		while (waitT > Time.realtimeSinceStartup && !NeedSkip())
		{
			yield return null;
		}
	}

	/// <summary>
	/// This is not an iterator, so the skip flag reset and the starting alpha capture happen at
	/// call time, not on the first step.
	/// </summary>
	private IEnumerator FadeText(float period, float alpha)
	{
		skipFadeTextAlpha = false;
		float startAlpha = text.Color.a;
		return ProcessByPeriod(period, delegate(float f)
			{
				SetTextAlpha(Mathf.Lerp(startAlpha, alpha, f));
			}, () => skipFadeTextAlpha);
	}

	private void SetTextAlpha(float alpha)
	{
		Color clr = text.Color;
		clr.a = alpha;
		text.SetColor(clr);
	}

	private bool NeedSkip ()
	{
		return pressedState == PressedState.Skip || pressedState == PressedState.Prev || pressedState == PressedState.Next;
	}

	/// <summary>
	/// A release counts as a skip click. A drag fires a skip once the pointer has moved more than
	/// minDragOffet pixels toward smaller x, within maxDragAngle of the horizontal. For example, 20
	/// left and 15 up gives a ratio of 0.75, under tan 60° ≈ 1.73, so the skip fires. Further drags
	/// are ignored until the next release, tap or move-off.
	/// </summary>
	private void SkipInputDelegate(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.RELEASE:
			dragMode = false;
			waitToDrag = true;
			OnSkipClick();
			break;
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			dragMode = false;
			waitToDrag = true;
			break;
		case POINTER_INFO.INPUT_EVENT.DRAG:
			if (!waitToDrag)
				break;
			
			if (!dragMode)
			{
				dragMode = true;
				startDragPos = ptr.devicePos;
			}
			else
			{
				Vector3 dragOffset = -(ptr.devicePos - startDragPos);
				if (dragOffset.x > minDragOffet && Mathf.Abs(dragOffset.y / dragOffset.x) < Mathf.Tan(maxDragAngle * Mathf.Deg2Rad))
				{
					OnSkipClick();
					dragMode = false;
					waitToDrag = false;
				}
			}
			break;
		default:
			break;
		}
	}

	private void OnSkipClick()
	{
		autoShowMode = false;
		pressedState = PressedState.Skip;
	}

	private void ResetSkip()
	{
		if (pressedState == PressedState.Skip)
			pressedState = PressedState.Normal;
	}
	
	private void OnPrevClick()
	{
		autoShowMode = false;
		pressedState = PressedState.Prev;
	}

	/// <summary>
	/// Toggles: a press while paused resumes the comic by acting as a skip.
	/// </summary>
	private void OnPauseClick()
	{
		autoShowMode = false;
		if (pressedState == PressedState.Pause)
		{
			pressedState = PressedState.Skip;
		}
		else
		{
			pressedState = PressedState.Pause;
		}
	}

	private void OnNextClick()
	{
		OnSkipClick();
	}

	private void UpdatePauseButton()
	{
		if (!pauseButtonIcon.gameObject.IsActiveSafe())
			return;

		// Icon frame 1 shows the paused look, and frame 0 shows the normal look.
		int frameIndex = pressedState == PressedState.Pause ? 1 : 0;
		pauseButtonIcon.PlayAnim(frameIndex);
	}

	/// <summary>
	/// Yields the localization tag of every picture caption in all comics pages, tied to the
	/// caption text control.
	/// </summary>
	[LocalizationTag]
	IEnumerator AddLocalizationTags()
	{
		foreach (var page in IgDatabase.i.GetComicsPages())
			foreach (var i in page.pictures)
			{
				if (string.IsNullOrEmpty(i.text))
					continue;

				yield return new IgLocalizationTagInfo(new IgLocalizationTag(i.text), IgLocalizationTagInfo.Type.Conditional, text);
			}
	}
}
