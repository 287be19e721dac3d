/*
 * Lets code and data mark localization tag names with attributes, describes which components a tag
 * should fill and how it is formatted, and compares tags and tag data by value. IgLocalizationTag
 * compares case-insensitively, and IgLocalizationTagData compares its format arguments by content,
 * recursing into nested Hashtables. IgLocalized finds a text-bearing component on its own
 * GameObject and, through reflection, a writable "text" field or a "Text"/"text" property on it.
 * It then writes the string that IgLocalization.instance returns for its tag. Awake must run
 * before Start, and Localize forces both to have run first, so calls from other scripts may arrive
 * before Unity's own callbacks.
 */
using UnityEngine;

using System.Text; 
using System.Security.Cryptography;

using System.Collections;
using System.Reflection;
using Random = UnityEngine.Random;

[System.AttributeUsageAttribute(
    System.AttributeTargets.Assembly | 
    System.AttributeTargets.Method | 
    System.AttributeTargets.Field | 
    System.AttributeTargets.Parameter
)]
public class LocalizationTag : System.Attribute 
{
    public static string[] usedUnits;
    public LocalizationTag() {
        name=null;
    }
    public LocalizationTag(string name) {
        this.name=name;
    }
    public string name { get; private set; }
}

// tag name for field
[System.AttributeUsageAttribute(
    System.AttributeTargets.Field
)]
public class LocalizationField : System.Attribute 
{
    public LocalizationField(string name) {
        this.name=name;
    }
    public string name { get; private set; }
}

public class IgLocalizationTagInfo
{
    public enum Type 
    {
        Normal,
        Conditional
    }
    public IgLocalizationTag    tag;
    public Type                 type;
    public Component[]          components;
    public IgLocalizationTagMode mode;
    /// <summary>
    /// Stays -1 except in the constructor taking formatArg, which also switches mode to Format.
    /// </summary>
    public int                  formatArg=-1;
    public Hashtable            formatArgs;

    public IgLocalizationTagInfo(IgLocalizationTag tag, Type type) {
        this.tag  = tag;
        this.type = type;
    }
    public IgLocalizationTagInfo(IgLocalizationTag tag, Type type, params Component[] components) {
        this.tag        = tag;
        this.type       = type;
        this.components = components;
    }
    public IgLocalizationTagInfo(IgLocalizationTag tag, params Component[] components) {
        this.tag        = tag;
        this.type       = Type.Normal;
        this.components = components;
    }
    /// <summary>
    /// Constructors without a mode argument leave mode at the enum's default value, except the
    /// formatArg one.
    /// </summary>
    public IgLocalizationTagInfo(IgLocalizationTag tag, IgLocalizationTagMode mode ,params Component[] components) {
        this.tag        = tag;
        this.type       = Type.Normal;
        this.components = components;
        this.mode       = mode;
    }
    public IgLocalizationTagInfo(IgLocalizationTag tag, int formatArg, params Component[] components) {
        this.tag        = tag;
        this.type       = Type.Normal;
        this.components = components;
        this.mode       = IgLocalizationTagMode.Format;
        this.formatArg  = formatArg;
    }
    public IgLocalizationTagInfo(IgLocalizationTag tag, IgLocalizationTagMode mode, Hashtable args, params Component[] components) {
        this.tag        = tag;
        this.type       = Type.Normal;
        this.components = components;
        this.mode       = mode;
        this.formatArgs  = args;
    }
}
public class IgLocalizationFieldInfo
{
    public string           name;
    public Component        component;
    public IgLocalizationTagMode mode;

    public IgLocalizationFieldInfo(string name, Component component) {
        this.name      = name;
        this.component = component;
    }
    public IgLocalizationFieldInfo(string name, Component component, IgLocalizationTagMode mode) {
        this.name      = name;
        this.component = component;
        this.mode      = mode;
    }
}

//
// IgLocalizationTag
//

[SaveGameSerialize]
public struct IgLocalizationTag 
{
    /// <summary>
    /// Has a null tag, so it equals only other null tags, not "".
    /// </summary>
    public static readonly IgLocalizationTag empty = new IgLocalizationTag();
    public static readonly IgLocalizationTag space = new IgLocalizationTag("_TECHNICAL_SPACE");
    public string tag   { get; private set; }

    public IgLocalizationTag(string s) {
        tag = s;
    }
    public bool IsEmpty() {
        return string.IsNullOrEmpty(tag);
    }
    public bool EmptyOrSpace() {
        // Null and "" are caught by IsEmpty; the comparison with space, case-insensitive through
        // ==, is the extra case.
        return IsEmpty() || ((this==empty) || (this==space));
    }
    public override bool Equals(object objA) 
    {
        return (objA is IgLocalizationTag) && this==(IgLocalizationTag)objA;
    }
    public override int GetHashCode() {
        return (null==tag)?0:tag.GetHashCode();
    }
    public static bool operator == (IgLocalizationTag tagA, IgLocalizationTag tagB) {
        // Two null tags are equal; a null tag never equals a non-null one, even "". Otherwise both
        // are upper-cased, so "abc" equals "ABC".
        if (null==tagA.tag) return null==tagB.tag;
        if (null==tagB.tag) return false;

        return tagA.tag.ToUpper() == tagB.tag.ToUpper();
    }
    public static bool operator != (IgLocalizationTag tagA, IgLocalizationTag tagB) {
        return !(tagA == tagB);
    }
}

public struct IgLocalizationTagData
{
    public string           id;
    public int              formatArg;
    public Hashtable        formatArgs;

    public override bool Equals(object obj)
    {
        if (null==obj) return false;
        if (!(obj is IgLocalizationTagData)) return false;

        IgLocalizationTagData d = (IgLocalizationTagData)obj;

        // formatArgs are compared by content, not by reference.
        return id==d.id && formatArg==d.formatArg && EqualHashtables(formatArgs, d.formatArgs);
    }
    public override int GetHashCode()
    {
        // Hashes id only, so values that Equals accepts share a hash.
        return id!=null?id.GetHashCode():0;
    }

    bool EqualHashtables(Hashtable a, Hashtable b)
    {
        if (null==a) return null==b;
        if (null==b) return false;

        if (a.Count!=b.Count) return false;

        // Equal counts plus every key of a being in b means the key sets match. A nested Hashtable
        // is compared recursively; if b holds a non-Hashtable there, the cast yields null and the
        // recursion returns false.
        foreach (object k in a.Keys) {
            if (!b.ContainsKey(k)) return false;

            if (a[k] is Hashtable) {
                if (!EqualHashtables(a[k] as Hashtable, b[k] as Hashtable)) return false;
            } else {
                // object.Equals treats two nulls as equal and one null as unequal.
                if (!object.Equals(a[k], b[k])) return false;
            }
        }

        return true;
    }
}

//
// IgLocalized
//

[AddComponentMenu("IG/Localized")]
public class IgLocalized : MonoBehaviour, IgLocalize
{
    public enum When 
    {
        Awake,
        Start,
        Manual
    }

    [LocalizationTag]
    public string   tag;

    [HideInInspector] 
    public When     whenToInitialize = When.Start;

    [HideInInspector] public Component component; 
    [HideInInspector] System.Type   objType;
    FieldInfo       fieldInfo;
    PropertyInfo    propertyInfo;

    bool            wasAwake;
    bool            wasStarted;

    static BindingFlags BINDINGFLAGS = BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic;

    /// <summary>
    /// Guarded because Start and Localize can call Awake before Unity does; without it the search
    /// and reflection would run twice.
    /// </summary>
    void Awake() {
        if (wasAwake) return;
        wasAwake=true;

        // First match wins: a component assigned in the Inspector, then guiText, UI Text,
        // TextMesh, SpriteText.
        if (component==null)    component = guiText;
        if (component==null)    component = gameObject.GetComponent(typeof(UnityEngine.UI.Text))   as UnityEngine.UI.Text;
        if (component==null)    component = gameObject.GetComponent(typeof(TextMesh))   as TextMesh;
        if (component==null)    component = gameObject.GetComponent(typeof(SpriteText)) as SpriteText;

        // Component
        if (component!=null) {
            objType      = component.GetType();

            fieldInfo    = TypeHelper.GetField   (objType, "text", BINDINGFLAGS);
            // "Text" is preferred over "text"; a "text" field is looked up on its own, and Set
            // writes to both the field and the property when both are found.
            propertyInfo = TypeHelper.GetProperty(objType, "Text", BINDINGFLAGS);

            if (propertyInfo==null) 
                propertyInfo = TypeHelper.GetProperty(objType, "text", BINDINGFLAGS);

            // With no writable member the target is dropped and the behaviour destroys itself;
            // fieldInfo and propertyInfo then stay null, so Set does nothing.
            if ((fieldInfo==null)&&(propertyInfo==null))
                component = null;
        }

        if (component==null) {
            Destroy(this);
        } else {
            if (When.Awake==whenToInitialize)
                Localize();
        }
    }
    void Start() {
        if (!wasAwake)   Awake()  ;
        // Runs Awake first if a caller reached Start early, so the target is resolved before any
        // Localize.
        if ( wasStarted) return;
        wasStarted=true;

        if (whenToInitialize==When.Start)
            Localize();
    }
    public void Localize(IgLocalizationTag _tag) {
        // Switching to Manual keeps Start from localizing with the old tag, so only the new tag is
        // applied.
        if (!wasStarted) {
            this.whenToInitialize = When.Manual;
            Start();
        }
        this.tag                      = _tag.tag;
        Localize();
    }
    public void Localize() {
        if (!wasStarted) Start();

        // Plain string comparison, so only the exact space tag writes an empty string instead of a
        // lookup.
        if (tag==IgLocalizationTag.space.tag)
            Set(string.Empty);
        else
            Set(IgLocalization.instance.GetString(new IgLocalizationTag(tag)));
    }
    public void LocalizeSpace() {
        Localize(IgLocalizationTag.space);
    }
    public void SetText(string val) {
        if (!wasStarted) Start();

        this.Set(val);
    }
    /// <summary>
    /// The value goes through reflection as object, so it must match the member's type, here
    /// string.
    /// </summary>
    void Set(object value) {
        if (fieldInfo!=null)
            fieldInfo.SetValue(component, value);
        if (propertyInfo!=null)
            propertyInfo.SetValue(component, value, null);
    }
}
