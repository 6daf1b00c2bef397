/*
 * Joins a game by invite code through a chain of server calls: JoinGamePressed either asks whether
 * to quit other open games or starts the chain. The chain signs in if there is no access token,
 * then fetches game info, then joins, with each result callback starting the next request. The
 * last callback chooses the next screen from the joined game's status. Any failure stops the chain
 * and shows its reason in GameStatus.
 */
using UnityEngine;
using Holoville.HOTween;

[UseUxInspector]
public class JoinGameScreen : LS_UIScreen {
	[UxInspectInfo( "The game invite label field" )]
    [UnityEngine.SerializeField] public UIInput GameInviteCode;
    
	[UxInspectInfo( "The game status label field" )]
    [UnityEngine.SerializeField] public UILabel GameStatus;
	
	
	// Use this for initialization
	public override void Initialize () {
		base.Initialize();
	}


	public void BackButtonPressed()
	{
		UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
	}
	
	/// <summary>
	/// Result of PerformUserSignIn. On success the chain goes on with the same invite code.
	/// Otherwise the chain ends with a connection error message. UserData is not read.
	/// </summary>
	public void SignInDelegate( int StatusCode, WWW www, MiteNiaManager.MiteNiaResult result, object UserData )
	{
		//if player has signed in, get game info
		if( result == MiteNiaManager.MiteNiaResult.Success )
		{
			UxSingletonBehaviour<AssassinGameManager>.Instance.GetGameInfo(GameInviteCode.value, 
																				GameInfoResult,null);
		}
		else
		{
			Debug.Log("result is " + result  + " statuscode " + StatusCode + " www.text=" + www.text + " www.errors=" + www.error);
		
			GameStatus.text = "Error connecting to server...";
		}
	}
	
	public void GameInfoResult( int StatusCode, WWW www, MiteNiaManager.MiteNiaResult result, object UserData )
	{
		//if valid game invite code, join the game
		if( result == MiteNiaManager.MiteNiaResult.Success )
		{
			// A join request is sent only when the invite code lookup succeeds. JoinGameResult
			// handles the reply.
			UxSingletonBehaviour<AssassinGameManager>.Instance.JoinGame(GameInviteCode.value,
							JoinGameResult,null);
		}
		else if( result == MiteNiaManager.MiteNiaResult.InvalidToken )
		{
		
			// InvalidToken covers two cases, told apart by the HTTP status: 401 is shown as a
			// login failure, and any other status as an unknown game ID.
			if( StatusCode == 401)
			{
				GameStatus.text = "Login Failed";
			}
			else
			{
				GameStatus.text = "Invalid game ID";
			}
			
		}
		else
		{
			GameStatus.text = "Error connecting to server...";
		}
	}
	
	public void JoinGameResult( int StatusCode, WWW www, MiteNiaManager.MiteNiaResult result, object UserData )
	{
		//if the game was joined, show the queue or the game info
		if( result == MiteNiaManager.MiteNiaResult.Success )
		{
			// JoinedGame is used without a null check, so the joined game must already be findable by
			// its invite code.
			MiteNiaGame JoinedGame = UxSingletonBehaviour<AssassinGameManager>.Instance.FindGameBeingPlayed(GameInviteCode.value);
			
			// A game still in NEW status goes to the queue screen with its invite code. Any other
			// status opens the game details screen for that game.
			if( JoinedGame.GameStatus == (int)GameEventTypes.GAME_STATUS_NEW )
			{
				GameQueueScreen GameQueue = (GameQueueScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PopAndPushScreen("GameQueue");
				Debug.Log("Setting game invite code to " + GameInviteCode.value);
				GameQueue.SetGameID(GameInviteCode.value);
			}
			else
			{
				GameInfoScreen Info = (GameInfoScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PopAndPushScreen("GameInfo");
				Info.SetGame(JoinedGame);
				
			}
			
		}
		else if( result == MiteNiaManager.MiteNiaResult.InvalidToken )
		{
		
			if( StatusCode == 401)
			{
				GameStatus.text = "Login Failed";
			}
			else
			{
				GameStatus.text = "Invalid game ID";
			}
			
		}
		else
		{
			GameStatus.text = "Error connecting to server...";
		}
	}
	
	public void PreviousGamesCallback( bool DeleteAll )
	{
		// Answering no leaves the current games alone and does nothing more. Answering yes quits
		// all games and calls JoinGamePressed again, which counts the games again.
		if( DeleteAll )
		{
			UxSingletonBehaviour<AssassinGameManager>.Instance.QuitAllGames();
			JoinGamePressed();
		}
	}
	
	public void ScanCodePressed()
	{
		MiteNiaManager.MiteNia_ScanQRCode();
	}
	
	public void JoinGamePressed()
	{
		int GamesCnt = 0;
		// Counts other games that are NEW or ACTIVE, skipping null entries. A game whose invite
		// code matches the typed one is not counted, so rejoining that game raises no prompt.
		// Example: one ACTIVE game with code A and the user types A, so the count is 0 and the
		// join goes ahead.
		foreach (MiteNiaGame game in AssassinGameManager.GamesBeingPlayed )
		{
			if( (game != null) && (string.Compare(game.GameInviteCode,GameInviteCode.value)!=0) )
			{
				if( (game.GameStatus == (int)GameEventTypes.GAME_STATUS_NEW) ||
					(game.GameStatus == (int)GameEventTypes.GAME_STATUS_ACTIVE) )
				{
					GamesCnt++;
				}
			}
		}
		
		//if you are already in a game, make sure you want to quit that game..
		if( GamesCnt > 0 )
		{
			UxSingletonBehaviour<LS_UIManager>.Instance.PopupYesNo("Only 1 game at a time is allowed. Quit previous game?",
				PreviousGamesCallback);
		}
		else
		{
			GameStatus.text = "Joining game...";
			// With no access token, the user is signed in first and SignInDelegate fetches the
			// game info. Otherwise the fetch starts directly.
			if( UxSingletonBehaviour<MiteNiaManager>.Instance.HasAccessToken() == false )
			{
				//signin the user, then get the game info
				UxSingletonBehaviour<AssassinGameManager>.Instance.PerformUserSignIn(SignInDelegate,null);
			}
			else
			{
				UxSingletonBehaviour<AssassinGameManager>.Instance.GetGameInfo(GameInviteCode.value, 
																					GameInfoResult,null);	
			}
		}
	}
}
