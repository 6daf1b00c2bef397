using UnityEngine;

[UseUxInspector]
public class TitleScreen : LS_UIScreen
{

    /// <summary>
    /// User pressed the start button
    /// </summary>
    public void StartPressed()
    {
        // The second argument's meaning is set by LS_UIManager.PushScreen.
        UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("MainMenu", true);
    }
}
