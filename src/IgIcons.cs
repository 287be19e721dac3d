/*
 * Persistent singleton that finds icon descriptions by name across a set of IgIconsSetAbstract
 * sources. The sets come from the serialized array and from a static pending list, which AddSet
 * fills before the manager exists. Awake merges both lists once and sorts them by ascending
 * Prioritet, and GetIcon returns the first set's answer in that order. Every public entry point
 * calls Awake lazily, so lookups work before Unity has woken the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public abstract class IgIconsSetAbstract : MonoBehaviour
{
    public abstract bool GetIcon(string name, out IgIconDesc desc, bool use4 = false);
    public abstract bool CheckIcon(string name);

    public virtual int Prioritet { get { return 0; } }
}

public class IgIconsManager : IgSingletonMonoBehaviour<IgIconsManager>
{
    [Serializable]
    public struct StoredColor
    {
        public string id;
        public Color color;
    }

    public IgIconsSetAbstract[] sets = new IgIconsSetAbstract[0];
    private readonly List<IgIconsSetAbstract> workingSets = new List<IgIconsSetAbstract>();

    public StoredColor[] colors = new StoredColor[0];
	
	IgIconDesc? defaultIcon;

    bool wasAwaked;

    private static readonly List<IgIconsSetAbstract> awakedSets = new List<IgIconsSetAbstract>();

    public Color FindColor(string id)
    {
        if (colors == null || colors.Length == 0 || String.IsNullOrEmpty(id))
            return new Color(1.0f, 1.0f, 1.0f, 1.0f);

        id = id.ToLowerInvariant();

        // Matching ignores case, and the first match wins. For example, "Empty" matches an id of
        // "EMPTY". An unknown or empty id gives opaque white.
        int index = Array.FindIndex(colors, obj => obj.id.ToLowerInvariant() == id);
        if (index == -1)
            return new Color(1.0f, 1.0f, 1.0f, 1.0f);

        return colors[index].color;
    }

    public Color EmptyColor { get { return FindColor("Empty"); } }

    public IgIconDesc GetIcon(string _name, bool use4 = false)
    {
        if (!wasAwaked)
            Awake();

        IgIconDesc desc;

        foreach (var set in workingSets)
        {
            if (set != null && set.GetIcon(_name, out desc, use4))
                return desc;
        }

        // Cached after the first miss. If any set has the DEFAULT icon it is used, otherwise a
        // zeroed IgIconDesc. The use4 value passed on that first miss decides the cached value for
        // all later misses.
        if (!defaultIcon.HasValue)
            defaultIcon = CheckIcon("DEFAULT") ? GetIcon("DEFAULT", use4) : new IgIconDesc();
        return defaultIcon.Value;
    }

    public bool CheckIcon(string _name)
    {
        if (!wasAwaked)
            Awake();

        foreach (var set in workingSets)
        {
            if (set != null && set.CheckIcon(_name))
                return true;
        }

        return false;
    }

    public override bool Awake()
    {
        if (wasAwaked)
            return true;
        // Set before base.Awake so that every later call, including the lazy ones, returns at
        // once.
        wasAwaked = true;
        if (!base.Awake())
            return false;

        Util.DontDestroyOnLoad(gameObject);

        workingSets.Clear();

        foreach (var set in sets)
        {
            if (set != null)
                workingSets.Add(set);
        }

        foreach (var set in awakedSets)
        {
            // Skips pending sets that were destroyed or tagged for destruction, and sets already
            // taken from the array.
            if (set == null
                || set.gameObject == null
                || set.gameObject.tag == IgGUIManager.destroyTag
                || set.transform == null)
                continue;

            if (workingSets.Contains(set))
                continue;

            workingSets.Add(set);
        }
        awakedSets.Clear();

        // Sorts ascending, so lower Prioritet values are searched first. A set with 0 answers
        // before a set with 5.
        workingSets.Sort((x, y) => x.Prioritet - y.Prioritet);

        return true;
    }

    public static void AddSet(IgIconsSetAbstract set)
    {
        if (!isInstantiated)
        {
            // Kept until the manager's Awake takes in the pending list and then clears it.
            awakedSets.Add(set);
            return;
        }
        i.AddSetImpl(set);
    }

    void AddSetImpl(IgIconsSetAbstract set)
    {
        if (!wasAwaked)
            Awake();

        if (!workingSets.Contains(set))
        {
            workingSets.Add(set);
			workingSets.Sort((x, y) => x.Prioritet - y.Prioritet);
        }
    }

    public void RemoveSet(IgIconsSetAbstract set)
    {
        if (!wasAwaked)
            Awake();

        workingSets.Remove(set);
    }
}
