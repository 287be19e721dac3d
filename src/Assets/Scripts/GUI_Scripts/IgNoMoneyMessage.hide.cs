public partial class IgNoMoneyMessage
{
    public void Hide()
    {
        if (wasStarted == false)
        {
            Start();
        }
        if (this.isShow == true && IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated == true)
        {
            IgGUIManager.instance.DelPressBackDelegate(OnNo);
        }
        this.isShow = false;
        this.blockPanel.DismissImmediate();
        this.parentPanel.Dismiss();
    }
}
