/*
 * Main menu screen that scales and fades itself in through MainMenuTween and sends each menu
 * button to a pushed screen. TweenOn sets isActiveMenu and TweenOff clears it, so button presses
 * are ignored while the menu is tweened away. On each frame it checks whether Bluetooth is
 * initialized and, if so, replaces the root screen with a waiting screen.
 */
using UnityEngine;

[UseUxInspector]
[InitializationDependency(typeof(BackgroundAnimationController))]
public class MainMenuScreen : LS_UIScreen {
	
	/// <summary>
	/// True from TweenOn until TweenOff, and checked by every button handler.
	/// </summary>
	private bool isActiveMenu;
	/// <summary>
	/// Lets the first reveal, which comes from Initialize, skip the header tween.
	/// </summary>
	private bool isFirstReveal = true;
	
	
	// Use this for initialization
	public override void Initialize () {
		base.Initialize();
		
		TweenOn();
	}
	
	public override void TweenOn()
	{
		isActiveMenu = true;
		gameObject.SetActive(true);
		gameObject.GetComponent<MainMenuTween>().tweenOn();
		
		// Later reveals also tween the background header back on. If there is no background
		// controller, this only logs.
		if (isFirstReveal == true)
		{
			isFirstReveal = false;
		}
		else
		{
			if (BackgroundAnimationController.CurrentInstance == null)
			{
				Debug.Log("Caught you you bastard");
			}
			else
			{
				BackgroundAnimationController.CurrentInstance.TweenOnHeader();
			}
		}
	}
	
	public override void TweenOff()
	{
		gameObject.GetComponent<MainMenuTween>().tweenOff();
		isActiveMenu = false;
	}
	
	//Handle bluetooth connection events here
	public void Update()
	{
		// The replacement is requested on every frame that this component updates while
		// BluetoothManager reports it is initialized.
		if( BluetoothManager.IsInitialized() )
		{
			UxSingletonBehaviour<LS_UIManager>.Instance.ReplaceRootScreen("WaitingForConnection");
		}
	}
	
	public void StartGamePressed()
	{
		if(isActiveMenu)
		{
			UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("CreateGame", true);
		}
	}
	
	public void JoinGamePressed()
	{
		Debug.Log("Join Game Pressed, isActive: "+ isActiveMenu);
		if(isActiveMenu)
		{
			UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("JoinGame", true);
		}
	}
	
	public void MissionsPressed()
	{
		if(isActiveMenu)
		{
			//Count the # of missions that are active
			int cnt  = 0;
			MiteNiaMission mission=null;
			
			// Example: with two active missions cnt is 2 and the missions list opens. With exactly
			// one, its dossier opens directly. With none, the list opens.
			foreach( MiteNiaMission missionTemp in AssassinGameManager.Missions)
			{
				if( missionTemp.Status == (int)GameEventTypes.MISSION_STATUS_ACTIVE)
				{
					cnt++;
					mission = missionTemp;
				}
			}
			
			//if only 1 mission, go to target dossier, otherwise, go to missions
			if( (cnt == 1) && (mission != null) )
			{
				TargetDossierScreen target = (TargetDossierScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("TargetDossier", true);
				target.SetMission(mission);
			}
			else 
			{
				UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("MissionsList", true);
			}
		}
	}
	
	public void GamesPressed()
	{
		if(isActiveMenu)
		{
			UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("GamesList", true);
		}
	}
	
	public void SettingsPressed()
	{
		if(isActiveMenu)
		{
			UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("DeviceList", true);
		}

	}	
}
