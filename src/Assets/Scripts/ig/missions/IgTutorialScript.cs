using System.Collections.Generic;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Сценарий построения обучения
/// </summary>
[SaveGameCoroutineSerialize]
public abstract class IgTutorialScript : IgMissionScript, IgLocalize {
	#region Things to serialize

	/// <summary>
	/// Создавать ли в уровне кнопку пропуска сценария
	/// </summary>
	[Serialize] private bool enabledSkipButton;
	
	/// <summary>
	/// Инстанцированные префабы обучения
	/// </summary>
	[Serialize]
	readonly List<IntantiatedPrefab> instantiatedPrefabs = new List<IntantiatedPrefab>();

	/// <summary>
	/// Помощники, отображающие нажатие клавиш - для их смены в случае переназначении
	/// </summary>
	[Serialize]
	readonly List<ButtonHelper> buttonHelpers = new List<ButtonHelper>();
	#endregion

	[DoNotSerialize]
	protected const float actionButtonPointerZOffset = 5.0f;
	
	protected object tutorialDisabler = new object();

	/// <summary>
	/// Сохраняет инстанцированный объект
	/// </summary>
	[SaveGameSerialize]
	public class IntantiatedPrefab {
		[Serialize] public string name;
		[Serialize] public Parent parent;
		[Serialize] public string animation;
		[Serialize] public Vector3? position;
		[Serialize] public float? angle;
		[Serialize] public Vector3? worldPosition;
		[DoNotSerialize] public GameObject gameObject;
		
		/// <summary>
		/// Родитель инстанцированного объекта
		/// </summary>
		public enum Parent {
			None,
			LeftUI,
			RightUI,
			MainUI,
			UnitInfoUI,
			UnitInfoUIDescription,
			NextTurnUI,
			DialogUI
		}
	}
	
	/// <summary>
	/// Сохраняет помощника управления
	/// </summary>
	[SaveGameSerialize]
	public class ButtonHelper {
		[Serialize] public string key;
		[Serialize] public IntantiatedPrefab.Parent parent;
		[Serialize] public Vector3 position;
		[DoNotSerialize] public GameObject gameObject;
		[DoNotSerialize] SpriteText textSmall;
		[DoNotSerialize] SpriteText textBig;
		[DoNotSerialize] PackedSprite icon;
		[Serialize] private float height = 1.0f;

		[DoNotSerialize] IgInputManagerAbstract.AssignableKey code;
		[DoNotSerialize] bool pressedMode;
		
		/// <summary>
		/// Создает помощника
		/// </summary>
		public void Create() {
			pressedMode = false;
			code = this.GetKeyCode();
			// With no key code, nothing is instantiated and gameObject stays null.
			if (code == null) return;
			gameObject = IgUtils.InstantiatePrefab("Prefabs/Tutorial/TutorialKey", "ButtonHelper");
			if (gameObject == null) return;
			GameObject parentObject = IgTutorialScript.FindTutorialParentObject(parent);
			if (parentObject != null) {
				Radical.SetParentRadical(gameObject, parentObject);
			}
			gameObject.transform.localPosition = position;
			textSmall = IgUtils.FindComponent<SpriteText>("textSmall", gameObject);
			textBig = IgUtils.FindComponent<SpriteText>("textBig", gameObject);
			icon = IgUtils.FindComponent<PackedSprite>("icon_", gameObject);
			if (icon != null) {
				// The icon's original height is kept so UpdateLocalization can restore it after
				// collapsing the icon to zero.
				height = icon.height;
			}
			this.UpdateSprite();
			this.UpdateLocalization();
		}
		
		/// <summary>
		/// Удаление помощника
		/// </summary>
		public void Destroy() {
			if (gameObject == null) return;
			UIPanel panel = gameObject.GetComponent<UIPanel>();
			if (panel != null) {
				// The panel's running transition is stopped before its object is destroyed.
				panel.StopSafeTransition();
			}
			UnityEngine.Object.DestroyObject(gameObject);
		}
		
		/// <summary>
		/// Возвращает текущий код клавиши
		/// </summary>
		
		/// <returns>
		/// Клавиша
		/// </returns>
		private IgInputManagerAbstract.AssignableKey GetKeyCode() {
			// The two back pseudo-keys map to Escape and the right mouse button. They are not
			// looked up in the key bindings.
			if (key == "_BACK_BUTTON_") {
				return new IgInputManagerAbstract.AssignableKey(KeyCode.Escape);
			}
			if (key == "_BACK_MOUSE_") {
				return new IgInputManagerAbstract.AssignableKey(KeyCode.Mouse1);
			}
			return IgSingletonClassic<IgInputManager>.i.GetButtonKey(key);
		}

		/// <summary>
		/// Обновляет состояние
		/// </summary>
		public void Update() {
			bool _pressed = false;
			if (code == null) return;
			// Mouse buttons never switch to the pressed look.
			if (code.key == KeyCode.Mouse0 || code.key == KeyCode.Mouse1) return;
			// The flag passed tells the input manager whether the key is Escape.
			if (IgSingletonClassic<IgInputManager>.i.IsKeysBlocked(code.key == KeyCode.Escape)) return;
			_pressed = IgSingletonClassic<IgInputManager>.i.CheckAssignableKey(code, false);
		
			
			// Work happens only on a change of state, so panel transitions are not restarted every
			// frame.
			if (this.pressedMode == _pressed) return;
			this.pressedMode = _pressed;
			this.UpdateSprite();
			UIPanel panel = gameObject.GetComponent<UIPanel>();
			if (panel != null) {
				if (this.pressedMode) {
					panel.BringIn();	
				} else {
					panel.Dismiss();
				}
			}
			
		}

		/// <summary>
		/// Обновляет спрайт
		/// </summary>
		public void UpdateSprite() {
			if (code == null) return;
			if (gameObject == null) return;
			PackedSprite spriteComponent = IgUtils.FindComponent<PackedSprite>("sprite", gameObject);
			if (spriteComponent == null) return;
			string needSpriteName;
			if (code.key == KeyCode.Mouse0) {
				needSpriteName = "mouse_left";
			} else if (code.key == KeyCode.Mouse1) {
				needSpriteName = "mouse_right";
			} else {
				string keyIcon = IgSingletonClassic<IgInputManager>.i.GetKeyIcon(code.keyID);
				// An icon name starting with "_" selects the long key sprite.
				if (!string.IsNullOrEmpty(keyIcon) && keyIcon.StartsWith("_")) {
					needSpriteName = !this.pressedMode ? "key_long" : "key_long_pressed";
				} else {
					needSpriteName = !this.pressedMode ? "key" : "key_pressed";
				}
			}
			
			spriteComponent.PlayAnim(needSpriteName);
		}
		
		/// <summary>
		/// Обновляет локализацию спрайта
		/// </summary>
		public void UpdateLocalization() {
			if (code == null) return;
			if (gameObject == null) return;
			if (textSmall == null) return;
			if (textBig == null) return;
			string text = string.Empty;
			string keyIcon = null;
			if (!(code.key == KeyCode.Mouse0 || code.key == KeyCode.Mouse1)) {
				text = IgInputManager.GetKeyCodeString(code.keyID);
				keyIcon = IgSingletonClassic<IgInputManager>.i.GetKeyIcon(code.keyID);
				// The leading "_" is only a marker, so "_x" is used as icon state "x".
				if (keyIcon != null && keyIcon.StartsWith("_")) {
					keyIcon = keyIcon.Substring(1);
				}
			}
			// With no icon, the icon collapses to zero height and the text shows. With an icon,
			// the text is cleared.
			if (string.IsNullOrEmpty(keyIcon)) {
				if (icon != null) {
					icon.SetSize(icon.width, 0);
				}
			} else {
				text = string.Empty;
				if (icon != null) {
					icon.SetSize(icon.width, height);
				}
				icon.SetState(keyIcon);
			}
			// A fit value up to 1.0 goes in the big text, anything larger in the small one. Only
			// one of the two is ever non-empty.
			if (textBig.CheckTextFit(text) <= 1.0f) {
				textBig.Text = text;
				textSmall.Text = string.Empty;
			} else {
				textBig.Text = string.Empty;
				textSmall.Text = text;
			}
		}
		
		
	}
	
	/// <summary>
	/// Подобирает объект для родителя создаваемого объекта
	/// </summary>
	
	/// <param name='parent'>
	/// Предварительное назначение родителя
	/// </param>
	/// <returns>
	/// Игровой объект, обозначающий родителя для создаваемого объекта
	/// </returns>
	private static UnityEngine.GameObject FindTutorialParentObject(IntantiatedPrefab.Parent parent) {
		switch (parent) {
		case IntantiatedPrefab.Parent.LeftUI:
			return IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.leftPanel.gameObject;
		case IntantiatedPrefab.Parent.RightUI:
			return IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightPanel.gameObject;
		case IntantiatedPrefab.Parent.MainUI:
			return IgSingletonMonoBehaviour<IgCombatUI>.i.gameObject;
		case IntantiatedPrefab.Parent.UnitInfoUI:
			return IgSingletonMonoBehaviour<IgUnitInfoScene>.i.tutorialParent;
		case IntantiatedPrefab.Parent.UnitInfoUIDescription:
			return IgSingletonMonoBehaviour<IgUnitInfoScene>.i.ShopInfo.arrowdesc_place;
		case IntantiatedPrefab.Parent.NextTurnUI:
			return IgSingletonMonoBehaviour<IgCombatUI>.i.NextTurnButton.gameObject;
		case IntantiatedPrefab.Parent.DialogUI:
			return IgSingletonMonoBehaviour<IgDialogUI>.i.gameObject;
		// None, and any unlisted value, leaves the object without a parent.
		case IntantiatedPrefab.Parent.None:
			break;
		}
		return null;
	}

	/// <summary>
	/// Создает префаб обучения
	/// </summary>
	
	/// <param name='name'>
	/// Имя префаба
	/// </param>
	/// <param name='parent'>
	/// Родитель префаба
	/// </param>
	/// <param name='animationName'>
	/// Проигрываемая анимация префаба, null - играются все анимации префаба, "-" - анимация не начинается, иначе - начинается указанная анимация 
	/// </param>
	/// <param name='position'>
	/// Локальная позиция префаба
	/// </param>
	/// <param name='angle'>
	/// Угол поворота префаба
	/// </param>
	/// <param name='worldPosition'>
	/// Мировая позиция префаба для отслеживания (привязки)
	/// </param>
	/// <param name='moveFromPosition'>
	/// Позиция, с которой стартует анимация перемещения к указанной точке
	/// </param>
	/// <returns>
	/// Инстанцированный объект
	/// </returns>
	protected GameObject CreateTutorialPrefab(string name, IntantiatedPrefab.Parent parent, string animationName, Vector3? position, float? angle = null,
	                                       Vector3? worldPosition = null, Vector3? moveFromPosition = null) {
		
		GameObject go = IgUtils.InstantiatePrefab("Prefabs/Tutorial/" + name, name);
		
		if (go == null) {
			return null;
		}
		
		GameObject parentAttachmentGO = go;
		
		GameObject parentObject = FindTutorialParentObject(parent);
		if (parentObject != null) {
			// When a position is given and the prefab has an Animation, a "temp_parent" wrapper is
			// inserted between the UI parent and the prefab. The placement goes on the wrapper,
			// and the prefab's own transform is left to its animation. The wrapper, not the
			// prefab, is then what gets returned, moved and destroyed.
			if (position.HasValue && go.animation != null) {
				parentAttachmentGO = new GameObject("temp_parent");
				
				Radical.SetParentRadical(parentAttachmentGO, parentObject);
				Radical.SetParentRadical(go, parentAttachmentGO);	
			}  else {
				Radical.SetParentRadical(go, parentObject);
			}
			
		}

		if (position.HasValue) {
			if (!worldPosition.HasValue) {
				parentAttachmentGO.transform.localPosition = position.Value;
			} else {
				parentAttachmentGO.transform.localPosition =
					IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(worldPosition.Value, 0f) + position.Value;
				// The offset is recomputed every frame from the world point, keeping the prefab
				// over it while the camera moves. The coroutine ends once the object is destroyed.
				StartCoroutine(UpdatePrefabWorldPosition(parentAttachmentGO, worldPosition.Value, position.Value));
			}
		}
		
		if (angle.HasValue) {
			var rotation = go.transform.localEulerAngles;
			rotation.z = angle.Value;
			go.transform.localEulerAngles = rotation;
		}

		// Read the final placement first, then jump the wrapper to the start point. The named clip
		// is sampled at time 0 and stopped, so the prefab shows its first pose while it slides.
		// The clip is played properly only on arrival, by MoveToPosition.
		if (moveFromPosition.HasValue) {
			Vector3 destinationPosition = parentAttachmentGO.transform.localPosition;
			parentAttachmentGO.transform.localPosition = moveFromPosition.Value;
			if (go.animation != null) {
				go.animation.Stop();
				if (!string.IsNullOrEmpty(animationName) && animationName != "-") {
					AnimationState state = go.animation[animationName];
					if (state != null) {
						state.time = 0;
						state.enabled = true;
						go.animation.Play(animationName);
						go.animation.Sample();
						state.enabled = false;
						go.animation.Stop();
					}
				}
			}
			StartCoroutine(MoveToPosition(parentAttachmentGO, go, destinationPosition, animationName));
		} else {
			StartPrefabAnimation(go, animationName);
		}
		
		
		
		
		// This is the wrapper whenever one was made, so IntantiatedPrefab.gameObject may be the
		// wrapper. Destroying it also destroys the prefab beneath it.
		return parentAttachmentGO;
	}


	/// <summary>
	/// Вычисление позиции префаба, анимация его перемещения
	/// </summary>
	
	/// <param name='go'>
	/// Инстанцированный объект
	/// </param>
	/// <param name='worldPosition'>
	/// Мировая позиция префаба
	/// </param>
	/// <param name='position'>
	/// Локальная позиция префаба
	/// </param>
	IEnumerator UpdatePrefabWorldPosition(GameObject go, Vector3 worldPosition, Vector3 position) {
		while (go != null) {
			go.transform.localPosition = IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(worldPosition, 0f) + position;
			yield return null;
		}
	}

	/// <summary>
	/// Запускает перемещение префаба из одной точки к другой
	/// </summary>
	
	/// <param name='go'>
	/// Инстанцированный объект
	/// </param>
	/// <param name='animgo'>
	/// Инстанцированный объект для анимации
	/// </param>
	/// <param name='destinationPosition'>
	/// Конечная позиция
	/// </param>
	/// <param name='animationName'>
	/// Имя проигрываемой анимации
	/// </param>
	IEnumerator MoveToPosition(GameObject go, GameObject animgo, Vector3 destinationPosition, string animationName) {
		// The slide is linear and lasts period = 1 second. After 0.25 s the object is a quarter of
		// the way along.
		float t = 0;
		float period = 1;

		if (go == null) yield break;

		Vector3 initialPosition = go.transform.localPosition;
		while (true) {
			if (go == null) yield break;
			t += Time.deltaTime;
			if (t >= period) break;
			go.transform.localPosition = Vector3.Lerp(initialPosition, destinationPosition, t / period);
			yield return null;
		}
		// The loop breaks before t / period reaches 1, so the final position is set explicitly.
		go.transform.localPosition = destinationPosition;
		
		
		StartPrefabAnimation(animgo, animationName);
	}

	/// <summary>
	/// Запускает анимацию префаба
	/// </summary>
	
	/// <param name='go'>
	/// Инстанцированный объект
	/// </param>
	/// <param name='animationName'>
	/// Проигрываемая анимация префаба, null - играются все анимации префаба, "-" - анимация не начинается, иначе - начинается указанная анимация 
	/// </param>
	void StartPrefabAnimation(GameObject go, string animationName) {
		if (go.animation != null) {
			// Both null and string.Empty mean "play all clips in sequence". "-" stops animation,
			// and any other value is played as a clip name.
			if (string.IsNullOrEmpty(animationName)) {
				StartCoroutine(AnimationSequence(go));	
			} else if (animationName != "-") {
				go.animation.Play(animationName);
			}  else {
				go.animation.Stop();
			}
			
		}
	}

	/// <summary>
	/// Проигрывает все анимации префаба
	/// </summary>
	
	/// <param name='go'>
	/// Инстанцированный объект
	/// </param>
	IEnumerator AnimationSequence(GameObject go) {
		// Clips play one after another in the Animation's enumeration order. Each waits until
		// nothing is playing. The sequence stops if the object is destroyed.
		foreach (AnimationState state in go.animation) {
			while (go != null && go.animation.isPlaying) {
				yield return null;
			}
			if (go == null) {
				break;
			}
			go.animation.Play(state.name);
		}
	}


	/// <summary>
	/// Создает префаб подсказки
	/// </summary>
	
	/// <returns>
	/// Инстанцированный объект
	/// </returns>
	/// <param name='name'>
	/// Имя префаба
	/// </param>
	protected IntantiatedPrefab TutorialPrefab(string name, IntantiatedPrefab.Parent parent) {
		// string.Empty selects the play-all-clips sequence.
		return TutorialPrefab(name, parent, string.Empty, null, null, null, null);
	}


	/// <summary>
	/// Создает префаб подсказки
	/// </summary>
	
	/// <param name='name'>
	/// Имя префаба
	/// </param>
	/// <param name='parent'>
	/// Родитель префаба
	/// </param>
	/// <param name='position'>
	/// Локальная позиция префаба
	/// </param>
	/// <returns>
	/// Инстанцированный объект
	/// </returns>
	protected IntantiatedPrefab TutorialPrefab(string name, IntantiatedPrefab.Parent parent, Vector3 position) {
		return TutorialPrefab(name, parent, string.Empty, position, null, null, null);
	}
	
	/// <summary>
	/// Создает префаб подсказки
	/// </summary>
	
	/// <param name='name'>
	/// Имя префаба
	/// </param>
	/// <param name='parent'>
	/// Родитель префаба
	/// </param>
	/// <param name='animationName'>
	/// Проигрываемая анимация префаба, null - играются все анимации префаба, "-" - анимация не начинается, иначе - начинается указанная анимация 
	/// </param>
	/// <param name='position'>
	/// Локальная позиция префаба
	/// </param>
	/// <param name='angle'>
	/// Угол поворота префаба
	/// </param>
	/// <param name='worldPosition'>
	/// Мировая позиция префаба для отслеживания (привязки)
	/// </param>
	/// <param name='moveFromPosition'>
	/// Позиция, с которой стартует анимация перемещения к указанной точке
	/// </param>
	/// <returns>
	/// Инстанцированный объект
	/// </returns>
	protected IntantiatedPrefab TutorialPrefab(string name, IntantiatedPrefab.Parent parent, string animationName, Vector3? position = null, float? angle = null, Vector3? worldPosition = null, Vector3? moveFromPosition = null) {
		IntantiatedPrefab prefab = new IntantiatedPrefab();
		prefab.name = name;
		prefab.parent = parent;
		prefab.animation = animationName;
		prefab.position = position;
		prefab.angle = angle;
		prefab.worldPosition = worldPosition;
		prefab.gameObject = CreateTutorialPrefab(name, parent, animationName, position, angle, worldPosition, moveFromPosition);
		// A failed instantiation is not recorded and returns null. DestroyTutorialPrefab accepts
		// null, so callers can pass the result on unchecked.
		if (prefab.gameObject == null) {
			return null;
		}
		// Only recorded prefabs are recreated after loading and hidden on pause.
		instantiatedPrefabs.Add(prefab);
		return prefab;
	}
	
	/// <summary>
	/// Удаляет префаб подсказки
	/// </summary>
	
	/// <param name='prefab'>
	/// Инстанцированный объект
	/// </param>
	protected void DestroyTutorialPrefab(IntantiatedPrefab prefab) {
		if (prefab == null) {
			return;
		}
		if (prefab.gameObject != null) {
			UnityEngine.Object.DestroyObject(prefab.gameObject);
		}
		instantiatedPrefabs.Remove(prefab);
	}
	
	/// <summary>
	/// Начинает диалог
	/// </summary>
	
	/// <param name='character'>
	/// Говорящий персонаж, имя префаба персонажа полагается здесь - /Prefabs/Units/TeamN/CharacterName
	/// </param>
	/// <param name='msgId'>
	/// Идентификатор сообщения диалога
	/// </param>
	protected IEnumerator TutorialDialog(string character, [LocalizationTag("DialogPhrase")]IgLocalizationTag msgId) {
		// Saving the mission is locked for the whole dialog. The current input filter is kept and
		// restored afterwards.
		IgSingletonClassic<IgNovell>.instance.UpdateTalkersForGame();
		IgSingletonMonoBehaviour<IgGame>.i.lockSaveMission += this;
		UIManager.InputFilter backupFilter = UIManager.instance.GetInputFilter();
		// The old filter is wrapped only if one exists, so dialog clicks pass as well as whatever
		// it allowed. With no filter, none is installed.
		if (backupFilter != null) {
			UIManager.instance.SetInputFilter(p => CheckUIRayDialog(p) || backupFilter(p));
		}
		// The same owner token is passed to Hide and Show so they pair up.
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideMainPanel(this);
		yield return Dialog(character, msgId);
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowMainPanel(this);
		UIManager.instance.SetInputFilter(backupFilter);
		IgSingletonMonoBehaviour<IgGame>.i.lockSaveMission -= this;
	}
	
	/// <summary>
	/// Начинает диалог с иконкой продолжения диалога
	/// </summary>
	
	/// <param name='character'>
	/// Говорящий персонаж, имя префаба персонажа полагается здесь - /Prefabs/Units/TeamN/CharacterName
	/// </param>
	/// <param name='msgId'>
	/// Идентификатор сообщения диалога
	/// </param>
	protected IEnumerator TutorialDialogWithContinue(string character, [LocalizationTag("DialogPhrase")]IgLocalizationTag msgId) {
		IgSingletonClassic<IgNovell>.instance.UpdateTalkersForGame();
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideMainPanel(this);
		yield return DialogWithContinue(character, msgId);
	}
	
	
	#region unit walking
	
	/// <summary>
	/// Показывает ожидает перемещения юнита до указанной точки
	/// </summary>
	
	/// <param name='_unit'>
	/// Юнит
	/// </param>
	/// <param name='point'>
	/// Заданная точка
	/// </param>
	protected IEnumerator WaitUserMoveToPoint(IgUnit _unit, IgWaypoint point) {
		yield return WaitUserMoveToPoint(_unit, point, true, true, false, null);
	}
	
	/// <summary>
	/// Ожидает перемещения юнита до указанной точки
	/// </summary>
	
	/// <param name='_unit'>
	/// Юнит
	/// </param>
	/// <param name='point'>
	/// Заданная точка
	/// </param>
	/// <param name='finger'>
	/// Показывать ли анимацию
	/// </param>
	/// <param name="activatePoint">
	/// Выполнить активацию точки
	/// </param>
	/// <param name="cells">
	/// Клетки, доступные для выбора кнопками; null - строится путь до точки
	/// </param>
	protected IEnumerator WaitUserMoveToPoint(IgUnit _unit, IgWaypoint point, bool finger, bool activatePoint, bool showButtons, IgCoord[] cells = null) {
		IntantiatedPrefab pref = null;
		if (finger) {
			pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_double", new Vector3(0, 0, 11), null, point.transform.position, null);
		}
		if (activatePoint) {
			this.ActivatePoint(_unit, point);
		} else {
			// Without activation the point stays hidden, but its cell is still the one the player
			// must choose.
			IgTutorialHacks.selectableCell = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(point.transform.position);
		}
		// The four direction helpers form a cross 100 units around the centre at buttonsOffset,
		// with Move in the middle. Left ends up at (-100,0,10) + (-260,164,10) = (-360,164,20).
		const float deltaButtonPos = 100.0f;
		Vector3 buttonsOffset = new Vector3(-260f, 164f, 10);
		ButtonHelper buttonLeft = null;
		ButtonHelper buttonRight = null;
		ButtonHelper buttonForward = null;
		ButtonHelper buttonBackward = null;
		ButtonHelper buttonMove = null;
		if (showButtons) {
			buttonLeft = CreateButtonHelper("Move Left", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(-deltaButtonPos, 0f, 10f) + buttonsOffset);
			buttonRight = CreateButtonHelper("Move Right", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(deltaButtonPos, 0f, 10f) + buttonsOffset);
			buttonForward = CreateButtonHelper("Move Forward", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(0f, deltaButtonPos, 10f) + buttonsOffset);
			buttonBackward = CreateButtonHelper("Move Backward", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(0f, -deltaButtonPos, 10f) + buttonsOffset);
			buttonMove = CreateButtonHelper("Move", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(0f, 0f, 10f) + buttonsOffset);
		}
		// Direction helpers show until the target cell is the active cell. After that, only the
		// Move helper shows.
		Action updateButtons = delegate() {
			bool isPointSelected = IgSingletonMonoBehaviour<IgCombat>.i.activeCellCoord == IgTutorialHacks.selectableCell.Value;
			UpdateButtonVisibility(buttonLeft, !isPointSelected);
			UpdateButtonVisibility(buttonRight, !isPointSelected);
			UpdateButtonVisibility(buttonForward, !isPointSelected);
			UpdateButtonVisibility(buttonBackward, !isPointSelected);
			UpdateButtonVisibility(buttonMove, isPointSelected);
		};
		IgTutorialHacks.AllowWalk();
		if (cells == null) {
			UnblockSelectCellButtons(_unit);
		} else {
			UnblockSelectCellButtons(cells);
		}
		// The wait ends as soon as the unit stops being idle, that is, when it starts walking.
		// Guides are removed then, before it arrives.
		while (_unit.isIdle) {
			updateButtons();
			yield return null;
		}
		IgTutorialHacks.selectableCell = null;
		this.DestroyTutorialPrefab(pref);
		DestroyButtonHelper(buttonLeft);
		DestroyButtonHelper(buttonRight);
		DestroyButtonHelper(buttonForward);
		DestroyButtonHelper(buttonBackward);
		DestroyButtonHelper(buttonMove);
		// Wait until the unit's cell equals the point's cell.
		yield return IgTutorialScript.WaitReach(point, _unit);
		
		// Any remaining path is cut so the unit halts on the point's cell. Then all tutorial
		// blocks are reapplied.
		_unit.InterruptFollowPath();
		IgTutorialHacks.SetAll();
		this.DeactivatePoint(point);		
	}

	#region Key control	
	protected static void UnblockSelectCellButtons(IgUnit unit) {
		IgCoord[] pathCoords = null;
		// The path is built with every node reported unlocked. The using block restores the
		// previous lock delegate even if BuildPath throws.
		using (new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.graph, x => false)) {
			var customPath = new IgCombat.PathDetails();
			// Precondition: selectableCell must already be set, by ActivatePoint or by
			// WaitUserMoveToPoint. Otherwise .Value throws.
			if (IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(IgTutorialHacks.selectableCell.Value.id), customPath)) {
				pathCoords = IgSingletonMonoBehaviour<IgGame>.i.GetPathCells(customPath);
			}
		}
		UnblockSelectCellButtons(pathCoords);
	}

	protected static void UnblockSelectCellButtons(IgCoord[] cells) {
		IgTutorialHacks.blockMoveByButtons = false;
		IgTutorialHacks.blockCellSelect = false;
		// Unblocking never leaves a null list. If no path was found, the list is empty and no cell
		// is selectable by buttons. BlockSelectCellButtons is the only place that sets it back to
		// null.
		IgTutorialHacks.buttonSelectableCells = cells == null ? new IgCoord[0] : cells;
	}

	protected static void BlockSelectCellButtons() {
		IgTutorialHacks.selectableCell = null;
		IgTutorialHacks.blockCellSelect = true;
		IgTutorialHacks.blockMoveByButtons = true;
		IgTutorialHacks.buttonSelectableCells = null;
	}
	
	private static void UpdateButtonVisibility(ButtonHelper button, bool visibility) {
		if (button == null) return;
		if (button.gameObject == null) return;
		button.gameObject.SetRenderableRecursively(visibility);
	}
	#endregion

	private static IEnumerator WaitReach(Component point, IgUnit unit) {
		while (IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(point.transform.position) != unit.coord) {
			yield return null;
		}
	}
	/// <summary>
	/// Отображает точку
	/// </summary>
	/// <param name="_unit">
	/// юнит
	/// </param>
	/// <param name="point">
	/// точка
	/// </param>
	protected void ActivatePoint(IgUnit _unit, IgWaypoint point) {
		point.Activate();
		IgTutorialHacks.selectableCell = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(point.transform.position);
		IgMissionScript.CameraEx(
			new IgCameraTask[] {
							new IgCameraLookAt(IgUtils.Middle(_unit, point))
			}
		);

	}
	
	/// <summary>
	/// Скрывает точку
	/// </summary>
	/// <param name="point">
	/// точка
	/// </param>
	protected void DeactivatePoint(IgWaypoint point) {
		point.Deactivate();
		IgTutorialHacks.selectableCell = null;
	}

	/// <summary>
	/// Показывает ожидания выбора юнита пользователем
	/// </summary>
	/// <param name="_unit">
	/// ожидаемый юнит
	/// </param>
	protected IEnumerator WaitUserSelectUnit(IgUnit _unit) {
		IntantiatedPrefab pref1 = this.TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_single",
		                                              IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(_unit.position, 11), null, null, null);
		
		yield return WaitUserSelectUnitSimple(_unit);
		this.DestroyTutorialPrefab(pref1);
	}
	
	/// <summary>
	/// Ожидания выбора юнита пользователем
	/// </summary>
	/// <param name="_unit">
	/// ожидаемый юнит
	/// </param>
	protected IEnumerator WaitUserSelectUnitSimple(IgUnit _unit) {
		// Hack
		bool _blockInput = IgTutorialHacks.blockInput;
		IgUnit _selectableUnit = IgTutorialHacks.selectableUnit;
		bool _blockAllyUnitsSwipeButton = IgTutorialHacks.blockAllyUnitsSwipeButton;
		IgTutorialHacks.blockAllyUnitsSwipeButton = false;
		IgTutorialHacks.blockInput = false;
		IgTutorialHacks.selectableUnit = _unit;
		// A unit of the current player-controlled turn team must become the active ally. Any other
		// unit must become the targeted enemy.
		if (IgSingletonMonoBehaviour<IgCombat>.i.IsTurnTeam(_unit) && _unit.team.isPlayerControlled) {
			IgTutorialHacks.blockAllyPathInfo = false;
			while (IgSingletonMonoBehaviour<IgCombat>.i.activeAlly != _unit) {
				yield return null;
			}
		} else {
			IgTutorialHacks.blockEnemySelector = false;
			while (IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy != _unit) {
				yield return null;
			}
		}
		IgTutorialHacks.blockInput = _blockInput;
		IgTutorialHacks.selectableUnit = _selectableUnit;
		IgTutorialHacks.blockAllyUnitsSwipeButton = _blockAllyUnitsSwipeButton;
	}

	/// <summary>
	/// Показывает ожидание конца хода игроком
	/// </summary>
	/// <param name='skipAiRoundTrip'>
	/// Не ждать, пока ход противника закончится и вернётся к игроку
	/// </param>
	protected IEnumerator WaitUserEndTurn(bool skipAiRoundTrip) {
		return WaitUserEndTurn();
	}

	/// <summary>
	/// Показывает ожидание конца хода игроком
	/// </summary>
	protected IEnumerator WaitUserEndTurn() {
		yield return WaitUserEndTurn(true, true, false);
	}

	protected IntantiatedPrefab CreateEndTurnFinger() {
		return this.TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.NextTurnUI, "Tutorial_Finger_Tap_double", new Vector3(-50f, 55, -1f), 180f, null, new Vector3(-465, 320f, -1));
	}
	
	protected GameObject CreateEndTurnFingerObject() {
		return this.CreateTutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.NextTurnUI, "Tutorial_Finger_Tap_double", new Vector3(-50f, 55, -1f), 180f, null, new Vector3(-465, 320f, -1));
	}
	
	/// <summary>
	/// Показывает ожидание конца хода игроком
	/// </summary>
	protected IEnumerator WaitUserEndTurn(bool showTask, bool showFinger, bool showButton) {
		IntantiatedPrefab pref2 = null;
		if (showFinger) {
			pref2 = CreateEndTurnFinger();
		}
		ButtonHelper button = null;
		if (showButton) {
			button = CreateButtonHelper("End Turn", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(-400f, 64, -1f));
		}
		// The previous task is re-shown afterwards, unless it already was the end-turn task.
		IgLocalizationTag prev_task = CurrentTask() != IgLocTag.GUI_TUTORIAL_TASK_END_TURN ? CurrentTask() : IgLocalizationTag.empty;
		if (showTask) {
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_END_TURN);
		}
		IgTutorialHacks.blockNextTurn = false;
		// This waits until the turn passes away from the player team.
		while (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam) {
			yield return null;
		}
		IgTutorialHacks.SetAll();
		if (showTask) {
			TaskComplete();
		}
		
		DestroyButtonHelper(button);
		DestroyTutorialPrefab(pref2);
		if (!prev_task.IsEmpty()) {
			if (showTask) {
				ShowTask(prev_task);
			}
		}
	}

	/// <summary>
	/// Создает палец перехода в инфо юнита через кнопку выбора юнита
	/// </summary>
	
	/// <returns>
	/// Префаб
	/// </returns>
	/// <param name='_ally'>
	/// Выбор юнита - игрока или противника 
	/// </param>
	/// <param name='button'>
	/// Кнопка
	/// </param>
	IntantiatedPrefab CreateEnterUnitInfoFinger(bool _ally, MonoBehaviour button) {
		return this.TutorialPrefab("GuideFinger", !_ally ? IntantiatedPrefab.Parent.RightUI : IntantiatedPrefab.Parent.LeftUI, !_ally ? "Tutorial_Finger_Tap_double_45ccw" : "Tutorial_Finger_Tap_double_45", button.transform.localPosition + 
		                           new Vector3(0, 0, -0.5f), null, null,
		                           button.transform.localPosition + (!_ally ? new Vector3(-435f, -205f, -0.5f) : new Vector3(435f, -205, -0.5f)) );
	}

	/// <summary>
	/// Ожидание перехода в инфо союзника через кнопку выбора юнита
	/// </summary>
	/// <param name='hideButtonShop'>
	/// Магазин закрыт, пока игрок не войдет в инфо юнита
	/// </param>
	/// <param name='debugLogClick'>
	/// Писать в лог нажатия мимо кнопки
	/// </param>
	/// <param name='otherClickAction'>
	/// Диалог, появляющийся при нажатии другого места, не кнопки
	/// </param>
	protected IEnumerator WaitUserEnterUnitInfo(bool hideButtonShop, bool debugLogClick, Func<IEnumerator> otherClickAction) {
		IgTutorialHacks.blockShop |= hideButtonShop;
		return WaitUserEnterUnitInfo(true, true, otherClickAction, false);
	}

	/// <summary>
	/// Ожидание перехода в инфо юнита через кнопку выбора юнита
	/// </summary>
	
	/// <param name='_ally'>
	/// Выбор юнита - игрока или противника
	/// </param>
	/// <param name='finger'>
	/// Отображение пальца
	/// </param>
	/// <param name='otherClickDialog'>
	/// Диалог, появляющийся при нажатии другого места, не кнопки
	/// </param>
	protected IEnumerator WaitUserEnterUnitInfo(bool _ally, bool finger, Func<IEnumerator> otherClickDialog, bool showButton) {
		bool blockUnitDoubleTapButton = !_ally ? IgTutorialHacks.blockEnemyUnitDoubleTapButton : IgTutorialHacks.blockAllyUnitDoubleTapButton;
		if (_ally) {
			IgTutorialHacks.blockAllyUnitDoubleTapButton = false;
		}  else {
			IgTutorialHacks.blockEnemyUnitDoubleTapButton = false;
		}
		IntantiatedPrefab pref = null;
		IgUnitActionButton button = !_ally ? IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.enemyButton : IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.allyButton;
		if (finger) {
			pref = CreateEnterUnitInfoFinger(_ally, button);
		}
		ButtonHelper buttonInfo = null;
		if (showButton) {
			buttonInfo = CreateButtonHelper("Enemy Info", IntantiatedPrefab.Parent.RightUI,
			                         button.transform.localPosition + new Vector3(-100f, -140f, -1f));
		}
		
		
		bool clickOther = false;
		// This filter never blocks input; it always returns true. It only notes presses that hit
		// neither the target button nor the in-game menu button.
		UIManager.InputFilter otherClickFilter = p => {
			if (p.evt == POINTER_INFO.INPUT_EVENT.PRESS && 
				!CheckUIRay(p, button) &&
				!CheckUIRay(p, IgSingletonMonoBehaviour<IgCombatUI>.i.IngameMenuButton))
				{
				clickOther = true;
			}
			return true;
		};
		if (otherClickDialog != null) {
			UIManager.instance.SetInputFilter(otherClickFilter);
		}
		while (!IgSingletonMonoBehaviour<IgCombatUI>.i.IsUnitInfoOpen()) {
			if (clickOther) {
				// While the explanatory dialog runs, only clicks on the dialog pass. The finger is
				// shown during the dialog even when finger is false. Afterwards it comes back only
				// if finger is true.
				UIManager.instance.SetInputFilter(p => CheckUIRayDialog(p));
				DestroyTutorialPrefab(pref);
				pref = CreateEnterUnitInfoFinger(_ally, button);
				yield return otherClickDialog();
				DestroyTutorialPrefab(pref);
				pref = finger ? CreateEnterUnitInfoFinger(_ally, button) : null;
				UIManager.instance.SetInputFilter(otherClickFilter);
				clickOther = false;
			}
			yield return null;
		}
		this.DestroyTutorialPrefab(pref);
		DestroyButtonHelper(buttonInfo);
		// Once unit info is open, all UI input is blocked. The double-tap block flag is restored
		// to its earlier value.
		UIManager.instance.SetInputFilter(p => false);
		if (!_ally) {
			IgTutorialHacks.blockEnemyUnitDoubleTapButton = blockUnitDoubleTapButton;
		}  else {
			IgTutorialHacks.blockAllyUnitDoubleTapButton = blockUnitDoubleTapButton;
		}
		yield return Wait(1f);
	}
	
	protected IEnumerator WaitUserExitFromUnitInfo() {
		return WaitUserExitFromUnitInfo(false, false, false, false);
	}

	/// <summary>
	/// Ожидание перехода из инфо юнита, переход к игре через кнопку закрытия панели юнита
	/// </summary>
	
	/// <param name='arrow'>
	/// Использовать кнопку или нет
	/// </param>
	protected IEnumerator WaitUserExitFromUnitInfo(bool arrow, bool enterToMoneyShop, bool movingPointer, bool showButton) {
		IntantiatedPrefab pref = null;
		Vector3? movingFrom = null;
		if (movingPointer) {
			// A moving pointer slides in from local zero to its target over one second.
			movingFrom = Vector3.zero;
		}
		ButtonHelper buttonInfo1 = null;
		ButtonHelper buttonInfo2 = null;
		if (showButton) {
			buttonInfo1 = CreateButtonHelper("_BACK_BUTTON_", IntantiatedPrefab.Parent.UnitInfoUI,
			                         IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backButton.transform.position + new Vector3(130f, 30, -151));
			buttonInfo2 = CreateButtonHelper("_BACK_MOUSE_", IntantiatedPrefab.Parent.UnitInfoUI,
			                         IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backButton.transform.position + new Vector3(250f, 30, -151));
		}
		if (arrow) {
			pref = this.TutorialPrefab("Tutorial_Arrow_Left", IntantiatedPrefab.Parent.UnitInfoUI, "Tutorial_arrow_blinks", IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backButton.transform.position + new Vector3(40, 0, -150), null, null, movingFrom);
		} else {
			pref = this.TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.UnitInfoUI, "Tutorial_Finger_Tap_single_45", IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backButton.transform.position + new Vector3(0, 0, -150), 90f, null, movingFrom);
		}
		IgInputManager.filterMode = IgInputManager.FilterMode.EnableBackButton;
		// Only non-drag events on the back button pass, plus the money shop panel when
		// enterToMoneyShop is set.
		UIManager.instance.SetInputFilter(p => {
			if (p.evt != POINTER_INFO.INPUT_EVENT.DRAG &&
				CheckUIRay(p, IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backButton)) {
				return true;
			}
			if (enterToMoneyShop && CheckUIRayMoneyShop(p)) {
				return true;
			}
			
			return false;
		});
		while (IgSingletonMonoBehaviour<IgCombatUI>.i.IsUnitInfoOpen()) {
			yield return null;
		}
		this.DestroyTutorialPrefab(pref);
		DestroyButtonHelper(buttonInfo1);
		DestroyButtonHelper(buttonInfo2);
		// After the panel closes, UI input stays fully blocked and buttons disabled for one
		// second. Only then is the filter removed.
		UIManager.instance.SetInputFilter(p => false);
		IgInputManager.filterMode = IgInputManager.FilterMode.DisableButtons;
		yield return Wait(1f);
		UIManager.instance.RemoveInputFilter();
	}
	
	
	/// <summary>
	/// Ожидание перехода пользователем указанному объекту
	/// </summary>
	
	/// <param name='_element'>
	/// Объект, до которого нужно дойти игроку
	/// </param>
	/// <param name='_condition'>
	/// Условие, предварительно переопределяющее достижение цели
	/// </param>
	/// <param name='_finger'>
	/// Использовать палец или нет
	/// </param>
	/// <param name='offset'>
	/// Относительное смещение пальца к элементу (обычно, передвигается по Z координате)
	/// </param>
	/// <param name='angle'>
	/// Угол поворота анимации
	/// </param>
	/// <param name='otherTapDialogUnit'>
	/// Диалог, возникающий при нажатии игроком другой области
	/// </param>
	/// <param name='otherTapMessage'>
	/// Сообщение, возникающее при нажатии игроком другой области
	/// </param>
	protected IEnumerator WaitUserTapOnUnitInfoElement(GameObject _element, Func<bool> _condition, string _finger, Vector3 offset, float? angle,
	                                                   string otherTapDialogUnit, IgLocalizationTag otherTapMessage, bool enterToMoneyShop) {
		IntantiatedPrefab pref = null;
		// An empty _finger shows the blinking arrow. Otherwise _finger is the finger animation
		// name.
		if (string.IsNullOrEmpty(_finger)) {
			pref = this.TutorialPrefab("Tutorial_Arrow_Left", IntantiatedPrefab.Parent.UnitInfoUI, "Tutorial_arrow_blinks", _element.transform.position + new Vector3(0, 0, -150) + offset, angle, null, null);
		} else {
			pref = this.TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.UnitInfoUI, _finger, _element.transform.position + new Vector3(0, 0, -150) + offset, angle, null, null);
		}
		bool tapOtherPlace = false;
		UIManager.instance.SetInputFilter(p => {
			if (p.evt != POINTER_INFO.INPUT_EVENT.DRAG &&
				CheckUIRay(p, _element)) {
				return true;
			}
			if (enterToMoneyShop && CheckUIRayMoneyShop(p))
				return true;
			// Presses outside the element are blocked and noted. The dialog runs only if
			// otherTapMessage is set, and the flag is reset after each dialog.
			if (p.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
				tapOtherPlace = true;
			}
			return false;
		});
		while (!_condition()) {
			if (tapOtherPlace && !otherTapMessage.IsEmpty()) {
				yield return TutorialDialog(otherTapDialogUnit, otherTapMessage);
				tapOtherPlace = false;
			}
			yield return null;
		}
		UIManager.instance.SetInputFilter(p => false);
		this.DestroyTutorialPrefab(pref);
	}
	#endregion


	/// <summary>
	/// Проверка на совпадение луча и объекта
	/// </summary>
	/// <param name="p">
	/// описание положения курсора
	/// </param>
	/// <param name="obj">
	/// игровой объект
	/// </param>
	/// <returns>
	/// находится ли курсор в пределах коллайдера объекта
	/// </returns>
	protected static bool CheckUIRay(POINTER_INFO p, Component obj) {
		return CheckUIRay(p, obj.gameObject);
	}
	
	/// <summary>
	/// Проверка на совпадение луча и объекта
	/// </summary>
	/// <param name="p">
	/// описание положения курсора
	/// </param>
	/// <param name="obj">
	/// игровой объект
	/// </param>
	/// <returns>
	/// находится ли курсор в пределах коллайдера объекта
	/// </returns>
	protected static bool CheckUIRay(POINTER_INFO p, UnityEngine.GameObject obj) {
		foreach (var collider in obj.GetComponentsInChildren<Collider>()) {
			RaycastHit hit;
			// A collider counts only if it is a trigger, is hit within p.rayDepth, and its layer
			// bit is in p.layerMask. For layer 5, the tested bit is 1 << 5 = 32.
			if (collider.isTrigger && collider.Raycast(p.ray, out hit, p.rayDepth) && ((1 << collider.gameObject.layer) & p.layerMask) != 0) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Проверка на совпадение луча и диалогового объекта
	/// </summary>
	/// <param name="p">
	/// описание положения курсора
	/// </param>
	/// <returns>
	/// находится ли курсор в пределах диалогового окна
	/// </returns>
	protected static bool CheckUIRayDialog(POINTER_INFO p) {
		return CheckUIRay(p, IgSingletonMonoBehaviour<IgDialogUI>.i);
	}
	
	
	/// <summary>
	/// Проверка на совпадение луча и GUI диалогового объекта
	/// </summary>
	/// <param name="p">
	/// описание положения курсора
	/// </param>
	/// <returns>
	/// находится ли курсор в пределах диалогового окна
	/// </returns>
	protected static bool CheckUIRayGUIDialog(POINTER_INFO p) {
		return CheckUIRay(p, IgSingletonMonoBehaviour<IgGUIDialog>.i);
	}
	
	
	/// <summary>
	/// Проверка на нажатие по выходу из информации в магазин
	/// </summary>
	protected static bool CheckUIRayMoneyShop(POINTER_INFO p) {
		return CheckUIRay(p, IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.i);
	}

	/// <summary>
	/// gameObject fields are not saved, so every recorded prefab and helper is rebuilt here.
	/// CreateTutorialPrefab and ButtonHelper.Create are used because neither adds to the lists.
	/// Going through TutorialPrefab would change instantiatedPrefabs during the foreach and throw.
	/// moveFromPosition is not recorded, so restored prefabs appear directly at their destination.
	/// </summary>
	protected override void OnDeserialized() {
		foreach (IntantiatedPrefab prefab in instantiatedPrefabs) {
			prefab.gameObject = CreateTutorialPrefab(prefab.name, prefab.parent, prefab.animation, prefab.position, prefab.angle, prefab.worldPosition, null);
		}
		foreach (ButtonHelper helper in this.buttonHelpers) {
			helper.Create();
		}
		// The skip button's callback is not saved, only this flag, so it is rebound after loading.
		if (this.enabledSkipButton) {
			this.EnableSkipButton();
		}
		base.OnDeserialized();
	}

	protected override void OnDestroy() {
		
		// Each singleton is touched only if it is still instantiated during teardown.
		if (IgSingletonClassic<IgPlayerProfile>.isInstantiated) {
			IgSingletonClassic<IgPlayerProfile>.i.SwitchToMain();
		}
		if (UIManager.IsInstantiated) {
			UIManager.instance.RemoveInputFilter();
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Пытается заспавнить юнита, проверяя свободна ли точка
	/// </summary>
	/// <param name="spawn">
	/// Параметр спавна юнита
	/// </param>
	/// <returns>
	/// заспавненный юнит
	/// </returns>
	protected static IgUnit SafeSpawn(IgSpawn spawn) {
		// Returns null when no graph node lies at the spawn position or the node is locked.
		// Nothing is spawned then.
		int nodeIndex = IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(spawn.position);
		if (nodeIndex < 0) {
			return null;
		}
		if (IgSingletonMonoBehaviour<IgGame>.i.graph.IsNodeLocked(nodeIndex)) {
			return null;
		}
		return IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn);
	}

	/// <summary>
	/// Отображает все инстанцированные объекты для обучения
	/// </summary>
	/// <param name="show">
	/// показывать или скрывать
	/// </param>
	protected void ShowTutorialPrefabs(bool show) {
		foreach (IntantiatedPrefab prefab in instantiatedPrefabs) {
			if (prefab.gameObject == null) {
				continue;
			}
			prefab.gameObject.SetRenderableRecursively(show);
		}
	}
	
	/// <summary>
	/// Скрывает все инстанцированные объекты для обучения во время паузы
	/// </summary>
	/// <param name="p">
	/// есть ли пауза?
	/// </param>
	public override void OnPause(bool p) {
		base.OnPause(p);
		// Tutorial prefabs are hidden while paused and shown again on resume.
		ShowTutorialPrefabs(!p);
	}
	
	/// <summary>
	/// Находит кнопку навыка и сам навык по индексу кнопки
	/// </summary>
	/// <param name="left">
	/// Левая кнопка или правая
	/// </param>
	/// <param name="id">
	/// индекс кнопки
	/// </param>
	/// <param name="button">
	/// найденная кнопка или null
	/// </param>
	/// <param name="skill">
	/// найденный навык или null
	/// </param>
	protected static void ShowSkillInfoParameters(bool left, int id, out IgUnitActionButton button, out IgSkill skill) {
		button = null;
		skill = null;
		IgUnitActionButton[] buttons = left ? IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.leftSkillButtons : IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons;
		// A null array or an index out of range leaves both outputs null.
		if (buttons == null || id < 0 || id >= buttons.Length) {
			return;
		}
		button = buttons[id];
		skill = left ? IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.GetLeftButtonSkill(id) : IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.GetRightButtonSkill(id);
	}
	
	/// <summary>
	/// Отображает панель с описанием навыка
	/// </summary>
	/// <param name="left">
	/// показывать левый или правый навык
	/// </param>
	/// <param name="type">
	/// тип навыка
	/// </param>
	/// <returns>
	/// succesfull?
	/// </returns>
	protected static bool ShowSkillInfoPanel(bool left, IgSkill.Type type) {
		if (!IgSingletonMonoBehaviour<IgUnitInfoLong>.isInstantiated) {
			return false;
		}
		IgUnitActionButton button;
		IgSkill skill;
		int id = FindSkillButton(left, type);
		// If execution continues past the assert, a missing skill returns false instead of being
		// used as an index.
		IgUtils.Assert(id >= 0);
		if (id < 0) {
			return false;
		}
		ShowSkillInfoParameters(left, id, out button, out skill);
		if (button == null || skill == null) {
			return false;
		}
		IgSingletonMonoBehaviour<IgUnitInfoLong>.instance.StandartShow(button.gameObject.transform.position, skill, true, false);
		return true;
	}
	
	/// <summary>
	/// Скрывает панель с описанием навыка
	/// </summary>
	protected static void HideSkillInfoPanel() {
		if (IgSingletonMonoBehaviour<IgUnitInfoLong>.isInstantiated) {
			IgSingletonMonoBehaviour<IgUnitInfoLong>.instance.StandartHide();
			IgSingletonMonoBehaviour<IgUnitInfoLong>.i.showWithDialog = false;
		}
	}
	
	/// <summary>
	/// Отображает панель с описанием навыка после паузы, отображает только пока панель не будет закрыта пользователем
	/// </summary>
	/// <param name="left">
	/// какая кнопка левая или правая
	/// </param>
	/// <param name="type">
	/// тип навыка
	/// </param>
	/// <param name="delay">
	/// пауза
	/// </param>
	public static IEnumerator ShowSkillInfo(bool left, IgSkill.Type type, float delay = 0f) {
		int id = FindSkillButton(left, type);
		IgUtils.Assert(id >= 0);
		if (id < 0) {
			yield break;
		}
		yield return ShowSkillInfo(left, id, delay);
	}
	
	/// <summary>
	/// Отображает панель с описанием навыка после паузы, отображает только пока панель не будет закрыта пользователем
	/// </summary>
	/// <param name="left">
	/// какая кнопка левая или правая
	/// </param>
	/// <param name="id">
	/// идентификатор кнопки
	/// </param>
	/// <param name="delay">
	/// пауза
	/// </param>	
	public static IEnumerator ShowSkillInfo(bool left, int id, float delay = 0f) {
		// One frame is yielded before anything is checked.
		yield return null;
		if (!IgSingletonMonoBehaviour<IgUnitInfoLong>.isInstantiated) {
			yield break;
		}
		IgUnitActionButton button;
		IgSkill skill;
		ShowSkillInfoParameters(left, id, out button, out skill);
		if (button == null || skill == null) {
			yield break;
		}

		bool needClose = false;
		UIManager.InputFilter backupFilter = UIManager.instance.GetInputFilter();
		IgInputManager.FilterMode backupFilterMode = IgInputManager.filterMode;
		// Every event is let through, but any press ends the delay and the display.
		UIManager.instance.SetInputFilter(p => {if (p.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
				needClose = true;
			}
			return true;
		});
		IgInputManager.filterMode = IgInputManager.FilterMode.EnableButtons;
		float end_time = Time.time;
		if (delay > 0) {
			// The delay also ends early on any pressed key. With delay 2, the panel appears after
			// about 2 s and is gone by about 6 s at the latest.
			while (Time.time < end_time + delay && !needClose && IgSingletonClassic<IgInputManager>.i.GetPressedKey().isEmpty) {
				yield return null;
			}
		}
		
		if (!needClose) {
			IgSingletonMonoBehaviour<IgUnitInfoLong>.instance.StandartShow(button.gameObject.transform.position, skill, true, true);
			end_time = Time.time;
			// The panel stays up to 4 seconds, or until a press or until it closes by itself. The
			// saved filter and filter mode are restored afterwards.
			while (Time.time < end_time + 4 && !needClose && IgSingletonMonoBehaviour<IgUnitInfoLong>.instance.IsShow) {
				yield return null;
			}
			IgSingletonMonoBehaviour<IgUnitInfoLong>.instance.StandartHide();
		}
		UIManager.instance.SetInputFilter(backupFilter);
		IgInputManager.filterMode = backupFilterMode;
	}
	
	/// <summary>
	/// Отображает описание предмета, пока оно не будет закрыто пользователем или не истечет время
	/// </summary>
	/// <param name="e">
	/// элемент предмета
	/// </param>
	public static IEnumerator ShowItemInfo(IgItemGamePlay.Element e) {
		if (e == null) {
			yield break;
		}
		yield return null;
		if (!IgSingletonMonoBehaviour<IgUnitInfoLong>.isInstantiated) {
			yield break;
		}

		bool needClose = false;
		UIManager.InputFilter backupFilter = UIManager.instance.GetInputFilter();
		UIManager.instance.SetInputFilter(p => {if (p.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
				needClose = true;
			}
			return true;
		});
		
		e.ShowItemInfo(true);
		
		float end_time = Time.time;
		// The description shows for up to 4 seconds, or until the next press.
		while (Time.time < end_time + 4 && !needClose) {
			yield return null;
		}
		
		e.ShowItemInfo(false);
		UIManager.instance.SetInputFilter(backupFilter);
	}
	
	/// <summary>
	/// Находит индекс кнопки навыка заданного типа
	/// </summary>
	/// <param name="left">
	/// Левая кнопка или правая
	/// </param>
	/// <param name="type">
	/// тип навыка
	/// </param>
	/// <returns>
	/// индекс кнопки навыка
	/// </returns>
	protected static int FindSkillButton(bool left, IgSkill.Type type) {
		// Skills are scanned from index 0 until the first slot without a skill. The first match
		// wins, and -1 means no match. A type placed after an empty slot is never found.
		int id = 0;
		while (true) {
			IgSkill skill = left ? IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.GetLeftButtonSkill(id) : IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.GetRightButtonSkill(id);
			if (skill == null) {
				break;
			}
			if (skill.type == type) {
				return id;
			}
			id += 1;
		}
		return -1;
	}
	
	/// <summary>
	/// Создает позицию для указывающего объекта, указывающего на кнопку с указанным типом навыка
	/// </summary>
	/// <param name="left">
	/// Левая кнопка или правая
	/// </param>
	/// <param name="type">
	/// тип навыка
	/// </param>
	/// <param name="offset">
	/// смещение
	/// </param>
	/// <returns>
	/// позиция
	/// </returns>
	protected Vector3 MakeSkillButtonPointerPosition(bool left, IgSkill.Type type, Vector3 offset = default(Vector3)) {
		int id = FindSkillButton(left, type);
		IgUtils.Assert(id >= 0);
		if (id < 0) {
			return Vector3.zero;
		}
		return MakeSkillButtonPointerPosition(left, id, offset);
	}
	
	/// <summary>
	/// Создает позицию для указывающего объекта, указывающего на кнопку с указанным типом навыка
	/// </summary>
	/// <param name="left">
	/// Левая кнопка или правая
	/// </param>
	/// <param name="id">
	/// номер кнопки
	/// </param>
	/// <param name="offset">
	/// смещение
	/// </param>
	/// <returns>
	/// позиция
	/// </returns>
	protected Vector3 MakeSkillButtonPointerPosition(bool left, int id, Vector3 offset = default(Vector3)) {
		IgUnitActionButton[] buttons = left ? IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.leftSkillButtons : IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons;
		Vector3 pos = buttons[id].transform.position + offset;
		// Z is always replaced by actionButtonPointerZOffset (5), so offset.z has no effect.
		pos.z = actionButtonPointerZOffset;
		return pos;
	}

	/// <summary>
	/// Создает диалоговую кнопку, отвечающую за пропуск сценария
	/// </summary>
	protected void EnableSkipButton() {
		enabledSkipButton = true;
		IgSingletonMonoBehaviour<IgCombatUI>.i.NextTurnButton.balloonAction = OnSkipTutorial;
	}
	
	/// <summary>
	/// Обработчик нажатия кнопки пропуска сценария
	/// </summary>
	private void OnSkipTutorial() {
		// The reward is reset to an empty one before the combat ends as a surrender.
		skipTutorialMode = true;
		IgSingletonMonoBehaviour<IgCombatUI>.i.NextTurnButton.HideConfirmation();
		IgSingletonMonoBehaviour<IgGame>.i.reward = new IgGame.Reward();
		IgSingletonMonoBehaviour<IgGame>.i.StopCombat(IgGameState.SURRENDER);
	}
	
	protected IEnumerator MoveUnit(IgUnit unit, int cellId) {
		return MoveUnit(unit, cellId, false);
	}

	/// <summary>
	/// Двигает юнита по клетке
	/// </summary>
	/// <param name="unit">
	/// юнит
	/// </param>
	/// <param name="cellId">
	/// идентификатор клетки
	/// </param>
	/// <param name="skip">
	/// сразу ли переместить юнита, или показать анимацию
	/// </param>
	protected IEnumerator MoveUnit(IgUnit unit, int cellId, bool skip) {
		return MoveUnit(unit, cellId, skip, false);
	}
	
	/// <summary>
	/// Двигает юнита по клетке
	/// </summary>
	/// <param name="unit">
	/// юнит
	/// </param>
	/// <param name="cellId">
	/// идентификатор клетки
	/// </param>
	/// <param name="skip">
	/// сразу ли переместить юнита, или показать анимацию
	/// </param>
	protected IEnumerator MoveUnit(IgUnit unit, int cellId, bool skip, bool dontSpendAP) {
		if (!skip) {
			IgCombat.PathDetails path = new IgCombat.PathDetails();
			IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, cellId, path);
			if (dontSpendAP) IgCombat.pathBuildIgnoreStepCost = true;
			IgCombat.FollowPath(unit, path, dontSpendAP, false);
			IgCombat.pathBuildIgnoreStepCost = false;
			yield return WaitUnitBusy(unit);
		} else {
			// Skip places the unit on the cell directly: no walking, and no path is built.
			unit.SetupPositionCoord(IgSingletonMonoBehaviour<IgGrid>.i[cellId].coord);
		}
	}
	
	/// <summary>
	/// Опциональная настройка для мини-обучения
	/// </summary>
	protected void MiniTutorialInit() {
		
	}
	
	/// <summary>
	/// Стандартное начало мини-обучения
	/// </summary>
	protected IEnumerator MiniTutorialMissionStart() {
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		IgSingletonMonoBehaviour<IgAi>.i.enableAi = false;
		IgSingletonMonoBehaviour<IgGame>.i.combat.demoMode = false;
		IgTutorialHacks.SetAll();
		// The token object marks this script's requests to the task panel and notifications.
		IgSingletonMonoBehaviour<IgCombatUI>.i.TaskPanel.autoPullInDisabled += this.tutorialDisabler;
		IgTutorialHacks.blockToolTips = true;
		IgTutorialHacks.blockMoveCameraByButtons = true;
		IgTutorialHacks.blockBonusLoot = true;
		// The coroutine finishes two frames after combat starts.
		StartCombat();
		yield return null;
		yield return null;
	}

	protected IEnumerator MiniTutorialVictoryFinal() {
		return MiniTutorialVictoryFinal(null, null);
	}

	/// <summary>
	/// Выполнение успешной проверки мини-обучения
	/// </summary>
	
	/// <param name='dialog'>
	/// Реплика
	/// </param>
	/// <param name='point'>
	/// Точку концзума
	/// </param>
	protected IEnumerator MiniTutorialVictoryFinal(string dialog, Transform point) {
		yield return MiniTutorialVictoryFinal(dialog, point, true);
	}
	
	protected IEnumerator MiniTutorialVictoryFinal(string dialog, Transform point, bool withEnd) {
		// If stopping combat fails, the rest is skipped, including the mission end.
		using (new IgMissionScript.Cutscene(true)) {
			yield return StopCombat(IgGameState.VICTORY);
			
			if (!successStopCombat) {
				yield break;
			}
			// Wait for idle both before and after burying bodies, then one more second.
			yield return IgMissionScript.WaitForIdle();
			IgSingletonMonoBehaviour<IgGame>.i.BuryAllDeadBodies(true);
			yield return IgMissionScript.WaitForIdle();
			yield return Wait(1.0f);
			foreach (var u in alivePlayerUnits) {
				u.StopAiming();
			}
			if (point != null) {
				yield return IgMissionScript.Camera(
					new IgCameraLookAt(point, 2.0f) & new IgCameraZoom(0, 2.0f));
			}
			if (dialog != null) {
				yield return RandomSkipableDialog(dialog);
			}
			IgSingletonMonoBehaviour<IgCombatUI>.instance.Notification.Enable(tutorialDisabler);
			yield return WaitNotifications();
		}
		// withEnd false moves straight on to the next mission instead of the end screen.
		if (withEnd) {
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowMissionEnd();	
		} else {
			IgMissionScript.NextMission();
		}
	}
	
	/// <summary>
	/// Выполнение неуспешной проверки мини-обучения
	/// </summary>
	protected IEnumerator MiniTutorialDefeatFinal() {
		using (new IgMissionScript.Cutscene(true)) {
			yield return StopCombat(IgGameState.DEFEAT);
			if (!successStopCombat) {
				yield break;
			}
			yield return IgMissionScript.WaitForIdle();
			IgSingletonMonoBehaviour<IgCombatUI>.instance.Notification.Enable(tutorialDisabler);
			yield return WaitNotifications();
		}
        IgSingletonMonoBehaviour<IgCombatUI>.i.ShowMissionEnd();
	}

	/// <summary>
	/// Заменить приоритетные цели атак AI юнитов, с заданным классом, на случайного игрока
	/// </summary>
	/// <param name="deadUnit">
	/// Погибший юнит, если не на стороне игрока, то выходим
	/// </param>
	protected void SwitchBehaviourToAttack(IgUnit deadUnit) {
		// Only the death of a player-team unit triggers the switch. It does nothing if no player
		// units are alive.
		if (!deadUnit.team.isPlayerTeam) return;
		var playerUnits = IgUnit.FindAliveUnitsPlayerTeam();
		if (playerUnits == null || playerUnits.Length == 0) return;
        var aiUnits = IgUnit.FindAliveUnitsAITeam();
		if (aiUnits == null) return;
		foreach (var unit in aiUnits) {
			// Only Otello-behaviour AI units that prioritised the dead unit's class are changed.
			// They switch to the class of the first alive player unit.
			if(unit.behaviourType == BehaviourType.Otello && unit.PriorityAttackClass == deadUnit.parms.clas) {
				unit.PriorityAttackClass = playerUnits[0].parms.clas;
			}
		}
	}
	
	/// <summary>
	/// Стандартное создание врага и его перемещения на точку (вместо SetupUnitByLogic + SetupWayPoint)
	/// </summary>
	
	/// <param name='spawn'>
	/// Точка спавна, указывающая и на точку передвижения юнита
	/// </param>
	protected IEnumerator SafePointSpawnAndMove(IgSpawn spawn, bool clearAP) {
		if (spawn == null) yield break;
		// This falls back to a free cell near the spawn's cell. An invalid result cancels the
		// spawn.
		var spawnCoord = IgMissionScript.FindSpawnPoint(new IgCoord(IgSingletonMonoBehaviour<IgGrid>.i.RemapToCellId(spawn.position)));
		if (!spawnCoord.isValid) yield break;
		IgDoor door = Util.GetComponentInChildrenSafe<IgDoor>(spawn.gameObject);
		GameObject point = spawn.gameObject.FindChild("point");
		// A child named "point" overrides the position, aligned to the grid, and enables the door
		// and spawn animation. Otherwise the unit appears at the found cell's centre.
		if (point != null) {
			Vector3 p = point.transform.position;
			IgSingletonMonoBehaviour<IgGrid>.i.AlignPoint(ref p);
			spawn.transform.position = p;
		} else {
			spawn.transform.position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(spawnCoord);
		}
		var enemy = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn, false, false);
		if (enemy == null) yield break;
		if (clearAP) enemy.SetupActionPoints(0);
		if (point != null) {
			if (door != null) {
				yield return IgMissionScript.OpenDoor(door);
			}
			yield return IgMissionScript.DefaultSpawnAnimation2(enemy, spawnCoord, false);
			if (door != null) {
				yield return IgMissionScript.CloseDoor(door);
			}
		}
		// The spawn component is removed before the unit follows its route. The route is cleared
		// once walked.
		Util.DestroyImmediateSafe(spawn);
		yield return MoveUnitRoute(enemy, false);
		enemy.personalRoute = null;
	}
	
	/// <summary>
	/// Старт передвижения юнита без использования PathWalk
	/// </summary>
	protected bool MoveUnitSmart(IgUnit unit, int cellId, bool dontSpendAP) {
		var oldLockDelegate = IgSingletonMonoBehaviour<IgGame>.i.graph.GetNodeLockDelegate();
		var blockedNodes = IgSingletonMonoBehaviour<IgGame>.i.MakeBlockedMovementNodes(false, true);
		foreach (var u in IgUnit.aliveUnits) {
			if (u.team.isAITeam) {
				IgSingletonMonoBehaviour<IgGame>.i.AddUnitToBlockedNodes(blockedNodes, u);
			}
		}
		// The path avoids nodes blocked for movement and cells of AI units. The original lock
		// delegate is restored right after building.
		IgSingletonMonoBehaviour<IgGame>.i.graph.SetNodeLockDelegate(id => blockedNodes.Contains(id));
		IgCombat.PathDetails path = new IgCombat.PathDetails();
		IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, cellId, path);
		IgSingletonMonoBehaviour<IgGame>.i.graph.SetNodeLockDelegate(oldLockDelegate);
		bool interrupt = false;
		// Index 0 is skipped. The path is cut just before the first step onto a player unit. A
		// player unit at step 3 leaves stepsAvailable = 2, and the method then returns true.
		for (int ip = 1; ip <= path.stepsAvailable; ++ip) {
			var stepCoord = IgSingletonMonoBehaviour<IgGame>.i.graph[path.path[ip]].coord;
			var unitInCell = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(stepCoord);
			if (unitInCell != null && unitInCell.team.isPlayerTeam) {
				path.stepsAvailable = ip - 1;
				interrupt = true;
				break;
			}
		}
		// The unit moves only if at least one step remains.
		if (path.stepsAvailable > 0) {
			IgCombat.FollowPath(unit, path, dontSpendAP, true);
		}
		return interrupt;
	}
	
	/// <summary>
	/// Создать стрелку-индикатор
	/// </summary>
    protected GameObject CreatePrefabArrowObject(Vector3 pos, bool animate, GameObject prefab) {
		return CreatePrefabArrowObject(this.gameObject, pos, animate, prefab);
	}
	
	/// <summary>
	/// создает помощника нажатия кнопок
	/// </summary>
	
	/// <param name='key'>
	/// код клавиши
	/// </param>
	/// <param name='parent'>
	/// родитель
	/// </param>
	/// <param name='position'>
	/// позиция
	/// </param>
	protected ButtonHelper CreateButtonHelper(string key, IntantiatedPrefab.Parent parent, Vector3 position) {
		// Returns null when button control is not in use, when the key has no code, or when the
		// prefab fails to load. Only created helpers are recorded.
		if (!IgCombatUI.UseButtonsToControl()) return null;
		ButtonHelper helper = new ButtonHelper();
		helper.key = key;
		helper.parent = parent;
		helper.position = position;
		helper.Create();
		if (helper.gameObject == null) {
			return null;
		}
		buttonHelpers.Add(helper);
		return helper;
	}
	
	/// <summary>
	/// Удаляет помощника нажатия кнопок
	/// </summary>
	
	/// <param name='helper'>
	/// Помощник
	/// </param>
	protected void DestroyButtonHelper(ButtonHelper helper) {
		if (helper == null) {
			return;
		}
		helper.Destroy();
		buttonHelpers.Remove(helper);
	}
	
	/// <summary>
	/// Обновляет локализацию всех помощников
	/// </summary>
	public void Localize() {
		foreach (var helper in buttonHelpers) {
			// Helper captions are refreshed, for example after a key is reassigned.
			helper.UpdateLocalization();
		}
	}
	
	/// <summary>
	/// Обработка жизненного цикла - обновление состояние помощников
	/// </summary>
	protected virtual void Update() {
		// Each helper's pressed sprite is refreshed every frame.
		foreach (var helper in buttonHelpers) {
			helper.Update();
		}
	}
}
