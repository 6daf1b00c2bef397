/*
 * A list row for one game. It keeps the game, shows the game's name and a status line, and on
 * ViewGame opens a screen for it: the queue screen, keyed by invite code, for games still at the
 * new status, or the info screen, given the whole game, for any other status. InitializeWithGame
 * may run before Initialize. In that case it only stores the game, and Initialize applies it once
 * the row is marked initialized.
 */
using UnityEngine;
using System.Diagnostics;

using Debug = UnityEngine.Debug;


[UseUxInspector]
[InitializationDependency(typeof(MiteNiaManager))]
public class GameEntry : UxBehaviour 
{
	/// <summary>
	/// Set by InitializeWithGame. ViewGame reads it directly.
	/// </summary>
	public MiteNiaGame currentGame;
	/// <summary>
	/// GameList.AddGame sets this to the list that created the row.
	/// </summary>
	public GameList gameList;
	
    [UxInspectInfo("The info button")]
    [SerializeField]
    public UIButton InfoButton;
	
    [UxInspectInfo("The name label")]
    [SerializeField]
    public UILabel NameText;
	
    [UxInspectInfo("The info button")]
    [SerializeField]
    public UILabel DetailsText;
	
	public void ViewGame()
	{
		if( currentGame.GameStatus == (int)GameEventTypes.GAME_STATUS_NEW) 
		{
			GameQueueScreen QueueScreen = (GameQueueScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("GameQueue", true);
			QueueScreen.SetGameID(currentGame.GameInviteCode);
		}
		else
		{
			GameInfoScreen InfoScreen = (GameInfoScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("GameInfo", true);
			InfoScreen.SetGame(currentGame);
		}
	}
	
	public override void Initialize ()
	{
		base.Initialize ();
		// The flag is set before replaying the stored game, so InitializeWithGame fills the labels
		// now rather than only storing it.
		HasBeenInitialized = true;
		InitializeWithGame(currentGame);
	}
	
	public void InitializeWithGame(MiteNiaGame game)
	{
		currentGame = game;
		if( currentGame != null && HasBeenInitialized)
		{
			if( NameText != null ) 
			{
				NameText.text = currentGame.GameName;
			}
			
			if( DetailsText != null ) 
			{
				if( game.GameStatus != (int)GameEventTypes.GAME_STATUS_ENDED ) 
				{
					// Counts players who are not eliminated. For example, 5 players with 2
					// eliminated gives "... - 3 players left", where the first value is the raw
					// numeric game status.
					int numberOfPlayers = 0;
					foreach (MiteNiaPlayer player in currentGame.Players) 
					{
						if( player.Status != (int)GameEventTypes.PLAYER_STATUS_ELIMINATED)
						{
							numberOfPlayers++;
						}
					}
					
					DetailsText.text = string.Format("{0} - {1} players left", currentGame.GameStatus, numberOfPlayers);
				}
				else
				{
					// The first active player found is reported as the winner. With none active,
					// the label reads just "Ended".
					var WinnerName = string.Empty;
					foreach (var player in currentGame.Players) 
					{
						if(player.Status == (int)GameEventTypes.PLAYER_STATUS_ACTIVE) 
						{
							WinnerName = player.Alias;
							break;
						}
					}
					
					if( !string.IsNullOrEmpty(WinnerName) ) 
					{
						DetailsText.text = string.Format("Ended - {0} was the winner", WinnerName);
					} 
					else 
					{
						DetailsText.text = "Ended";
					}
				}
			}
		}
	}
}
