using System;
using System.Collections.Generic;
using UnityEngine;

// The news of a got achievement or a completed challenge, shown one after the other for a few seconds each.
// Several owners may hold the news back at once (Disable/Enable with themselves as the key): the one on the
// screen then goes away and comes back, with the time it had left, once nobody holds it.
public class IgNotificationUI : IgSingletonMonoBehaviour<IgNotificationUI>
{
	public UIPanel panel;
	public SpriteText nameText;
	public IgAutoSetupIcon icon;
	public float showTime = 3.0f;

	class Notification
	{
		public IgLocalizationTag name;
		public string icon;
		public Action onShow;
	}

	readonly Queue<Notification> queue = new Queue<Notification>();
	readonly IgLocker disabled = new IgLocker();
	Notification current;
	float timeLeft;
	bool onScreen;
	bool wasStarted;

	public bool isEnabled
	{
		get { return !disabled.locked; }
	}

	public bool isEmpty
	{
		get { return queue.Count == 0; }
	}

	// A notification is on the screen (one held back is not)
	public bool isShows
	{
		get { return onScreen; }
	}

	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		panel.DismissImmediate();
	}

	public void Add(IgAchievementInfo achievement, Action onShow)
	{
		Add(achievement.name, achievement.iconName, onShow);
	}

	public void Add(IgChallengeInfo challenge, Action onShow)
	{
		Add(challenge.name, challenge.iconName, onShow);
	}

	void Add(IgLocalizationTag name, string iconName, Action onShow)
	{
		queue.Enqueue(new Notification() { name = name, icon = iconName, onShow = onShow });
	}

	public void Disable(object disabler)
	{
		if (!wasStarted)
			Start();
		if (disabled.Lock(disabler) && onScreen)
		{
			onScreen = false;
			panel.DismissImmediate();
		}
	}

	public void Enable(object disabler)
	{
		if (!wasStarted)
			Start();
		if (disabled.Unlock(disabler) && current != null)
		{
			onScreen = true;
			panel.BringInImmediate();
		}
	}

	void Update()
	{
		if (!isEnabled)
			return;

		if (current == null)
		{
			if (queue.Count > 0)
				Show(queue.Dequeue());
			return;
		}

		timeLeft -= IgUtils.RealTimeStep();
		if (timeLeft <= 0f)
		{
			current = null;
			onScreen = false;
			panel.Dismiss();
		}
	}

	void Show(Notification n)
	{
		current = n;
		timeLeft = showTime;
		nameText.Text = IgSingletonClassic<IgLocalization>.i.GetString(n.name);
		icon.SetupIcon(n.icon);
		onScreen = true;
		panel.BringIn();
		if (n.onShow != null)
			n.onShow();
	}
}
