using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class GameEventDispatcherTests : GameTest
{
	static void Set(object target, string field, object value)
	{
		// Only fields declared on the target's own type are found this way; private fields of a
		// base are not.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}

	static IgEventObject.State State(string id, UnityAction action)
	{
		IgEventObject.State state = new IgEventObject.State { id = id, ev = new UnityEvent() };
		state.ev.AddListener(action);
		return state;
	}

	static IgEventObjectDispatcher Sender(Vector3 position, string to, string onStart, string onDestroy)
	{
		IgEventObjectDispatcher sender = new GameObject("Sender").AddComponent<IgEventObjectDispatcher>();
		sender.transform.position = position;
		Set(sender, "onStart", new IgEventObjectDispatcher.Message[] { new IgEventObjectDispatcher.Message { obj_to = to, message = onStart } });
		Set(sender, "onDestroy", new IgEventObjectDispatcher.Message[] { new IgEventObjectDispatcher.Message { obj_to = to, message = onDestroy } });
		return sender;
	}

	[Fact]
	public void FiredMessagesReachTheirSceneObjectUntilItIsGone()
	{
		// With a cell size of 1, x 0.5 falls in the door's single cell, while x 3.5 lies outside
		// the zone.
		new GameObject("Grid").AddComponent<IgGrid>().cellSize = 1f;
		GameObject door = new GameObject("Door");
		door.AddComponent<IgZone>().cells = new IgCoord[] { new IgCoord(0, 0) };
		IgEventObject receiver = door.AddComponent<IgEventObject>();
		int opened = 0, closed = 0;
		Set(receiver, "objectId", "door");
		Set(receiver, "states", new IgEventObject.State[] { State("open", () => opened++), State("close", () => closed++) });

		// Only the first sender matches both the id and the zone. The other two send "close", so
		// closed staying 0 shows they never reach the door.
		IgEventObjectDispatcher inZone = Sender(new Vector3(0.5f, 0f, 0.5f), "door", "open", "close");
		Sender(new Vector3(0.5f, 0f, 0.5f), "gate", "close", "close");
		Sender(new Vector3(3.5f, 0f, 0.5f), "door", "close", "close");
		// One frame runs the senders' Start, which fires their onStart.
		EngineHost.RunFrames(1);
		Assert.Equal(1, opened);
		Assert.Equal(0, closed);

		// The door is destroyed a frame before the sender, so the sender's onDestroy "close" has
		// nothing left to reach.
		Object.Destroy(door);
		EngineHost.RunFrames(1);
		Object.Destroy(inZone.gameObject);
		EngineHost.RunFrames(1);
		Assert.Equal(0, closed);
	}

	// A challenge code with a catch-all overload of its own besides the ones of its bases
	class AnyEventCode : IgChallenges.STUPID_LONE_HERO
	{
		public int OnGameEvent(IgGameEventDispatcher.GameEvent e)
		{
			return 7;
		}
	}

	[Fact]
	public void DispatchCallsTheOverloadOfTheEventsOwnType()
	{
		IgGameEventDispatcher.GameEvent won = new IgGameEvent.MissionEnd { victory = true };
		IgGameEventDispatcher.GameEvent lost = new IgGameEvent.MissionEnd { victory = false };
		IgGameEventDispatcher.GameEvent start = new IgGameEvent.MissionStart();
		IgGameEventDispatcher.GameEvent money = new IgGameEvent.Money();

		AnyEventCode code = new AnyEventCode();
		// A won mission end and a lost one get different answers from the base's MissionEnd
		// overload; MissionStart fails too. Only Money has no overload of its own and reaches the
		// catch-all.
		Assert.Equal(1, IgGameEventDispatcher.Dispatch<int>(code, won));
		Assert.Equal(IgChallengeCode.Fail, IgGameEventDispatcher.Dispatch<int>(code, lost));
		Assert.Equal(IgChallengeCode.Fail, IgGameEventDispatcher.Dispatch<int>(code, start));
		Assert.Equal(7, IgGameEventDispatcher.Dispatch<int>(code, money));
		// a code without an overload for the event answers nothing
		Assert.Equal(0, IgGameEventDispatcher.Dispatch<int>(new IgChallenges.STUPID_LONE_HERO(), money));
	}
}
