/*
 * Helpers that connect IgLocalized elements to IgGUIManager's InfoUpdater and set list text from
 * tags. InfoLocalized asks for an update when its element's tag differs from the stored string,
 * then localizes with that tag, or with the space tag when the string is empty.
 */
using UnityEngine;

public static class IgGUIManagerExtension
{
	public class InfoLocalized : IgGUIManager.InfoUpdater.Info<IgLocalized>
	{
		public InfoLocalized(IgLocalized e, string p) : base(e, p) {}
		public override bool NeedUpdate()
		{
			return element != null && element.tag != parameter;
		}
		public override void Update()
		{
			if(element != null) {
				element.Localize(!string.IsNullOrEmpty(parameter) ? new IgLocalizationTag(parameter) : IgLocalizationTag.space);
			}
		}
	}
	
	public static void SetTag(this IgListText ilt, IgLocalizationTag tag)
	{
		// Space and empty tags both produce a single space instead of a localization lookup.
		if(tag == IgLocalizationTag.space || tag == IgLocalizationTag.empty) {
			ilt.SetString(" ");
		} else {
			ilt.SetString(IgSingletonClassic<IgLocalization>.instance.GetString(tag));
		}
	}
	
	public static void AddElement(this IgGUIManager.InfoUpdater iu, IgLocalized e, string p)
	{
		iu.AddElement(new InfoLocalized(e, p));
	}
	
	public static void AddElement(this IgGUIManager.InfoUpdater iu, IgLocalized e, IgLocalizationTag p)
	{
		iu.AddElement(new InfoLocalized(e, p.tag));
	}
}
