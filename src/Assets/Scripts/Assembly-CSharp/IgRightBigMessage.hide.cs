public partial class IgRightBigMessage
{
	void Hide()
	{
		isShow = false;

		blockPanel.DismissImmediate();
		parentPanel.Dismiss();
	}
}
