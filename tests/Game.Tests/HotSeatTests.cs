using System.Collections.Generic;
using QuataNor.Multiplayer;
using QuataNor.UI;
using UI4;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HotSeatTests : GameTest
{
	// A uGUI object (with its RectTransform)
	static GameObject UI(GameObject parent, string name)
	{
		// Created with its RectTransform from the start, as uGUI objects carry it, so later uGUI
		// components and SetParent work on a RectTransform.
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null)
			go.transform.SetParent(parent.transform);
		return go;
	}

	static T UI<T>(GameObject parent, string name) where T : Component
	{
		return UI(parent, name).AddComponent<T>();
	}

	static ButtonExtension Button(GameObject parent, string name, string id = null)
	{
		GameObject go = UI(parent, name);
		go.AddComponent<Button>();
		ButtonExtension button = go.AddComponent<ButtonExtension>();
		if (id != null)
			Views.Set(button, "id", id);
		return button;
	}

	static UICanvasPanel Panel(GameObject parent, string name, string id = "")
	{
		GameObject go = UI(parent, name);
		go.AddComponent<CanvasGroup>();
		UICanvasPanel panel = go.AddComponent<UICanvasPanel>();
		Views.Set(panel, "id", id);
		return panel;
	}

	// A prefab of a list element (under an inactive holder) with the named children its element class binds
	static GameObject Prefab(string name, params string[] buttons)
	{
		GameObject holder = new GameObject("Prefabs");
		// An inactive holder keeps the prefab inactive in the hierarchy, so Unity runs none of its
		// Awake or OnEnable until the list instantiates it.
		holder.SetActive(false);
		GameObject prefab = UI(holder, name);
		foreach (string button in buttons)
			Button(prefab, button);
		return prefab;
	}

	// The uGUI hot-seat menu as the main menu scene holds it (IgMainMenu_Logic.menuUI4): the panel selector with the
	// mission screen (mission list, the two teams against each other) and the team editor (the team's slots, the
	// soldiers to hire by class and race), the message, and the back and next buttons with their panels
	static IgMainMenuUI Menu()
	{
		// Both singletons exist before the menu wakes; the tests read IgPlayerProfile.i for the
		// stored teams and money.
		IgSingletonClassic<IgDatabase>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		Views.EventSystem();
		GameObject root = UI(null, "MenuUI4");
		// The root stays inactive while its fields are wired, so no menu component wakes with
		// unset references; it is activated once everything is set.
		root.SetActive(false);
		IgMainMenuUI menu = root.AddComponent<IgMainMenuUI>();
		UIPanelSelector panels = UI<UIPanelSelector>(root, "Panels");
		Views.Set(menu, "panels", panels);

		UICanvasPanel missionPanel = Panel(panels.gameObject, "Missions", "MISSION");
		GameObject selector = UI<IgMissionSelector>(missionPanel.gameObject, "MissionSelector").gameObject;
		IgMissionList list = UI<IgMissionList>(selector, "MissionList");
		Views.Set(list, "missionList", UI<ScroolList>(list.gameObject, "List"));
		Views.Set(list, "missionElementPrefab", Prefab("Mission", "_button"));
		IgTeamVS vs = UI<IgTeamVS>(selector, "TeamVS");
		// Element 0 shows the profile's first stored team and element 1 its second, as the launch
		// test checks.
		IgTeamVS.TeamElement[] elements = new IgTeamVS.TeamElement[2];
		for (int i = 0; i < elements.Length; ++i)
		{
			elements[i] = new IgTeamVS.TeamElement();
			Views.Set(elements[i], "teamName", UI<Text>(vs.gameObject, "Name" + i));
			Views.Set(elements[i], "teamButton", Button(vs.gameObject, "Team" + i));
		}
		Views.Set(vs, "teamElements", elements);

		UICanvasPanel teamPanel = Panel(panels.gameObject, "Team", "TEAM");
		GameObject creater = UI<IgTeamCreater>(teamPanel.gameObject, "TeamCreater").gameObject;
		IgTeamList slots = UI<IgTeamList>(creater, "TeamList");
		GameObject slot = Prefab("Slot", "_button", "_cross");
		UI(slot, "_empty");
		UI(slot, "_full");
		// The cast holds because UI() always makes the object with a RectTransform.
		Views.Set(slots, "teamElementPrefab", (RectTransform)slot.transform);
		IgTeamMemberSelector members = UI<IgTeamMemberSelector>(creater, "Members");
		Views.Set(members, "unit_list", UI<ScroolList>(members.gameObject, "List"));
		GameObject unit = Prefab("Unit", "_button");
		UI<Text>(unit, "_price");
		Views.Set(members, "team_element_prefab", unit);
		UIButtonSelector tabs = UI<UIButtonSelector>(members.gameObject, "Tabs");
		// The button's id equals autoSelect, so the class tabs start on their only tab.
		Button(tabs.gameObject, "All", "Everyman");
		Views.Set(tabs, "autoSelect", "Everyman");
		Views.Set(members, "tabs", tabs);
		UIButtonSelector races = UI<UIButtonSelector>(members.gameObject, "Races");
		Button(races.gameObject, "Eldedex", "ELDEDEX");
		Views.Set(members, "races", races);

		UIMessage message = UI<UIMessage>(root, "Message");
		UICanvasPanel messagePanel = Panel(message.gameObject, "Panel");
		Views.Set(message, "panel", messagePanel);
		Views.Set(message, "textArea", UI<UITextArea>(messagePanel.gameObject, "Text"));
		Views.Set(message, "buttonYes", Button(messagePanel.gameObject, "Yes"));
		Views.Set(message, "buttonNo", Button(messagePanel.gameObject, "No"));
		Views.Set(message, "buttonOk", Button(messagePanel.gameObject, "Ok"));

		// The back and next buttons are looked up through IgGameObjectReference by these ids, not
		// through the panels' own ids.
		foreach (string id in new[] { "UI_BACKBUTTON", "UI_NEXT_BUTTON" })
		{
			UICanvasPanel panel = Panel(root, id);
			Views.Set(panel.gameObject.AddComponent<IgGameObjectReference>(), "id", id);
			panel.gameObject.AddComponent<Button>();
			panel.gameObject.AddComponent<ButtonExtension>();
		}
		root.SetActive(true);
		return menu;
	}

	static T Field<T>(IgMainMenuUI menu, string name)
	{
		return Views.Get<T>(menu, name);
	}

	// A part of the menu, shown or not
	static T Part<T>(IgMainMenuUI menu) where T : Component
	{
		// Inactive parts are included, so a hidden part can still be found and tested for being
		// shown.
		return menu.GetComponentInChildren<T>(true);
	}

	static bool Shown<T>(IgMainMenuUI menu) where T : Component
	{
		// activeInHierarchy, not activeSelf: a part that is active itself under a hidden panel
		// counts as not shown.
		return Part<T>(menu).gameObject.activeInHierarchy;
	}

	static IgTeamVS.TeamElement Team(IgMainMenuUI menu, int n)
	{
		return Views.Get<IgTeamVS.TeamElement[]>(Part<IgTeamVS>(menu), "teamElements")[n];
	}

	static ButtonExtension Find(string id)
	{
		return IgGameObjectReference.Find<ButtonExtension>(id);
	}

	// The hot-seat menu: its mission waits for the end of the campaign; a team's button opens its editor and back
	// returns; next launches the mission with the two teams
	[Fact]
	public void HotSeatMissionLaunchesWithTheTwoTeams()
	{
		IgLoadingUI loading = LoadingScreenTests.Create();
		IgMainMenuUI menu = Menu();
		EngineHost.RunFrames(2);
		loading.Dismiss();
		Views.Run(1f);
		IgMissionSelector missions = Part<IgMissionSelector>(menu);
		ButtonExtension next = Find("UI_NEXT_BUTTON");
		IgTeamData[] teams = IgPlayerProfile.i.teamsStored;

		menu.ShowMissions();
		Views.Run(2f);
		// ELDEDEX_HS_1 is the mission selected when the list first shows.
		Assert.Equal("ELDEDEX_HS_1", missions.SelectedMission);
		Assert.Equal(teams[0].name, Views.Get<Text>(Team(menu, 0), "teamName").text);
		// Next stays locked until the campaign missions ELDEDEX_1 and ELDEDEX_2 are completed.
		Assert.True(next.Locked);

		// the campaign done, the mission opens
		IgPlayerProfile.i.SetMissionCompleted("ELDEDEX_1", IgMissionDifficulty.EASY);
		IgPlayerProfile.i.SetMissionCompleted("ELDEDEX_2", IgMissionDifficulty.EASY);
		// The missions are shown again so the lock is read after the profile changes.
		menu.ShowMissions();
		Views.Run(2f);
		Assert.False(next.Locked);

		Views.Click(Views.Get<ButtonExtension>(Team(menu, 1), "teamButton"));
		Views.Run(2f);
		Assert.True(Shown<IgTeamCreater>(menu));
		Assert.False(Shown<IgMissionSelector>(menu));
		Assert.Equal(teams[1].uuid, Part<IgTeamList>(menu).StoredData.uuid);
		Views.Click(Find("UI_BACKBUTTON"));
		Views.Run(2f);
		Assert.True(Shown<IgMissionSelector>(menu));

		Views.Click(next);
		Views.Run(0.5f);
		IgMissionParameters launched = IgMissionLoader.Parameters;
		Assert.Equal("ELDEDEX_HS_1", launched.mission.ident);
		// The launch keeps the order of the versus screen: first stored team, then the second.
		Assert.Equal(new[] { teams[0].uuid, teams[1].uuid }, System.Array.ConvertAll(launched.teams, t => t.uuid));
		// After the launch the loading screen is up again.
		Assert.True(loading.isActive);
	}

	// The soldier the player picks in the team editor's list
	static void PickSoldier(IgMainMenuUI menu, string statId)
	{
		foreach (object unit in Views.Get<System.Array>(Part<IgTeamMemberSelector>(menu), "unit_buttons"))
		{
			// Elements are read through their Id property by reflection; every element whose Id
			// matches the stat id is clicked.
			if ((string)unit.GetType().GetProperty("Id").GetValue(unit) == statId)
				Views.Click(Views.Get<ButtonExtension>(unit, "_button"));
		}
		// one press a frame
		EngineHost.RunFrames(1);
	}

	// A slot of the team: its button, or its cross that removes the soldier
	static ButtonExtension Slot(IgMainMenuUI menu, int n, string button)
	{
		object element = Views.Get<System.Array>(Part<IgTeamList>(menu), "elements").GetValue(n);
		return Views.Get<ButtonExtension>(element, button);
	}

	static UIMessage Message(IgMainMenuUI menu)
	{
		return Part<UIMessage>(menu);
	}

	// Hiring a soldier who costs money asks first and pays when the player agrees; removing him warns that the money
	// is not returned; the team as edited is kept when the player goes back
	[Fact]
	public void TeamEditorHiresAndRemovesAsTheMessageIsAnswered()
	{
		IgMainMenuUI menu = Menu();
		EngineHost.RunFrames(2);
		IgTeamData team = IgPlayerProfile.i.teamsStored[0];
		// A slot counts as free when it is null or has no stat id. The first stored team must have
		// one, because FindIndex gives -1 otherwise.
		int empty = System.Array.FindIndex(team.team, u => u == null || string.IsNullOrEmpty(u.statId));
		int money = IgPlayerProfile.i.money;
		menu.ShowMissions();
		Views.Run(2f);
		Views.Click(Views.Get<ButtonExtension>(Team(menu, 0), "teamButton"));
		Views.Run(2f);
		UITextArea text = Views.Get<UITextArea>(Message(menu), "textArea");

		PickSoldier(menu, "CHA_Scout_2");
		Views.Click(Slot(menu, empty, "_button"));
		Views.Run(1f);
		// CHA_Scout_2 costs 500 coins; the slot asks before anything is paid.
		Assert.Equal("Hire this soldier for 500 coins?", text.OriginalText);
		Views.Click(Views.Get<ButtonExtension>(Message(menu), "buttonNo"));
		Views.Run(1f);
		Assert.Equal(money, IgPlayerProfile.i.money);
		// Answering no leaves both the money and the slot untouched.
		Assert.Null(Part<IgTeamList>(menu).StoredData.team[empty]);

		// The slot asks again on the next click; the refusal is not remembered.
		Views.Click(Slot(menu, empty, "_button"));
		Views.Run(1f);
		Views.Click(Views.Get<ButtonExtension>(Message(menu), "buttonYes"));
		Views.Run(1f);
		Assert.Equal(money - 500, IgPlayerProfile.i.money);
		Assert.Equal("CHA_Scout_2", Part<IgTeamList>(menu).StoredData.team[empty].statId);

		Views.Click(Find("UI_BACKBUTTON"));
		Views.Run(2f);
		// Going back writes the edited team into the profile's stored team.
		Assert.Equal("CHA_Scout_2", IgPlayerProfile.i.teamsStored[0].team[empty].statId);

		Views.Click(Views.Get<ButtonExtension>(Team(menu, 0), "teamButton"));
		Views.Run(2f);
		Views.Click(Slot(menu, empty, "_cross"));
		Views.Run(1f);
		// Only the opening of the warning is checked; the message goes on after it.
		Assert.StartsWith("The 500 coins paid for this soldier will not be returned.", text.OriginalText);
		Views.Click(Views.Get<ButtonExtension>(Message(menu), "buttonYes"));
		Views.Run(1f);
		Assert.Null(Part<IgTeamList>(menu).StoredData.team[empty]);
	}

	// A team takes two heavy soldiers at most: the third one is refused with a notice
	[Fact]
	public void TeamTakesTwoHeavySoldiersAtMost()
	{
		IgMainMenuUI menu = Menu();
		EngineHost.RunFrames(2);
		IgTeamData team = IgPlayerProfile.i.teamsStored[0];
		menu.ShowMissions();
		Views.Run(2f);
		Views.Click(Views.Get<ButtonExtension>(Team(menu, 0), "teamButton"));
		Views.Run(2f);
		UITextArea text = Views.Get<UITextArea>(Message(menu), "textArea");

		PickSoldier(menu, "CHA_Machinegun_2");
		var hired = new List<string>();
		// The slots are read from the profile's team, so only those free at the start are tried.
		// The assertion below needs at least three of them.
		for (int n = 0; n < team.team.Length; ++n)
		{
			if (team.team[n] != null && !string.IsNullOrEmpty(team.team[n].statId))
				continue;
			Views.Click(Slot(menu, n, "_button"));
			Views.Run(1f);
			IgUnitDesc desc = Part<IgTeamList>(menu).StoredData.team[n];
			hired.Add(desc == null ? null : desc.statId);
			// a new soldier in the team is selected: the next slot takes the soldier picked again
			PickSoldier(menu, "CHA_Machinegun_2");
		}
		// The first two heavy soldiers are hired and the third slot stays empty.
		Assert.Equal(new[] { "CHA_Machinegun_2", "CHA_Machinegun_2", null }, hired.GetRange(0, 3));
		Assert.Equal("You can have no more than 2 heavy soldiers in the team.", text.OriginalText);
	}
}
