/*
 * Manages a stack of UI screens, each instantiated under RootUIObject from the name-to-prefab map
 * UI_Screens. Push methods instantiate the prefab, anchor it to fill the root via SetAnchors, log
 * the name through the game manager's ga.LogScreen and append the screen to viewStack. Pop methods
 * remove a screen, mark it inactive and unfocused, queue it with
 * UxInitializationManager.ShutdownObject, and most of them reactivate and focus the screen
 * underneath. The last element of viewStack is the current screen and index 0 is the root.
 * PopScreen and PopScreenImmediate do nothing when only one screen is left. Initialize creates
 * viewStack, so it must run before any push or pop.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[UseUxInspector]
public class LS_UIManager : UxSingletonBehaviour<LS_UIManager>
{
	[SerializeField]
	[UxInspectInfo("List of UI Screens")]
    SerializableDictionary_string_gameobject UI_Screens;
	[SerializeField]
	[UxInspectInfo("First screen to display")]
	string FirstScreen;

	[UxInspectInfo("Canvas to use for UI")]
	[SerializeField]
	public UIRoot RootUIObject;

    /// <summary>
    /// Holds LS_UIScreen entries with the top at Count - 1. PopTo leaves null slots, which later
    /// pops remove from just below the top.
    /// </summary>
    ArrayList viewStack;


    /// <summary>
    /// Set by PopScreenAndCallback; PopScreenCallback invokes it once and clears it.
    /// </summary>
    EventDelegate.Callback popCallback;


    public override void Initialize()
    {
        viewStack = new ArrayList();
        if (RootUIObject == null)
        {
            Debug.LogError("Root UI Object is null! We will try and find one");
            // Used only when no root was assigned in the inspector; the first UIRoot in the scene
            // is taken, before the first screen is pushed onto it.
            RootUIObject = FindObjectOfType<UIRoot>();
        }

        if (FirstScreen != null && UI_Screens.ContainsKey(FirstScreen))
        {
            PushScreen(FirstScreen);
        }
    }

    /// <summary>
    /// Compares the runtime type of each prefab's LS_UIScreen component, not the instance. It
    /// therefore returns the first key, in enumeration order, whose prefab has the same type, or
    /// "Unknown" if none does. Pops use it to log the screen they reveal.
    /// </summary>
    public string GetScreenName(LS_UIScreen screenToFind)
    {
        foreach (var pair in UI_Screens)
        {
            LS_UIScreen screen = pair.Value.GetComponent<LS_UIScreen>();
            if (screenToFind.GetType() == screen.GetType())
            {
                // found the screen type
                return (pair.Key);
            }
        }
        return ("Unknown");
    }

    

    public void PopupAlert(string AlertText, Action callback)
    {
        ((LS_UIScreen)viewStack[viewStack.Count - 1]).PopupAlert(AlertText, callback);
    }

    public void PopupYesNo(string AlertText, Action<bool> callback)
    {
        ((LS_UIScreen)viewStack[viewStack.Count - 1]).PopupYesNo(AlertText, callback);
    }

    /// <summary>
    /// Completes a push that PushScreen left unfinished when it pushed over an existing screen with
    /// ShouldDisable true. It deactivates the screen below the top, then activates and focuses the
    /// top. With one screen only the top is handled.
    /// </summary>
    public void PushScreenEaseOut()
    {
        if (viewStack.Count >= 2)
        {
            LS_UIScreen OldScreen = (LS_UIScreen)viewStack[viewStack.Count - 2];
            OldScreen.SetScreenFocus(false);
            OldScreen.gameObject.SetActive(false);
        }

        LS_UIScreen NewScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
        NewScreen.gameObject.SetActive(true);
        NewScreen.SetScreenActive(true);
        NewScreen.SetScreenFocus(true);
    }

    /// <summary>
    /// With ShouldDisable true over an existing screen, the old top gets TweenOff and the new
    /// screen is not yet marked active or focused; PushScreenEaseOut completes that. With
    /// ShouldDisable false, as the popups use it, the old top stays visible and the new screen is
    /// activated at once.
    /// </summary>
    public LS_UIScreen PushScreen(string ScreenName, bool ShouldDisable = true)
    {
        if (UI_Screens.ContainsKey(ScreenName))
        {
            GameObject NewUIInstance;

            // Logging happens only for known names and before any screen changes.
            UxSingletonBehaviour<AssassinGameManager>.Instance.ga.LogScreen(ScreenName);

            if (viewStack.Count != 0 && ShouldDisable)
            {
                LS_UIScreen OldScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
                OldScreen.TweenOff();
            }
            // AddChild instantiates the prefab as a child of the root.
            NewUIInstance = NGUITools.AddChild(RootUIObject.gameObject, UI_Screens[ScreenName]);
            LS_UIScreen NewScreen = NewUIInstance.GetComponent<LS_UIScreen>();

            UIWidget widget = NewUIInstance.GetComponent<UIWidget>();
            SetAnchors(widget);

            if (viewStack.Count == 0 || !ShouldDisable)
            {
                Debug.Log("We are pushing from root");
                NewScreen.gameObject.SetActive(true);
                NewScreen.SetScreenActive(true);
                NewScreen.SetScreenFocus(true);
            }

            // Runs in every case. In the base LS_UIScreen this activates the game object, so the
            // screen shows even when SetScreenActive was skipped above.
            NewScreen.TweenOn();

            viewStack.Add(NewScreen);
            return NewScreen;
        }
        return null;
    }

    public LS_UIScreen PushScreenImmediate(string ScreenName)
    {
        if (UI_Screens.ContainsKey(ScreenName))
        {
            GameObject NewUIInstance;

            UxSingletonBehaviour<AssassinGameManager>.Instance.ga.LogScreen(ScreenName);

            // Unlike PushScreen, the old top is turned off and deactivated directly, with no
            // TweenOff.
            if (viewStack.Count != 0)
            {
                LS_UIScreen OldScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
                OldScreen.SetScreenFocus(false);
                OldScreen.SetScreenActive(false);
                OldScreen.gameObject.SetActive(false);
            }
            NewUIInstance = NGUITools.AddChild(RootUIObject.gameObject, UI_Screens[ScreenName]);
            LS_UIScreen NewScreen = NewUIInstance.GetComponent<LS_UIScreen>();

            UIWidget widget = NewUIInstance.GetComponent<UIWidget>();
            SetAnchors(widget);

            NewScreen.gameObject.SetActive(true);
            NewScreen.SetScreenActive(true);
            NewScreen.SetScreenFocus(true);
            NewScreen.TweenOn();

            viewStack.Add(NewScreen);
            return NewScreen;
        }
        return null;
    }


    /// <summary>
    /// Swaps only index 0 and leaves any screens above in place. The new root is activated and
    /// focused even when screens remain above it.
    /// </summary>
    public LS_UIScreen ReplaceRootScreen(string ScreenName)
    {
        if (UI_Screens.ContainsKey(ScreenName))
        {
            UxSingletonBehaviour<AssassinGameManager>.Instance.ga.LogScreen(ScreenName);

            GameObject NewUIInstance;

            NewUIInstance = NGUITools.AddChild(RootUIObject.gameObject, UI_Screens[ScreenName]);
            LS_UIScreen NewScreen = NewUIInstance.GetComponent<LS_UIScreen>();

            UIWidget widget = NewUIInstance.GetComponent<UIWidget>();
            SetAnchors(widget);

            NewScreen.gameObject.SetActive(true);
            NewScreen.SetScreenActive(true);
            NewScreen.SetScreenFocus(true);
            NewScreen.TweenOn();

            if (viewStack.Count != 0)
            {
                LS_UIScreen OldScreen = (LS_UIScreen)viewStack[0];
                OldScreen.SetScreenFocus(false);
                OldScreen.SetScreenActive(false);
                OldScreen.gameObject.SetActive(false);
                // The slot is overwritten before Destroy, which Unity defers to the end of the
                // frame, so the stack no longer holds the old root.
                viewStack[0] = NewScreen;
                Destroy(OldScreen.gameObject);
            }
            else
                viewStack.Add(NewScreen);

            return NewScreen;
        }
        return null;
    }
    /// <summary>
    /// Removes the screen just below the top, not the top itself, and needs at least two screens.
    /// For example, [A,B,C] becomes [A,C], B is shut down, and C is reactivated and refocused.
    /// </summary>
    public void PopAndPushScreenEaseOut()
    {
        LS_UIScreen PoppedScreen = (LS_UIScreen)viewStack[viewStack.Count - 2];
        viewStack.RemoveAt(viewStack.Count - 2);
        PoppedScreen.SetScreenFocus(false);
        PoppedScreen.SetScreenActive(false);
        UxInitializationManager.ShutdownObject(PoppedScreen);
        UxInitializationManager.TriggerShutdown();
        LS_UIScreen PreviousScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
        PreviousScreen.gameObject.SetActive(true);
        PreviousScreen.SetScreenActive(true);
        PreviousScreen.SetScreenFocus(true);
        PreviousScreen.TweenOn();
        UxInitializationManager.Instance.UpdateInitialization();
    }

    public LS_UIScreen PopAndPushScreen(string ScreenName)
    {
        if (UI_Screens.ContainsKey(ScreenName))
        {
            UxSingletonBehaviour<AssassinGameManager>.Instance.ga.LogScreen(ScreenName);
            GameObject NewUIInstance;

            if (viewStack.Count != 0)
            {
                // Clears nulls left by PopTo directly under the top, stopping above index 0. For
                // example, [A,null,null,B] becomes [A,B].
                while (viewStack.Count - 2 > 0 && ((LS_UIScreen)viewStack[viewStack.Count - 2]) == null)
                    viewStack.RemoveAt(viewStack.Count - 2);

                LS_UIScreen OldScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];

                //if we are of the same type as the old screen, don't allow to pop!'
                if (OldScreen.GetType() == UI_Screens[ScreenName].GetComponent<LS_UIScreen>().GetType())
                {
                    Debug.Log("Screens are of the same type, don't allow double push!");
                    return OldScreen;
                }
                OldScreen.TweenOff();
                viewStack.RemoveAt(viewStack.Count - 1);
                OldScreen.SetScreenFocus(false);
                OldScreen.SetScreenActive(false);
                OldScreen.gameObject.SetActive(false);
                UxInitializationManager.ShutdownObject(OldScreen);
            }

            NewUIInstance = NGUITools.AddChild(RootUIObject.gameObject, UI_Screens[ScreenName]);
            LS_UIScreen NewScreen = NewUIInstance.GetComponent<LS_UIScreen>();

            UIWidget widget = NewUIInstance.GetComponent<UIWidget>();
            SetAnchors(widget);

            // After the old top is removed, an empty stack means this is the root, so it is
            // activated and focused. Otherwise it is deactivated and left unfocused, and TweenOn
            // below is what shows it.
            if (viewStack.Count == 0)
            {
                NewScreen.gameObject.SetActive(true);
                NewScreen.SetScreenActive(true);
                NewScreen.SetScreenFocus(true);
            }
            else
                NewScreen.gameObject.SetActive(false);

            viewStack.Add(NewScreen);
            NewScreen.TweenOn();
            return NewScreen;
        }
        return null;
    }

    /// <summary>
    /// Has no count check, so callers need two or more live screens. PopScreen adds TweenOff on the
    /// top and then delegates here. For example, after PopTo leaves [A,null,null,C], this clears
    /// the stack to [A,C], pops C and reveals, logs and focuses A.
    /// </summary>
    public void PopScreenEaseOut()
    {
        while (viewStack.Count - 2 > 0 && ((LS_UIScreen)viewStack[viewStack.Count - 2]) == null)
            viewStack.RemoveAt(viewStack.Count - 2);

        LS_UIScreen PoppedScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
        viewStack.RemoveAt(viewStack.Count - 1);
        PoppedScreen.SetScreenFocus(false);
        PoppedScreen.SetScreenActive(false);
        PoppedScreen.gameObject.SetActive(false);
        UxInitializationManager.ShutdownObject(PoppedScreen);
        LS_UIScreen PreviousScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
        UxSingletonBehaviour<AssassinGameManager>.Instance.ga.LogScreen(GetScreenName(PreviousScreen));
        PreviousScreen.gameObject.SetActive(true);
        PreviousScreen.SetScreenActive(true);
        PreviousScreen.SetScreenFocus(true);
        PreviousScreen.TweenOn();
        UxInitializationManager.TriggerShutdown();
    }

    /// <summary>
    /// Returns false and does nothing with zero or one screen.
    /// </summary>
    public bool PopScreen()
    {
        if (viewStack.Count > 1)
        {
            LS_UIScreen PoppedScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
            PoppedScreen.TweenOff();
            PopScreenEaseOut();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same steps as PopScreenEaseOut, behind the same two-screen check, but without TweenOff.
    /// </summary>
    public bool PopScreenImmediate()
    {
        if (viewStack.Count > 1)
        {
            while (viewStack.Count - 2 > 0 && ((LS_UIScreen)viewStack[viewStack.Count - 2]) == null)
                viewStack.RemoveAt(viewStack.Count - 2);

            LS_UIScreen PoppedScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
            viewStack.RemoveAt(viewStack.Count - 1);
            PoppedScreen.SetScreenFocus(false);
            PoppedScreen.SetScreenActive(false);
            PoppedScreen.gameObject.SetActive(false);
            UxInitializationManager.ShutdownObject(PoppedScreen);
            LS_UIScreen PreviousScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
            UxSingletonBehaviour<AssassinGameManager>.Instance.ga.LogScreen(GetScreenName(PreviousScreen));
            PreviousScreen.gameObject.SetActive(true);
            PreviousScreen.SetScreenActive(true);
            PreviousScreen.SetScreenFocus(true);
            PreviousScreen.TweenOn();
            UxInitializationManager.TriggerShutdown();
            return true;
        }
        return false;
    }

    public LS_UIScreen PeekScreen()
    {
        // The stack must be non-empty. An empty stack gives index -1 and throws.
        return ((LS_UIScreen)viewStack[viewStack.Count - 1]);
    }

    /// <summary>
    /// Pops the top without deactivating its game object, then runs the stored callback.
    /// popCallback must have been set, or the call throws NullReferenceException.
    /// </summary>
    public void PopScreenCallback()
    {

        LS_UIScreen PoppedScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
        viewStack.RemoveAt(viewStack.Count - 1);
        PoppedScreen.SetScreenFocus(false);
        PoppedScreen.SetScreenActive(false);
        UxInitializationManager.ShutdownObject(PoppedScreen);
        UxInitializationManager.TriggerShutdown();

        // Copying to a local and clearing the field before invoking lets the callback register a
        // new one through PopScreenAndCallback without it being wiped afterwards.
        EventDelegate.Callback fpopCallback = popCallback;
        popCallback = null;
        fpopCallback();
    }

    /// <summary>
    /// Only stores the callback and calls TweenOn on the top; the pop itself happens in
    /// PopScreenCallback. With fewer than two screens it returns false and leaves popCallback
    /// unchanged.
    /// </summary>
    public bool PopScreenAndCallback(EventDelegate.Callback callback)
    {
        if (viewStack.Count > 1)
        {
            LS_UIScreen PoppedScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
            popCallback = callback;
            PoppedScreen.TweenOn();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears screens between the top and the first one of the named type, searching downward and
    /// stopping above index 0. Cleared slots are set to null rather than removed, so the top keeps
    /// its index; slots cleared by an earlier call are passed over.
    /// </summary>
    public bool PopTo(string ScreenName)
    {
        if (viewStack.Count > 1)
        {
            LS_UIScreen PoppedScreen;
            Type objectType = UI_Screens[ScreenName].GetComponent<LS_UIScreen>().GetType();
            // For example, with [A,B,C,D] and B's type, i=2 nulls C and i=1 matches B and stops,
            // leaving [A,B,null,D]. D stays on top and gets TweenOn, and a later pop clears the
            // null and reveals B.
            for (int i = viewStack.Count - 2; i > 0 && (viewStack[i] == null || ((LS_UIScreen)viewStack[i]).GetType() != objectType); i--)
            {
                PoppedScreen = (LS_UIScreen)viewStack[i];
                if (PoppedScreen == null)
                    continue;
                PoppedScreen.SetScreenFocus(false);
                PoppedScreen.SetScreenActive(false);
                UxInitializationManager.ShutdownObject(PoppedScreen);
                UxInitializationManager.TriggerShutdown();
                viewStack[i] = null;
            }
            LS_UIScreen PreviousScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
            UxSingletonBehaviour<AssassinGameManager>.Instance.ga.LogScreen(GetScreenName(PreviousScreen));

            PreviousScreen.TweenOn();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Removes at most one screen, because the loop returns on its first pass. If the top is not of
    /// the named type it is shut down and removed, the screen below is not reactivated, and the
    /// method returns true. Otherwise it returns false.
    /// </summary>
    public bool RemoveFromStack(string ScreenName)
    {
        if (viewStack.Count > 1)
        {
            LS_UIScreen PoppedScreen;
            Type objectType = UI_Screens[ScreenName].GetComponent<LS_UIScreen>().GetType();
            while (viewStack.Count - 1 > 0 && ((LS_UIScreen)viewStack[viewStack.Count - 1]).GetType() != objectType)
            {
                PoppedScreen = (LS_UIScreen)viewStack[viewStack.Count - 1];
                viewStack.RemoveAt(viewStack.Count - 1);
                PoppedScreen.SetScreenFocus(false);
                PoppedScreen.SetScreenActive(false);
                UxInitializationManager.ShutdownObject(PoppedScreen);
                UxInitializationManager.TriggerShutdown();
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Pins all four edges to the root with zero offsets so the screen fills it. ResetAnchors and
    /// UpdateAnchors apply this at once. A screen without a UIWidget keeps its prefab layout.
    /// </summary>
    public void SetAnchors(UIWidget widget)
    {
        if (widget != null)
        {
            widget.leftAnchor.target = RootUIObject.transform;
            widget.leftAnchor.absolute = 0;
            widget.rightAnchor.target = RootUIObject.transform;
            widget.rightAnchor.absolute = 0;
            widget.topAnchor.target = RootUIObject.transform;
            widget.topAnchor.absolute = 0;
            widget.bottomAnchor.target = RootUIObject.transform;
            widget.bottomAnchor.absolute = 0;
            widget.ResetAnchors();
            widget.UpdateAnchors();
        }
    }
}
