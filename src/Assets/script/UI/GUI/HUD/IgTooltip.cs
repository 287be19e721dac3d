/*
 * Shows a speech-balloon tooltip that follows an anchor callback, converting the anchor each frame
 * from world, screen or UI space into UI space and clamping it inside the screen rectangle. Show
 * places the balloon and mirrors its offset and anchor corner when it would run past the right or
 * top screen edge. Update hides it when the anchor is lost, no game camera exists or the duration
 * runs out. Hiding passes through DISMISS until the balloon's transition ends, and an instance
 * shown with destroyOnHide destroys itself once HIDDEN.
 */
using UnityEngine;

public class IgTooltip : MonoBehaviour {
	[SerializeField] private float duration = 5.0f;

	public bool IsHidden {
		get { return state == State.HIDDEN; }
	}

	public IgUnit GetOwner()
	{
		return owner;
	}

	/// <summary>
	/// The anchor is stored for Update to follow. Nothing is shown if the anchor cannot be resolved
	/// at the moment of the call.
	/// </summary>
	public void Show(AnchorFn anchor, IgLocString strId, bool destroyOnHide, IgUnit unit) {
		this.anchor = anchor;

		// convert the anchor point into UI space.
		Vector3 uiPt;
		if (AnchorInUISpace(out uiPt)) {
			Show(uiPt, strId.text, destroyOnHide, unit);
		}
	}

	private void Show(Vector3 uiPt, string text, bool destroyOnHide, IgUnit unit) {
		var ui = IgCombatUI.instance;

		// Show でだけ Anchor 再計算。
		transform.localPosition = uiPt;

		// 中央付近にTooltipがある場合吹き出しが画面外に切れないように表示する位置を調整する
		balloon.anchor = IgSpeechBalloon.AnhcorMethod.BOTTOM_LEFT;	// 左下に設定しておく
		balloon.text = text;											// テキストを設定しておく

		// 吹き出しの左下のUIスペースでの位置
		Vector2 leftBottomPos = (Vector2) ui.transform.InverseTransformPoint(balloon.transform.position);

		// 吹き出しの右上のUIスペースでの位置
		Vector2 rightTopPos = leftBottomPos + new Vector2(balloon.size.x, balloon.size.y);

		// UIスペースからスクリーン上の座標に変換
		leftBottomPos = ui.camera.WorldToScreenPoint(leftBottomPos);
		rightTopPos = ui.camera.WorldToScreenPoint(rightTopPos);

		// 中央よりも右上にあるかどうか調べる
		var right = rightTopPos.x > ui.camera.pixelWidth;
		// The test is against the screen edge, not its centre: the balloon flips only when its
		// right-top corner lies beyond the screen width or height.
		var up = rightTopPos.y > ui.camera.pixelHeight;

		// 吹き出し持ってるオフセット量を右上の方に切り替える		
		var epos = balloon.GetComponent<EZScreenPlacement>();
		if (epos) {
			var newPos = new Vector3((right == false) ? offset.x : -offset.x,
			                         (up == false) ? offset.y : -offset.y, epos.screenPos.z);

			epos.screenPos = newPos;		// ScreenPosの更新
			epos.UpdateRealScreenPos();		// realScreenPosの更新
			epos.PositionOnScreen();		// 更新した位置にオブジェクトを配置
		}

		// 中央よりも右上方に吹き出しが出ている場合はアンカーの位置を右上に変更する
		if (right && up) {
			balloon.anchor = IgSpeechBalloon.AnhcorMethod.UPPER_RIGHT;
		} else if (right) {
			balloon.anchor = IgSpeechBalloon.AnhcorMethod.BOTTOM_RIGHT;
		} else if (up) {
			balloon.anchor = IgSpeechBalloon.AnhcorMethod.UPPER_LEFT;
		}

		// 右上に出している場合は文章を更新して位置情報を書き換える
		if (right || up) {
			balloon.text = text;
		}

		balloon.BringIn();

		state = State.VISIBLE;

		owner = unit;

		this.destroyOnHide = destroyOnHide;
		// Real time is used, so the timeout still runs when game time is scaled or paused.
		hideTime = Time.realtimeSinceStartup + duration;
	}

	public void Hide() {
		if (state != State.VISIBLE) {
			return;
		}

		// DISMISS makes repeated Hide calls return early. The state becomes HIDDEN only when the
		// balloon's transition reports back.
		state = State.DISMISS;

		balloon.Dismiss();

		balloon.AddTempTransitionDelegate((p, t) => {
			state = State.HIDDEN;
		});
	}

	private enum State {
		HIDDEN,
		VISIBLE,
		DISMISS
	}

	private IgSpeechBalloon balloon;
	private Vector2 offset;

	public delegate AnchorType AnchorFn(out Vector3 pt);
	public enum AnchorType {
		NONE,		// pt = don't call
		SCREEN,		// pt = screen space
		WORLD,		// pt = world space
		UISPACE		// pt = UI space
	}
	private AnchorFn anchor;
	private State state = State.HIDDEN;
	private float localZ;
	private float hideTime;
	private bool destroyOnHide;
	private IgUnit owner;

	private void Awake() {
		balloon = GetComponentInChildren<IgSpeechBalloon>();

		var placement = balloon.GetComponent<EZScreenPlacement>();
		if (placement) {
			// The balloon's configured screen offset is remembered so Show can mirror it per axis.
			offset = (Vector2)placement.screenPos;
		}

		localZ = transform.position.z;

		// immediately hide the balloon
		balloon.DismissImmediate();
	}
	
	private void Update() {
		if (state != State.HIDDEN) {
			if (IgCamera.getCamera != null) {
				Vector3 pt;
				var shouldHide = !AnchorInUISpace(out pt);
				transform.localPosition = pt;
				if (shouldHide) {
					Hide();
				}
			} else {
				Hide();
			}

			if (Time.realtimeSinceStartup >= hideTime) {
				Hide();
			}
		} else if (destroyOnHide) {
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// continuously fetches anchor in UI space.
	/// </summary>
	/// <param name="pt"></param>
	private bool AnchorInUISpace(out Vector3 pt) {
		// default offset
		pt = transform.localPosition;

		// Without an anchor, the current position is returned with false, which makes Update hide
		// the tooltip.
		if (anchor == null) {
			return false;
		}

		switch (anchor(out pt)) {
		case AnchorType.WORLD:
			pt = IgCombatUI.instance.WorldToUISpace(pt, localZ);
			break;
		case AnchorType.SCREEN:
			pt = IgCombatUI.instance.ScreenToUISpace(pt, localZ);
			break;
		case AnchorType.UISPACE:
			break;
		case AnchorType.NONE:
			return false;
		default:
			throw new System.ArgumentException("anchor");
		}

		// The result is clamped into the UI screen rectangle, and z is forced to the depth
		// captured in Awake.
		var vec2 = (Vector2)pt;
		IgMath.TruncByRect(ref vec2, IgCombatUI.i.ScreenRect());
		pt.Set(vec2.x, vec2.y, localZ);

		return true;
	}
}
