/*
 * IgEventObject is a named-state object driven by Message events addressed to its objectId. When
 * it has a zone, the message cell must be in that zone; otherwise it must equal the grid cell of
 * its position. Changing state invokes the UnityEvents of states with the matching id.
 * currentState is saved and reapplied on load. IgEventObjectDispatcher sends its configured
 * messages at Start and OnDestroy, tagged with its own cell.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[SaveGameSerialize]
public class IgEventObject : MonoBehaviour {
	[Serializable]
	public class State {
		public string id;
		public UnityEvent ev;
		/// <summary>
		/// When false, this state's event is skipped while a level is deserializing.
		/// </summary>
		public bool deserealize = true;
	}

	[DoNotSerialize]
	[SerializeField]
	private State[] states;

	[SerializeField]
	[Serialize]
	private string currentState = string.Empty;

	[SerializeField]
	private string objectId = "event_object";

	private void Awake() {
		// check is false, so the events for the initial or loaded state fire even though
		// currentState already equals it.
		ChangeState(currentState, false);

		// During a load the handler is added in OnDeserialized instead, so it is registered only
		// once.
		if (!LevelSerializer.IsDeserializing) {
			IgGameEventDispatcher.AddHandler(OnGameEvent);
		}
	}

	private void OnDeserialized() {
		ChangeState(currentState, false);
		IgGameEventDispatcher.AddHandler(OnGameEvent);
	}

	void OnDestroy() {
		IgGameEventDispatcher.RmHandler(OnGameEvent);
	}

	public void OnGameEvent(IgGameEventDispatcher.GameEvent e) {
		var message = e as IgGameEvent.Message;
		if (message == null || message.obj_to != objectId) {
			return;
		}
		// Messages without a valid cell are dropped. These include the ones a dispatcher sends
		// when no grid exists.
		if (!message.coord.isValid) {
			return;
		}
		var zone = GetComponent<IgZone>();
		if (zone != null) {
			if (!zone.Check(message.coord)) {
				return;
			}
		} else {
			if (!IgSingletonMonoBehaviour<IgGrid>.isInstantiated) {
				return;
			}
			var positionCoord = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(transform.position);
			if (positionCoord != message.coord) {
				return;
			}
		}

		ChangeState(message.message);
	}

	/// <summary>
	/// With check set, an unchanged state does nothing. Every state entry with the matching id is
	/// invoked, not only the first.
	/// </summary>
	public void ChangeState(string st, bool check = true) {
		if (check && currentState == st) {
			return;
		}

		currentState = st;
		if (states == null || states.Length == 0) {
			return;
		}
		foreach (var state in states) {
            // null проверка не работает если ev совместим с PersistentListenerMode.Object
            if (state == null) {
                continue;
            }
			if ((state.id == currentState) && (state.ev != null)) {
				if (state.deserealize || !LevelSerializer.IsDeserializing) {
					state.ev.Invoke();
				}
			}
		}
	}

	/// <summary>
	/// Stop and Rewind make the clip restart from its start even if it was already playing.
	/// </summary>
	public void PlayAnimation(string _name) {
		if (this.animation == null || this.animation[_name] == null) {
			return;
		}
		this.animation.Stop();
		this.animation.Rewind(_name);
		this.animation.Play(_name);
	}
}

// Диспетчер для посылки игровых событий объекту. Часто используется для объекта двери. У двери нет состояний, требующих сохранения. 
// Отсылаемое сообщение определяется классом объекта, выбранного в качестве получателя. IgEventObject - общий получатель.
public class IgEventObjectDispatcher : MonoBehaviour {
	[Serializable]
	public class Message {
		public string obj_from;
		public string obj_to;
		public string message;
	}

	[SerializeField]
	private Message[] onStart;

	[SerializeField]
	private Message[] onDestroy;

	[SerializeField]
	private bool onDeserialized;

	void Start() {
		SendMessages(onStart);
	}

	void OnDestroy() {
		SendMessages(onDestroy);
	}

	/// <summary>
	/// The sender cell is computed once and shared by all messages in the batch.
	/// </summary>
	void SendMessages(Message[] ms) {
		// Если происходит процесс сериализации, и объект не требует посылки сообщения, то выходим
		if (LevelSerializer.IsDeserializing && !onDeserialized) {
			return;
		}
		if (ms == null || ms.Length == 0) {
			return;
		}
		var coord = IgSingletonMonoBehaviour<IgGrid>.isInstantiated ?
			IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(transform.position) :
			IgCoord.invalid;
		foreach (var m in ms) {
			var e = new IgGameEvent.Message();
			e.obj_from = m.obj_from;
			e.obj_to = m.obj_to;
			e.coord = coord;
			e.message = m.message;
			IgGameEventDispatcher.Fire(e);
		}
	}
}
