// Stand-in for IUIListObject (AnBSoft EZ GUI): an item that a UIScrollList holds.
public interface IUIListObject : IUIObject
{
	int Index { get; set; }
	bool IsContainer();
	UIScrollList GetScrollList();
	void SetList(UIScrollList list);
}
