/*
 * Loads dialog definitions and four priority weights from a JSON text resource and builds
 * randomized dialog sequences from them. Talker records come from allied database stats plus a
 * fixed list of other talkers. Each record's weight depends on whether it is a character, in the
 * team, bought and dead. MakeRandomDialog walks node positions and asks FindNodeVariants for
 * weighted candidates at each one. Talkers must be filled through UpdateTalkers or
 * UpdateTalkersForGame before dialogs are built, because each DialogNode looks its talker up in
 * that array. A separate table of phrase conditions gates individual localization tags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgNovell : IgSingletonClassic<IgNovell>
{
	public static readonly string dataFile = "Data/Novell";

	public static readonly string defaultTalker = "Radiocharacter";
	public static readonly string[] otherTalkers = new string[]
	{
		"ENM_BanditFat", "ENM_BanditHood", "ENM_Desperado", "Radiocharacter", "Loudhailer", "ENM_Moro", "ENM_Aden"
	};

	/// <summary>
	/// Defaults used until LoadDialogsFromFile overwrites them from the "priors" array.
	/// TalkerInfo.basePriority returns them for four cases: in team and alive, bought but not in
	/// team, not bought, and dead in team.
	/// </summary>
	private int priorLT = 50;
	private int priorBNT = 25;
	private int priorNB = 20;
	private int priorDT = 5;

	public IgNovell()
	{
		Initialize();
	}

	public TalkerInfo[] talkers { get; private set; }

	private NovellDialog[] alldialogs;

	/// <summary>
	/// Returns false for an id that is not in talkers.
	/// </summary>
	public bool isCharacterTalker(string talker)
	{
		int index = Array.FindIndex(this.talkers, (IgNovell.TalkerInfo obj) => obj.id == talker);
		if (index == -1)
		{
			return false;
		}
		return this.talkers[index].character;
	}

	/// <summary>
	/// An unknown talker weighs 1.
	/// </summary>
	public int basePriority(string talker)
	{
		int index = Array.FindIndex(this.talkers, (IgNovell.TalkerInfo obj) => obj.id == talker);
		if (index == -1)
		{
			return 1;
		}
		return this.talkers[index].basePriority;
	}

	/// <summary>
	/// The comparator sorts the stored array by basePriority in descending order. For example, with
	/// x at 50 and y at 25 it returns -25, so x comes first.
	/// </summary>
	public void UpdateTalkers(TalkerInfo[] _talkers)
	{
		talkers = IgUtils.ArrayClone(_talkers);
		TalkerInfo[] array = talkers;
		Array.Sort(array, (TalkerInfo x, TalkerInfo y) => -(x.basePriority - y.basePriority));
	}

	/// <summary>
	/// Adds a character talker for each allied stat, then appends otherTalkers as non-characters.
	/// The result is not sorted.
	/// </summary>
	public void UpdateTalkersForGame()
	{
		List<TalkerInfo> list = new List<TalkerInfo>();
		IgDatabase.Stat[] array = IgSingletonClassic<IgDatabase>.instance.Stats();
		for (int i = 0; i < array.Length; i++)
		{
			if (IgDatabase.IsUnitAlly(array[i].id))
			{
				list.Add(CreateGameTalker(array[i].id, ally: true));
			}
		}
		string[] array2 = otherTalkers;
		if (array2 == null || array2.Length == 0)
		{
			talkers = list.ToArray();
			return;
		}
		foreach (string id in array2)
		{
			list.Add(CreateGameTalker(id, ally: false));
		}
		talkers = list.ToArray();
	}

	/// <summary>
	/// Only allies get the remaining flags. Non-allies keep every flag false, so their basePriority
	/// is 100.
	/// </summary>
	public TalkerInfo CreateGameTalker(string id, bool ally)
	{
		TalkerInfo talkerInfo = new IgNovell.TalkerInfo();
		talkerInfo.id = id;
		if (ally)
		{
			talkerInfo.character = true;
			talkerInfo.id = id;
			talkerInfo.wasbuy = IgSingletonClassic<IgPlayerProfile>.instance.UnitWasBuy(id);
			IgUnit[] array = IgUnit.units;
			if (array != null && array.Length > 0 && IgSingletonMonoBehaviour<IgGame>.isInstantiated)
			{
				string s = id.ToUpper();
				IgTeam playerTeam = IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam();
				// Both sides are upper-cased, so the match ignores case. The unit must belong to
				// the player's original team.
				int num = Array.FindIndex(array, (IgUnit x) => x != null && x.originalTeam == playerTeam && x.statId.ToUpper() == s);
				if (num != -1)
				{
					talkerInfo.inteam = true;
				}
				// The mission script can mark a talker as a team member even when no matching unit
				// exists. Only a matching unit can mark it dead.
				if (!talkerInfo.inteam && IgSingletonMonoBehaviour<IgGame>.i.MissionScript != null)
				{
					talkerInfo.inteam = IgSingletonMonoBehaviour<IgGame>.i.MissionScript.IsTeamDialogUnit(s);
				}
				if (num != -1 && array[num].dead)
				{
					talkerInfo.dead = true;
				}
			}
		}
		else
		{
			talkerInfo.character = false;
		}
		return talkerInfo;
	}

	public NovellDialog FindDialog(string id)
	{
		// Returns null when no dialog has the id.
		return Array.Find(alldialogs, (NovellDialog obj) => obj.id == id);
	}

	/// <summary>
	/// The resource needs a "dialogs" array whose entries carry an "id" and a "nodes" array. It
	/// also needs a "priors" array of at least four numeric strings, read in a fixed order.
	/// </summary>
	private void LoadDialogsFromFile()
	{
		string value = IgSingletonClassic<IgUpdater>.i.LoadTextResource(dataFile, null);
		Hashtable json = MiniJSON.jsonDecode(value) as Hashtable;
		ArrayList arrayList = json["dialogs"] as ArrayList;
		alldialogs = new NovellDialog[arrayList.Count];
		for (int i = 0; i < arrayList.Count; i++)
		{
			Hashtable hashtable = (Hashtable)arrayList[i];
			ArrayList arrayList2 = hashtable["nodes"] as ArrayList;
			NovellNode[] array = new NovellNode[arrayList2.Count];
			for (int j = 0; j < array.Length; j++)
			{
				array[j] = new NovellNode();
				IgDatabaseHelper.ReadObjectFields(array[j], arrayList2[j] as Hashtable);
			}
			alldialogs[i] = new NovellDialog(hashtable["id"] as string, array);
		}
		ArrayList arrayList3 = json["priors"] as ArrayList;
		priorLT = IgUtils.ParseInt(arrayList3[0] as string);
		priorBNT = IgUtils.ParseInt(arrayList3[1] as string);
		priorNB = IgUtils.ParseInt(arrayList3[2] as string);
		priorDT = IgUtils.ParseInt(arrayList3[3] as string);
	}

	/// <summary>
	/// The constructor calls this method, so dialogs and phrase conditions exist as soon as the
	/// singleton is created.
	/// </summary>
	public void Initialize()
	{
		LoadDialogsFromFile();
		BuildPhraseAvailability();
	}

    public bool CheckTalkerRadio(string _id)
    {
        if (talkers == null) return false;
        TalkerInfo talkerInfo = System.Array.Find<TalkerInfo>(talkers, (TalkerInfo obj) => obj.id == _id);
        if (talkerInfo == null) return false;
        // True for a character talker that is dead in the team, not bought, or not in the team.
        // This is the same rule as DialogNode.ration.
        return talkerInfo.character && (talkerInfo.inteam && talkerInfo.dead || !talkerInfo.wasbuy || !talkerInfo.inteam);
    }




    public class TalkerInfo
	{
		public string id;
		public bool character;
		public bool inteam;
		public bool wasbuy;
		public bool dead;

		/// <summary>
		/// The checks run in order, so the first match wins. For example, a character with inteam
		/// true and dead false gets priorLT (50 by default).
		/// </summary>
		public int basePriority
		{
			get
			{
				if (!character)
				{
					return 100;
				}
				if (inteam && !dead)
				{
					return IgSingletonClassic<IgNovell>.i.priorLT;
				}
				if (!inteam && wasbuy)
				{
					return IgSingletonClassic<IgNovell>.i.priorBNT;
				}
				if (!wasbuy)
				{
					return IgSingletonClassic<IgNovell>.i.priorNB;
				}
				if (inteam && dead)
				{
					return IgSingletonClassic<IgNovell>.i.priorDT;
				}
				return 1;
			}
		}
	}

	/// <summary>
	/// node is the position in the dialog. Several NovellNodes may share one position as
	/// alternatives.
	/// </summary>
	public class NovellNode
	{
		public int node;
		public string tag;
		public string talker;
	}

	public class DialogNode
	{
		public string talker;
		public bool ration;
		public string tag;
		/// <summary>
		/// chance is a weight that FindNodeVariants assigns.
		/// </summary>
		public int chance;


		public DialogNode()
		{
		}

		public DialogNode(NovellNode par)
		{

			tag = par.tag;
			talker = par.talker;

			// The talker must already be in the singleton's talkers array.
			TalkerInfo tinfo = Array.Find(IgSingletonClassic<IgNovell>.instance.talkers, (TalkerInfo obj) => obj.id == talker);
			ration = tinfo.character && ((tinfo.inteam && tinfo.dead) || !tinfo.wasbuy || !tinfo.inteam);

		}
	}

	public class NovellDialog
	{
		/// <summary>
		/// Sorting by position lets FindNodeVariants stop scanning early. For positions 0, 0, 1 and
		/// 3, length is 4. The node array must not be empty.
		/// </summary>
		public NovellDialog(string _id, NovellNode[] _nodes)
		{
			id = _id;
			nodes = _nodes;
			Array.Sort(nodes, (NovellNode x, NovellNode y) => x.node - y.node);
			length = nodes[nodes.Length - 1].node + 1;
		}

		private NovellNode[] nodes;
		public string id;
		private int length;

		public DialogNode[] MakeRandomDialog()
		{
			return MakeVariantDialog(null, 0);
		}

		public NovellNode[] GetNodes()
		{
			return nodes;
		}

		/// <summary>
		/// Positions with no variants are dropped by shrinking the array, and num shifts later
		/// picks down. For example, with length 4 and position 2 empty, the array becomes 3 long
		/// and position 3 is written to index 2.
		/// </summary>
		private DialogNode[] MakeVariantDialog(DialogNode[] parent, int nodeVariant)
		{
			// MakeRandomDialog passes a null parent and starts at position 0.
			DialogNode[] array = IgUtils.ArrayClone(parent);
			Array.Resize(ref array, length);
			int num = 0;
			for (int i = nodeVariant; i < length; i++)
			{
				DialogNode[] array2 = FindNodeVariants(array, i);
				if (array2 == null || array2.Length == 0)
				{
					num++;
					Array.Resize(ref array, length - num);
				}
				else if (array2.Length == 1)
				{
					array[i - num] = array2[0];
				}
				else
				{
					// Weighted pick: add up the chances, then take a random value in [0, sum),
					// since the int Range excludes the maximum. Running totals are accumulated
					// until one reaches it.
					int num2 = 0;
					for (int j = 0; j < array2.Length; j++)
					{
						num2 += array2[j].chance;
					}
					int num3 = UnityEngine.Random.Range(0, num2);
					num2 = 0;
					for (int k = 0; k < array2.Length; k++)
					{
						num2 += array2[k].chance;
						if (num2 >= num3)
						{
							array[i - num] = array2[k];
							break;
						}
					}
				}
			}
			return array;
		}

		/// <summary>
		/// Returns null only when no node has this position.
		/// </summary>
		public DialogNode[] FindNodeVariants(DialogNode[] dialog, int node)
		{
			List<NovellNode> list = new List<NovellNode>();
			List<NovellNode> list2 = new List<NovellNode>();
			for (int i = 0; i < nodes.Length; i++)
			{
				if (nodes[i].node < node)
				{
					continue;
				}
				if (nodes[i].node == node)
				{
					if (IsNodeAvaliable(nodes[i]))
					{
						list.Add(nodes[i]);
					}
					else
					{
						list2.Add(nodes[i]);
					}
				}
				if (nodes[i].node > node)
				{
					break;
				}
			}
			// When every candidate is unavailable, one is chosen uniformly, so the position still
			// gets a line.
			if (list.Count == 0)
			{
				if (list2.Count > 0)
				{
					int index = UnityEngine.Random.Range(0, list2.Count);
					list.Add(list2[index]);
				}
				else
				{
					return null;
				}
			}
			if (list.Count == 1)
			{
				DialogNode[] array = new DialogNode[1];
				array[0] = new DialogNode(list[0]);
				array[0].chance = 100;
				return array;
			}
			// Drops candidates spoken by the nearest earlier non-null pick, so the same talker
			// does not speak twice in a row.
			if (node > 0)
			{
				DialogNode prev = null;
				for (int p = Math.Min(node, dialog.Length) - 1; p >= 0 && prev == null; p--)
				{
					prev = dialog[p];
				}
				if (prev != null)
				{
					list.RemoveAll((NovellNode obj) => obj.talker == prev.talker);
				}
			}
			if (list.Count == 1)
			{
				DialogNode[] array2 = new DialogNode[1];
				array2[0] = new DialogNode(list[0]);
				array2[0].chance = 100;
				return array2;
			}
			// If any non-character candidate exists, only non-characters remain, at equal chance.
			// With three of them, each gets 100/3 = 33.
			if (list.Find((NovellNode obj) => !IgSingletonClassic<IgNovell>.i.isCharacterTalker(obj.talker)) != null)
			{
				list.RemoveAll((NovellNode obj) => IgSingletonClassic<IgNovell>.i.isCharacterTalker(obj.talker));
				DialogNode[] array3 = new DialogNode[list.Count];
				for (int j = 0; j < array3.Length; j++)
				{
					array3[j] = new DialogNode(list[j]);
					array3[j].chance = 100 / list.Count;
				}
				return array3;
			}
			// Each candidate's chance is its talker's priority divided by the number of candidates
			// sharing that priority. This keeps each tier's total at its prior. For example, two
			// 50s and one 20 become 25, 25 and 20.
			DialogNode[] array4 = new DialogNode[list.Count];
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			int num4 = 0;
			IgNovell instance = IgSingletonClassic<IgNovell>.i;
			for (int k = 0; k < array4.Length; k++)
			{
				array4[k] = new DialogNode(list[k]);
				array4[k].chance = instance.basePriority(array4[k].talker);
				if (array4[k].chance == instance.priorLT)
				{
					num++;
				}
				else if (array4[k].chance == instance.priorBNT)
				{
					num2++;
				}
				else if (array4[k].chance == instance.priorNB)
				{
					num3++;
				}
				else if (array4[k].chance == instance.priorDT)
				{
					num4++;
				}
			}
			for (int l = 0; l < array4.Length; l++)
			{
				if (array4[l].chance == instance.priorLT)
				{
					array4[l].chance /= num;
				}
				else if (array4[l].chance == instance.priorBNT)
				{
					array4[l].chance /= num2;
				}
				else if (array4[l].chance == instance.priorNB)
				{
					array4[l].chance /= num3;
				}
				else if (array4[l].chance == instance.priorDT)
				{
					array4[l].chance /= num4;
				}
			}
			return array4;
		}

		/// <summary>
		/// Non-allies and talkers without a stat are always available. Allies need their character
		/// installed.
		/// </summary>
		private bool IsNodeAvaliable(NovellNode node)
		{
			if (node == null)
			{
				return false;
			}
			if (!IgDatabase.IsUnitAlly(node.talker) || IgSingletonClassic<IgDatabase>.i.FindStatIndex(node.talker) < 0)
			{
				return true;
			}
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled(node.talker);
		}
	}


	/// <summary>
	/// Keys are upper-cased tags. A tag with no entry counts as available.
	/// </summary>
	private readonly Dictionary<string, Func<bool>> phraseConditions = new Dictionary<string, System.Func<bool>>();



	/// <summary>
	/// DLG_KNDR_MISSION_1_B_ROSE is registered twice, so it needs both characters installed.
	/// </summary>
	private void BuildPhraseAvailability()
	{
		phraseConditions.Clear();
		var scoutInstalled = new Func<bool>(() => IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled("CHA_Scout_2"));
		var scopsInstalled = new Func<bool>(() => IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled("CHA_Machinegun_2"));
		AddPhraseCondition(IgLocTag.DLG_ELDEDEX_MISSION_4_A_3, scoutInstalled);
		AddPhraseCondition(IgLocTag.DLG_KNDR_MISSION_1_B_ROSE, scoutInstalled);
		AddPhraseCondition(IgLocTag.DLG_ELDEDEX_MISSION_4_B_1, scoutInstalled);
		AddPhraseCondition(IgLocTag.DLG_KNDR_MISSION_1_B_ROSE, scopsInstalled);
	}

	/// <summary>
	/// A repeat registration replaces the entry with an AND of the previous predicate and the new
	/// one.
	/// </summary>
	private void AddPhraseCondition(IgLocalizationTag phrase, Func<bool> condition)
	{
		Func<bool> currCondition;
		var tag = phrase.tag.ToUpper();
		if (phraseConditions.TryGetValue(tag, out currCondition))
		{
			phraseConditions.Remove(tag);
			phraseConditions[tag] = () => currCondition() && condition();
		}
		else
		{
			phraseConditions[tag] = condition;
		}
	}

	public bool IsPhraseAvailable(IgLocalizationTag phrase)
	{
		Func<bool> condition;
		// Upper-casing the tag makes the lookup ignore case, matching the keys AddPhraseCondition
		// stores.
		return !phraseConditions.TryGetValue(phrase.tag.ToUpper(), out condition) || condition();
	}


	/// <summary>
	/// Yields one tag info for every node of every loaded dialog. All of them share the field's
	/// mode and component.
	/// </summary>
	public IEnumerator LocalizationTags(IgLocalizationFieldInfo field)
	{
		foreach (var dialog in alldialogs)
		{
			foreach (var node in dialog.GetNodes())
			{
				yield return new IgLocalizationTagInfo(new IgLocalizationTag(node.tag), field.mode, new Component[] { field.component });
			}
		}
	}
}
