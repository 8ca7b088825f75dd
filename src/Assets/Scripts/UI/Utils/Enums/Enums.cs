namespace Assets.Scripts.UI.Utils.Enums
{
    /// <summary>
    /// VisibleWithoutBar shows the screen with the down bar hidden.
    /// </summary>
    public enum ScreenStates
    {
        Hidden,
        Visible,
        VisibleWithoutBar
    }

    /// <summary>
    /// The tabs of the down bar, in the order of their buttons (Downbar.OnTab_Click takes the index).
    /// </summary>
    public enum DownbarTabs
    {
        Matching,
        Me,
        Chat,
        Celebs,
        Profile
    }

    public enum Direction
    {
        Forward,
        Back
    }
}
