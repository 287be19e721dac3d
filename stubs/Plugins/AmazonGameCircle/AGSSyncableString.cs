// Stand-in for Amazon GameCircle's AGSSyncableString (outside service): one Whispersync "latest string" value, kept in memory only.
public class AGSSyncableString
{
	string value;
	bool isSet;

	public void Set(string val)
	{
		value = val;
		isSet = true;
	}

	public bool IsSet()
	{
		return isSet;
	}

	public string GetValue()
	{
		return value;
	}
}
