// Modification counter of an object. Each modification takes a new number from one counter
// shared by all tags, so a tag taken before a change never equals the one taken after it.
// A watcher keeps the last tag it saw and compares it with the object's current one.
public struct IgModTag
{
	static int lastNumber = 0;

	/// <summary>
	/// Tag with no owner and number 0; Update takes it when the watched object is null.
	/// </summary>
	public static readonly IgModTag zero = new IgModTag();

	object owner;
	int number;

	public IgModTag(object owner)
	{
		this.owner = owner;
		number = ++lastNumber;
	}

	public static IgModTag operator ++(IgModTag tag)
	{
		tag.number = ++lastNumber;
		return tag;
	}

	// Takes the object's current tag; true when it differs from the one kept
	public bool Update(IgModTagged tagged)
	{
		IgModTag current = tagged != null ? tagged.ModTag() : zero;
		if (current == this)
			return false;

		// Overwrites this struct in place, so Update must be called on a variable or field, not on
		// a copy.
		this = current;
		return true;
	}

	public static bool operator ==(IgModTag a, IgModTag b)
	{
		return a.number == b.number && ReferenceEquals(a.owner, b.owner);
	}

	public static bool operator !=(IgModTag a, IgModTag b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is IgModTag && this == (IgModTag)obj;
	}

	public override int GetHashCode()
	{
		return number;
	}
}
