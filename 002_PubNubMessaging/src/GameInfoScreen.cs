/*
 * A screen for a started or ended game. It shows the operation name, a rebuilt list of player
 * rows, and, each frame, a countdown, the local player's score, or the top scorer. SetGame stores
 * the game. Once the screen is initialized, SetGame builds the rows from the cached game and
 * subscribes GameStatusChanged to two static manager delegates. Those events only set IsDirty. The
 * next Update then requests fresh game info with GameInfoUpdated as the callback, and that
 * callback rebuilds the rows. LeaveButtonPressed removes both subscriptions before popping the
 * screen.
 */
using UnityEngine;
using System.Collections.Generic;

[UseUxInspector]
public class GameInfoScreen : LS_UIScreen 
{
	public MiteNiaGame CurrentGame;
	
    [UxInspectInfo("Game Name Text")]
    [SerializeField]
    public UILabel GameNameText;

    [UxInspectInfo("Game Info")]
    [SerializeField]
    public UILabel GameInfo;

    [UxInspectInfo("Player entry")]
    [SerializeField]
    public GameObject PlayerItemPrefab;
	
    [UxInspectInfo("The object we will add players to")]
    [SerializeField]
    public GameObject PlayerListContainer;

    [UxInspectInfo("The scroll view to resize to")]
    [SerializeField]
    public GameObject PlayerListScrollView;

    [UxInspectInfo("The back button")]
    [SerializeField]
    public UIButton BackButton;
	
    [UxInspectInfo("The mission button")]
    [SerializeField]
    public UIButton MissionButton;

    [UxInspectInfo("The countdown container")]
    [SerializeField]
    public GameObject CountdownContainer;


	
    [UxInspectInfo("Countdown Info")]
    [SerializeField]
    public UILabel CountdownLabel;

    [UxInspectInfo("The seconds text")]
    [SerializeField]
    public UILabel SecondsText;

    [UxInspectInfo("The minutes text")]
    [SerializeField]
    public UILabel MinutesText;
	
    [UxInspectInfo("The hours text")]
    [SerializeField]
    public UILabel HoursText;
	
	public override void Initialize ()
	{
		base.Initialize();
		// Replays a game handed over before initialization. Setting IsDirty afterwards queues a
		// fresh fetch on the first Update.
		SetGame(CurrentGame);
		IsDirty = true;
	}
	
	/// <summary>
	/// Set by events and by Initialize, and consumed by Update. Several events before the next
	/// frame collapse into one request.
	/// </summary>
	bool IsDirty;
	/// <summary>
	/// Lets the first frame that reaches the in-progress branch queue exactly one extra refresh for
	/// this screen instance.
	/// </summary>
	bool IsChecked;
	
	/// <summary>
	/// Makes GameInfoUpdated return at once if it is entered again before it finishes a rebuild.
	/// </summary>
	bool IsProcessing;
	public void SetGame(MiteNiaGame game)
	{
		CurrentGame = game;
		if( CurrentGame != null && HasBeenInitialized) 
		{
			Debug.Log("We are initialized, so we are setting shit");
			Debug.Log("Game has " + CurrentGame.Players.Count);
			
			GameNameText.text = string.Format("OPERATION {0}", CurrentGame.GameName.ToUpper());

			// Builds the rows immediately from the cached game by passing a success result with
			// code 200 and no request object.
			GameInfoUpdated(200, null, MiteNiaManager.MiteNiaResult.Success, null);
			
			// Removing before adding keeps one subscription per delegate when SetGame runs more
			// than once, for example from Initialize and again from the screen that pushed this
			// one.
			AssassinGameManager.gameEventDelegate -= GameStatusChanged;
			AssassinGameManager.gameEventDelegate += GameStatusChanged;
			
			AssassinGameManager.playerEventDelegate -= GameStatusChanged;
			AssassinGameManager.playerEventDelegate += GameStatusChanged;
		}
	}

	public void GameStatusChanged() 
	{
		IsDirty = true;
	}
	
	public void Update()
	{
		if( IsDirty ) 
		{
			// The flag is cleared before the request, so an event raised while the request is
			// pending sets it again and causes another fetch on a later frame.
			IsDirty = false;
			
			Debug.Log("Game status has changed, we are going to get our game info again");
			UxSingletonBehaviour<AssassinGameManager>.Instance.GetGameInfo (CurrentGame.GameInviteCode, GameInfoUpdated);
		}
		
		if( GameInfo != null ) 
		{
			// The branches below treat a positive span as time still to wait.
			System.TimeSpan GameTime = TimeHelper.SecondsFromNow(CurrentGame.StartTime);
			System.TimeSpan MissionTime = TimeHelper.SecondsFromNow(CurrentGame.MissionStartTime);
			
			string NewText = string.Empty;
			
			string PlayerStatus = "Assassin";
			
			int score = 0;
			
			System.TimeSpan LongestMissionTime = new System.TimeSpan(0,0,-1);
			
			// Stops at the first active mission whose start span is still positive.
			var Missions = UxSingletonBehaviour<AssassinGameManager>.Instance.FindMissionsForGame(CurrentGame.GameInviteCode);
			foreach (var Mission in Missions) 
			{
				if( Mission.Status == (int)GameEventTypes.MISSION_STATUS_ACTIVE ) 
				{
					if(TimeHelper.SecondsFromNow(Mission.MissionStartTime).TotalSeconds > 0) 
						{
							LongestMissionTime = TimeHelper.SecondsFromNow(Mission.MissionStartTime);
							break;
						}
				}
			}
			
			// Finds the local player's score by matching user ID. It stays 0 if the player is not
			// in the list.
			foreach (var player in CurrentGame.Players) 
			{
				if( player.UserID == AssassinGameManager.PlayerProfile.UserID ) 
				{
					score = player.Score;
					break;
				}
			}
			
			if(CurrentGame.GameStatus == (int)GameEventTypes.GAME_STATUS_ENDED) 
			{
				// Only a strictly greater score replaces the current best, so ties keep the
				// earlier player. Scores 3, 7, 7 select index 1 with 7 points. If nobody is above
				// 0, index 0 is shown with 0 points. Players must therefore be non-empty here.
				int MaxScore = 0;
				int PlayerIndex = 0;
				for(int j = 0; j < CurrentGame.Players.Count; j ++)
				{
					if(CurrentGame.Players[j].Score > MaxScore)
					{
						Debug.Log("PLAYER " + CurrentGame.Players[j].Alias + " SCORE IS " + CurrentGame.Players[j].Score);
						PlayerIndex = j;
						MaxScore = CurrentGame.Players[j].Score;
						Debug.Log("HIGHEST SCORE IS NOW " + MaxScore);
					}
				}

				GameInfo.text = string.Format("TOP AGENT: {0} ({1} POINTS)", CurrentGame.Players[PlayerIndex].Alias, MaxScore);
				CountdownLabel.text = "GAME ENDED";
			}
			
			else if(GameTime.TotalHours > 0 || GameTime.TotalMinutes > 0 || GameTime.TotalSeconds > 0)
			{
				string desiredText = "OPERATION STARTS IN";
			
				// The label is written only when its text differs, so it is not rewritten on every
				// frame.
				if(string.Compare (desiredText, CountdownLabel.text) != 0)
				{
					CountdownLabel.text = desiredText;	
				}
				// Hours come from TotalHours truncated, so spans over a day keep counting up. A
				// span of 26h 5m 9s shows "26", "05", "09". Minutes and seconds are the 0–59
				// components.
				HoursText.text = string.Format("{0:00}", (int)GameTime.TotalHours);
					
				MinutesText.text = string.Format("{0:00}", GameTime.Minutes);
					
				SecondsText.text = string.Format("{0:00}", GameTime.Seconds); 
					
				CountdownContainer.SetActive(true);
				GameInfo.gameObject.SetActive(false);
			}
			else if(MissionTime.TotalHours > 0 || MissionTime.TotalMinutes > 0 || MissionTime.TotalSeconds > 0)
			{
				string desiredText = "OPERATION STARTS IN";
			
				if(string.Compare (desiredText, CountdownLabel.text) != 0)
				{
					CountdownLabel.text = desiredText;	
				}
				
				HoursText.text = string.Format("{0:00}", (int)MissionTime.TotalHours);
					
				MinutesText.text = string.Format("{0:00}", MissionTime.Minutes);
					
				SecondsText.text = string.Format("{0:00}", MissionTime.Seconds); 
					
				CountdownContainer.SetActive(true);
				GameInfo.gameObject.SetActive(false);
			}
			else
			{
				// Both start times have been reached, so the info label replaces the countdown.
				CountdownContainer.SetActive(false);
				GameInfo.gameObject.SetActive(true);	
				GameNameText.gameObject.SetActive(true);
				
				// The first time this branch runs, one refetch is queued so the shown data
				// reflects the started game.
				if(!IsChecked)
				{
					IsChecked = true;
					IsDirty = true;
				}
				
				// Standard games show only the score. Other types show the score only once exactly
				// one mission is known, and otherwise show a waiting message.
				if(CurrentGame.GameType == (int)GameEventTypes.GAME_TYPE_STANDARD)
				{
					NewText = string.Format("{0} points", score);
				}
				else
				{
					List<MiteNiaMission> missions = UxSingletonBehaviour<AssassinGameManager>.Instance.FindMissionsForGame(CurrentGame.GameInviteCode);
				
					if( missions.Count != 1) 
					{
						NewText = "WAITING FOR MISSION ASSIGNMENT";	
					} 
					else 
					{
						if(missions[0].Target.UserID == AssassinGameManager.PlayerProfile.UserID)
						{
							PlayerStatus = "Target";
						}
						LongestMissionTime = TimeHelper.SecondsFromNow(missions[0].MissionEndTime);
						NewText = string.Format("{0} points", score);
					}
				}
				
				// The comparison ignores case, so text that differs only in case is not rewritten.
				if(string.Compare (NewText, GameInfo.text, System.StringComparison.OrdinalIgnoreCase) != 0) 
				{
					GameInfo.text = NewText;	
				}
			}
		}
	}
	
	public void GameInfoUpdated(int ResultCode, WWW www, MiteNiaManager.MiteNiaResult result, object UserData)
	{
		if(IsProcessing)
		{
			return;
		}
		
		IsProcessing = true;
		
		Debug.Log("Got a response with result " + result);
		
		if(result == MiteNiaManager.MiteNiaResult.Success)
		{
			// Children are removed from last to first. Each is detached before Destroy, which
			// Unity defers to the end of the frame, so the detached child no longer counts as a
			// child of the container.
			for(int i = PlayerListContainer.transform.childCount - 1; i >= 0; i --)
			{
				GameObject PlayerListElement = PlayerListContainer.transform.GetChild(i).gameObject;
			
				if(PlayerListElement != null)
				{
					PlayerListElement.transform.parent = null;
					GameObject.Destroy(PlayerListElement);
				}
			}	
			
			if(CurrentGame != null && CurrentGame.Players != null) 
			{
				Debug.Log("We killed our children, we now have " + CurrentGame.Players.Count);
				
				for(int i = 0; i < CurrentGame.Players.Count; i++ )
				{
					// A null entry gets no row, but i still advances, so row shading follows list
					// position.
					if( CurrentGame.Players[i] == null ) 
					{
						Debug.Log("Skipping empty player info");
					}
					else 
					{
						GameObject PlayerListElement = NGUITools.AddChild(PlayerListContainer, PlayerItemPrefab);
						
						UIWidget anchorWidget = PlayerListElement.GetComponent<UIWidget>();
						
						if( anchorWidget == null ) {
							continue;
						}
						
						if( PlayerListScrollView == null ) {
							continue;
						}
						
						
						// Stretches the row horizontally to the scroll view's edges with zero
						// offset on both sides.
						anchorWidget.leftAnchor.target = PlayerListScrollView.transform;
						anchorWidget.leftAnchor.absolute = 0;
						anchorWidget.rightAnchor.target = PlayerListScrollView.transform;
						anchorWidget.rightAnchor.absolute = 0;
						anchorWidget.ResetAnchors();
						anchorWidget.UpdateAnchors();

					
						var player = PlayerListElement.GetComponent<PlayerInfoEntry>();
						
						// The index is passed so the row can pick its alternating background
						// color.
						player.SetPlayer(CurrentGame.Players[i], i);
					}
				}
			}
		
			Debug.Log ("We are done update the labels");
			
			// After the rows change, the table lays them out at once, and the scroll view
			// refreshes its scrollbars and returns to its starting position.
			UITable myTable = PlayerListContainer.GetComponent<UITable>();
	        myTable.repositionNow = true;
	        myTable.Reposition();
	
	      
	        UIScrollView myScroll = PlayerListScrollView.GetComponent<UIScrollView>();
	
	        myScroll.UpdateScrollbars(true);
	        myScroll.ResetPosition();
	        myScroll.OnScrollBar();
	
	        // need to do this twice for some reason
	        myTable.Reposition();
		}
		
		// Cleared after every response, including unsuccessful ones.
		IsProcessing = false;
	
	}
	
	/// <summary>
	/// Both delegates that SetGame subscribed to are unsubscribed here.
	/// </summary>
	public void LeaveButtonPressed()
	{
		AssassinGameManager.gameEventDelegate -= GameStatusChanged;
		AssassinGameManager.playerEventDelegate -= GameStatusChanged;
		UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
	}
	
	public void MissionButtonPressed()
	{		
		// Opens the dossier only when the game has at least one mission, and shows the first one.
		var missions = UxSingletonBehaviour<AssassinGameManager>.Instance.FindMissionsForGame(CurrentGame.GameInviteCode);
		if( missions.Count > 0 ) 
		{
			TargetDossierScreen Dossier = (TargetDossierScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("TargetDossier", true);
			Dossier.SetMission(missions[0]);
		}
	}
}
