/*
 * A waiting room for a game that has not started. It shows the game name, invite code, QR image,
 * player list, and a start button for the creator. SetGameID stores the code and, once the screen
 * is initialized, looks up the game, fills the labels, requests game info, subscribes to the game
 * event delegate, and starts the QR download. Each info response rebuilds the player rows, sets
 * the start button, and requests mission info. Whenever the cached game is found active, the
 * screen replaces itself with GameInfoScreen through PopAndPushScreen.
 */
using UnityEngine;
using System.Collections;

using Holoville.HOTween;
[UseUxInspector]
public class GameQueueScreen : LS_UIScreen 
{
	/// <summary>
	/// Kept so a code set before initialization can be replayed by Initialize.
	/// </summary>
	protected string CurrentGameCode;
	/// <summary>
	/// Looked up again after each response. Update does nothing while it is null.
	/// </summary>
	protected MiteNiaGame CurrentGame;
	
    [UxInspectInfo("Game Invite Code")]
    [SerializeField]
    public UILabel GameInviteCode;
	
    [UxInspectInfo("Game Invite Code")]
    [SerializeField]
    public UILabel GameIdNumber;
	
    [UxInspectInfo("Player entry")]
    [SerializeField]
    public GameObject PlayerItemPrefab;
	
    [UxInspectInfo("The object we will add players to")]
    [SerializeField]
    public GameObject PlayerListContainer;

    [UxInspectInfo("The scroll view to resize to")]
    [SerializeField]
    public GameObject PlayerListScrollView;

    [UxInspectInfo("The leave button")]
    [SerializeField]
    public UIButton LeaveButton;
	
    [UxInspectInfo("The start button")]
    [SerializeField]
    public UIButton StartButton;
	
    [UxInspectInfo("The QR Code texture")]
    [SerializeField]
    public UITexture QRCode;
	
    [UxInspectInfo("The QR Code zoomed")]
    [SerializeField]
    public UITexture QRCodeZoomed;
	
	/// <summary>
	/// Set by Initialize and by game events. Update clears it and then refetches.
	/// </summary>
	bool IsDirty;
	
	public override void TweenOn()
	{
		Debug.Log("Game Queue Screen: TweenOn");
		BackgroundAnimationController.CurrentInstance.TweenOffHeader();
		
		base.TweenOn();
	}
	
	public override void Initialize ()
	{
		base.Initialize ();
		IsDirty = true;
		// Starts with the zoomed code hidden and the list shown. Clearing the materials stops a
		// previous QR image from showing before the new one loads.
		QRCodeZoomed.gameObject.SetActive(false);
		PlayerListScrollView.SetActive(true);
		
		if( QRCode != null ) 
		{
			QRCode.mainTexture = null;
			QRCode.material = null;
			QRCodeZoomed.material = null;
		}
		
		SetGameID(CurrentGameCode);
	}
	
	public void SetGameID(string GameID)
	{
		CurrentGameCode = GameID;
		
		Debug.Log("We are in game id set of " + GameID);
		// Before initialization only the code is stored.
		if(HasBeenInitialized) 
		{
			CurrentGame = UxSingletonBehaviour<AssassinGameManager>.Instance.FindGameBeingPlayed (GameID);
			
			if( CurrentGame == null ) 
			{
				Debug.Log("Unable to find game!");
				return;
			}
			
			GameInviteCode.text = CurrentGame.GameName.ToUpper();
			
			GameIdNumber.text = CurrentGameCode;
			
			// A game that is already active skips the queue, and the info screen replaces this
			// one. The rest of this method still runs after the swap.
			if( CurrentGame.GameStatus == (int)GameEventTypes.GAME_STATUS_ACTIVE)
			{
				Debug.Log("The game is active! We need to be at dossier2");
				GameInfoScreen InfoScreen = (GameInfoScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PopAndPushScreen("GameInfo");
				InfoScreen.SetGame(CurrentGame);
			}
			
			UxSingletonBehaviour<AssassinGameManager>.Instance.GetGameInfo (CurrentGame.GameInviteCode, GameInfoUpdated);
			// Removing before adding keeps a single subscription across repeated calls.
			AssassinGameManager.gameEventDelegate -= GameStatusChanged;
			AssassinGameManager.gameEventDelegate += GameStatusChanged;
			
			if( ! string.IsNullOrEmpty(CurrentGame.GameInviteCodeURL) ) 			
			{
				StartCoroutine(LoadImage(CurrentGame.GameInviteCodeURL));
			}
		}
	}
	
	public void EnableZoomedQRCode()
	{
		PlayerListScrollView.SetActive(false);
		QRCodeZoomed.gameObject.SetActive(true);

		// The zoomed code starts at 60% scale and tweens to full size over 0.2 seconds with an
		// overshooting ease.
		QRCodeZoomed.gameObject.transform.localScale = Vector3.one * 0.6f;
		
		HOTween.To(QRCodeZoomed.gameObject.transform, 0.2f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));	
	}
	
	public void DismissZoomedQRCode()
	{
		PlayerListScrollView.SetActive(true);
		QRCodeZoomed.gameObject.SetActive(false);
	}

	public IEnumerator LoadImage(string imageUrl)
	{
		if( QRCode == null || QRCodeZoomed == null ) 
		{
			yield return null;
		}
	    if (imageUrl == null)
		{
			QRCode.material.mainTexture = null;
			QRCodeZoomed.material.mainTexture = null;
			yield return null;
		}
	
		Debug.Log("image URL is " + imageUrl);
		WWW loader = new WWW(imageUrl);
	    // Yielding the WWW resumes the coroutine once the download has finished.
	    yield return loader;
	
	    Texture2D texture = loader.texture;
	
		// find the shader and assign it to the material
		Shader shader = Shader.Find("Unlit/Transparent Colored");
	
		if ( shader != null )
		{
			Debug.Log ("Setting textre!");
			Debug.Log("Texture is " + (texture == null));
			
			// The materials of an earlier load are released before new ones replace them.
			if( QRCode.material != null ) Destroy(QRCode.material);
			if( QRCodeZoomed.material != null ) Destroy(QRCodeZoomed.material);
			
			// Each widget gets its own material holding the same texture, so the next load can
			// destroy each material separately.
			Material material = new Material( shader);
			material.mainTexture = texture;

			QRCode.material = material;
			
			material = new Material( shader);
			material.mainTexture = texture;
			
			QRCodeZoomed.material = material;
			
			// A white tint leaves the texture's colors as loaded.
			QRCode.color = Color.white;
			QRCodeZoomed.color = Color.white;
			
			
		}
	}

	
	public void GameStatusChanged() 
	{
		Debug.Log("Game status has changed, will be updating stuff");
		IsDirty = true;
	}
	
	/// <summary>
	/// Besides refetching when dirty, this switches to the info screen on every frame the cached
	/// game has status 551. Nothing happens until the game is found.
	/// </summary>
	public void Update()
	{
		if( CurrentGame == null ) 
		{
			return;
		}
		
		if( IsDirty ) 
		{
			IsDirty = false;
			
			Debug.Log("Game status has changed, we are going to get our game info again");
			UxSingletonBehaviour<AssassinGameManager>.Instance.GetGameInfo (CurrentGame.GameInviteCode, GameInfoUpdated);
			
		}
		
		if(CurrentGame.GameStatus == (int)GameEventTypes.GAME_STATUS_ACTIVE)
		{
			Debug.Log("The game is active! We need to be at dossier3");
			GameInfoScreen InfoScreen = (GameInfoScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PopAndPushScreen("GameInfo");
			InfoScreen.SetGame(CurrentGame);
		}
	}
	
	public void _MissionInfoUpdated()
	{
		// Shared by the mission-info and game-start callbacks. It reads the game fresh and swaps
		// to the info screen if the game is active.
		CurrentGame = UxSingletonBehaviour<AssassinGameManager>.Instance.FindGameBeingPlayed (CurrentGameCode);
		
		if( CurrentGame == null ) 
		{
			return;
		}
		
		Debug.Log("The mission info was updated with status " + CurrentGame.GameStatus);
		if(CurrentGame.GameStatus == (int)GameEventTypes.GAME_STATUS_ACTIVE)
		{
			Debug.Log("The game is active! We need to be at dossier1");

			GameInfoScreen InfoScreen = (GameInfoScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PopAndPushScreen("GameInfo");
			InfoScreen.SetGame(CurrentGame);
		}
	}
	
	public void MissionInfoUpdated(int ResultCode, WWW www, MiteNiaManager.MiteNiaResult result, object UserData)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// response that arrives after the screen is gone returns here.
		if( this == null || this.gameObject == null ) 
		{
			return;
		}
		
		_MissionInfoUpdated();
	}
	
	public void GameInfoUpdated(int ResultCode, WWW www, MiteNiaManager.MiteNiaResult result, object UserData)
	{
		if( this == null || this.gameObject == null ) 
		{
			return;
		}
		
		// The game is read again from the manager rather than from the response.
		CurrentGame = UxSingletonBehaviour<AssassinGameManager>.Instance.FindGameBeingPlayed (CurrentGameCode);
			
			
		Debug.Log("Got a response with result " + result);
		if(result == MiteNiaManager.MiteNiaResult.Success)
		{
			if(PlayerListContainer == null || PlayerListContainer.transform == null) 
			{
				return;
			}
			// Children are detached before Destroy, which Unity defers, so the old rows leave the
			// container immediately.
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
					// A row is added for every entry, including null ones. The row for a null
					// player is left unfilled.
					GameObject PlayerListElement = NGUITools.AddChild(PlayerListContainer, PlayerItemPrefab);
					
					if( CurrentGame.Players[i] == null ) 
					{
						continue;
					}
					
					UIWidget anchorWidget = PlayerListElement.GetComponent<UIWidget>();
					
					if( anchorWidget == null ) {
						continue;
					}
					
					if( PlayerListScrollView == null ) {
						continue;
					}
					
					
					// Stretches the row to the scroll view's width with zero offset on both sides.
					anchorWidget.leftAnchor.target = PlayerListScrollView.transform;
					anchorWidget.leftAnchor.absolute = 0;
					anchorWidget.rightAnchor.target = PlayerListScrollView.transform;
					anchorWidget.rightAnchor.absolute = 0;
					anchorWidget.ResetAnchors();
					anchorWidget.UpdateAnchors();

					var player = PlayerListElement.GetComponent<PlayerInfoEntry>();
					
					player.SetPlayer(CurrentGame.Players[i], i);
					Debug.Log ("Adding player with alias " + CurrentGame.Players[i].Alias);
				}
			}
		
			Debug.Log ("We are done update the labels");
			
			UITable myTable = PlayerListContainer.GetComponent<UITable>();
	        myTable.repositionNow = true;
	        myTable.Reposition();
	
	      
	        UIScrollView myScroll = PlayerListScrollView.GetComponent<UIScrollView>();
	
	        myScroll.UpdateScrollbars(true);
	        myScroll.ResetPosition();
	
	        // secret function to update our scroll view
	        myScroll.OnScrollBar();
	
	        // need to do this twice for some reason
	        myTable.Reposition();
			      
		}
		Debug.Log ("Checking for start button");
		
		// The start button is shown only when the game exists, is not of the kill-or-be-killed
		// type, a profile is loaded, and the local user created the game.
		if( CurrentGame != null && CurrentGame.GameType != (int)GameEventTypes.GAME_TYPE_KILLORBEKILLED  && AssassinGameManager.PlayerProfile != null && CurrentGame.CreatorID == AssassinGameManager.PlayerProfile.UserID)
		{
			StartButton.gameObject.SetActive(true);
		}
		else
		{
			StartButton.gameObject.SetActive(false);
		}
		
		Debug.Log ("Process mission info");
		
		// Requests mission info after every game info response. Its callback may switch to the
		// info screen.
		UxSingletonBehaviour<AssassinGameManager>.Instance.GetPlayerMissionInfo (MissionInfoUpdated);
		
	}
	
	/// <summary>
	/// The game event delegate is static, so it is released however the screen is left.
	/// </summary>
	public override void Shutdown()
	{
		base.Shutdown();
		AssassinGameManager.gameEventDelegate -= GameStatusChanged;
	}
	
	public void LeaveButtonPressed()
	{
		// Leaving a kill-or-be-killed game also ends it, with no callback.
		AssassinGameManager.gameEventDelegate -= GameStatusChanged;
		
		if(CurrentGame != null && CurrentGame.GameType == (int)GameEventTypes.GAME_TYPE_KILLORBEKILLED)
		{
			UxSingletonBehaviour<AssassinGameManager>.Instance.EndGame(CurrentGame.GameInviteCode, null);
		}
		
		UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
	}
	
	public void GameStarted (int StatusCode, WWW www, MiteNiaManager.MiteNiaResult result, object UserData)
	{
		Debug.Log("Got game start, we should now get our target too!");
		
		// The start result is not checked. The game is looked up again and the screen swaps if the
		// game is active.
		_MissionInfoUpdated();
	}
	
	public void StartButtonPressed()
	{
		UxSingletonBehaviour<AssassinGameManager>.Instance.StartGame (CurrentGameCode, GameStarted);
	}
}
