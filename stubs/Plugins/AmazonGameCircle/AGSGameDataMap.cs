// Stand-in for Amazon GameCircle's AGSGameDataMap (outside service): a Whispersync data map, kept in memory only.
using System.Collections.Generic;

public class AGSGameDataMap
{
	readonly Dictionary<string, AGSSyncableString> strings = new Dictionary<string, AGSSyncableString>();

	public AGSSyncableString GetLatestString(string name)
	{
		AGSSyncableString element;
		if (!strings.TryGetValue(name, out element))
		{
			element = new AGSSyncableString();
			strings[name] = element;
		}
		return element;
	}
}
