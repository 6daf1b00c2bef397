/*
 * Base class for screens kept on LS_UIManager's stack. It tracks whether the screen is active and
 * focused, and it shows or hides its game object through TweenOn and TweenOff, which subclasses
 * can override. Its popup helpers dismiss any alert already on top and then push the "PopupAlert"
 * screen with ShouldDisable false, so the calling screen stays visible underneath. A new popup
 * replaces one already on top rather than stacking over it.
 */
using UnityEngine;
using System;

[UseUxInspector]
[InitializationDependency(typeof(LS_UIManager))]
public class LS_UIScreen : UxBehaviour
{

    public GameObject canvasPrefab;

    /** indicates whether it is currently focused or the most recent screen to be focused */
    protected bool IsFocused = false;

    /** indicates whether the screen is currently active for events */
    protected bool IsActive = false;
	
	public override void Initialize()
	{
		// Later calls return at once once this flag is set.
		if( HasBeenInitialized )
			return;
		HasBeenInitialized = true;
	}
	
	public virtual void TweenOn()
	{
		gameObject.SetActive (true);
	}
	
	public virtual void TweenOff()
	{
        Hide();
	}
	
	public void Hide()
	{
		gameObject.SetActive (false);
	}
	
	public virtual void SetScreenActive( bool Active )
	{
		IsActive = Active;
	}
	
	/// <summary>
	/// Focusing implies being active and goes through the virtual SetScreenActive so overrides run.
	/// Unfocusing leaves IsActive unchanged.
	/// </summary>
	public virtual void SetScreenFocus( bool Focus )
	{
		if( Focus )
		{
			if( ! IsActive )
			{
				SetScreenActive( true );
			}
			if( ! IsFocused )
			{
				IsFocused = true;
			}
		}
		else
		{
			if( IsFocused )
			{
				IsFocused = false;
			}
		}
	}

    public void PopupAlert(string AlertText, Action callback)
    {
        DismissPopup(false);
        // PushScreen returns null for a name missing from UI_Screens, and the next line would then
        // throw.
        AlertScreen screen = ((AlertScreen)LS_UIManager.Instance.PushScreen("PopupAlert",false));
        screen.SetButtonType(true);
        screen.AlertText.text = AlertText;

        // Removing before adding keeps the callback attached only once.
        screen.DismissAction -= callback;
        screen.DismissAction += callback;

    }
    public void PopupYesNo(string AlertText, Action<bool> callback)
    {
        DismissPopup(false);
        AlertScreen screen = ((AlertScreen)LS_UIManager.Instance.PushScreen("PopupAlert",false));
        screen.AlertText.text = AlertText;

        screen.YesNoAction -= callback;
        screen.YesNoAction += callback;

        screen.SetButtonType(false);
    }

    /// <summary>
    /// Acts only when the top screen is an AlertScreen. It fires DismissAction if set, otherwise
    /// YesNoAction(false), then pops with TweenOff or, if DismissImmediate is set, without it.
    /// </summary>
    public void DismissPopup(bool DismissImmediate = false)
    {
        AlertScreen screen = LS_UIManager.Instance.PeekScreen() as AlertScreen;
        if (screen != null)
        {
            if (screen.DismissAction != null)
            {
                screen.DismissAction();
            }
            else if (screen.YesNoAction != null)
            {
                screen.YesNoAction(false);
            }

            if(!DismissImmediate)
                LS_UIManager.Instance.PopScreen();
            else
                LS_UIManager.Instance.PopScreenImmediate();
        }
    }
}
