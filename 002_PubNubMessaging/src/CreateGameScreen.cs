using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
[UseUxInspector]
public class CreateGameScreen : LS_UIScreen
{
	//The game name label field
    [UxInspectInfo("The game name label field")]
    [SerializeField]
    public UIInput GameName;
	//The game status label field
    [UxInspectInfo("The game status label field")]
    [SerializeField]
    public UILabel GameStatus;

    [UxInspectInfo("Public Properties")]
    [SerializeField]
    public GameObject BottomPanel;

    [UxInspectInfo("Public Properties")]
    [SerializeField]
    public GameObject CreateButton;

    [UxInspectInfo("Public Properties")]
    [SerializeField]
    public GameObject BackButton;

    
    //The list of adjective
    [UxInspectInfo("The list of operation names slot1")]
    [SerializeField]
    public List<string> OperationName1 = new List<string>();
    //The list of nouns
    [UxInspectInfo("The list of operation names slot2")]
    [SerializeField]
    public List<string> OperationName2 = new List<string>();

    //The invite code of the game
    private string GameInviteCode;

    public override void Initialize()
    {
        //Initialize the base
        base.Initialize();
        //Set up some random game names
        if(OperationName1.Count != 0 && OperationName2.Count != 0)
        {
            // The int overload of Random.Range excludes the maximum, so with 5 names the index is
            // 0 to 4.
            int r1 = Random.Range(0, OperationName1.Count);
            int r2 = Random.Range(0, OperationName2.Count);
            GameName.value = string.Format("{0} {1}", OperationName1[r1], OperationName2[r2]);
        }
        else
        {
            // Used when either list is empty, since indexing an empty list would throw.
            GameName.value = "Rainbow Bridge";
        }
        
    }

    /**
     * ui Tween on animation
     */
    public override void TweenOn()
    {
        
        //Create Button animation
        Vector3 target = CreateButton.transform.localPosition;
        // The button starts transparent and 30 units to the right. It slides back to the saved
        // position while fading in, and both tweens share the 0.4s delay so they move together.
        CreateButton.GetComponent<UIWidget>().alpha = 0;
        CreateButton.transform.localPosition = new Vector3(CreateButton.transform.localPosition.x + 30f, CreateButton.transform.localPosition.y, CreateButton.transform.localPosition.z);
        HOTween.To(CreateButton.transform, 0.2f, new TweenParms().Prop("localPosition", target).Ease(EaseType.EaseOutQuart).Delay(0.4f));
        HOTween.To(CreateButton.GetComponent<UIWidget>(), 0.2f, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseOutBounce).Delay(0.4f));
        
        //Bottom Panel Animation
        BottomPanel.transform.localScale = new Vector3(1, 0, 1);
        // The panel grows from zero height starting 0.16s in, so it is under way before the button
        // tweens begin.
        HOTween.To(BottomPanel.transform, 0.2f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutQuart).Delay(0.16f));


        //Call base
        base.TweenOn();
    }

	//What to do when the back button is pressed
    public void BackButtonPressed()
    {
		//Quit this screen, go to the previous
        LS_UIManager.Instance.PopScreen();
    }

	//Do we have our session?
    public void LoggedInResult(int StatusCode, WWW www, MiteNiaManager.MiteNiaResult result, System.Object UserData)
    {
        // Without a session, creating would only come back here through another login
        if(result != MiteNiaManager.MiteNiaResult.Success)
        {
            GameStatus.text = "ERROR CONNECTING";
            GameStatus.color = Color.red;
            return;
        }
        //Create the game
        AssassinGameManager.Instance.CreateGame(GameName.value, (int)GameEventTypes.GAME_TYPE_KILLORBEKILLED, this.CreateGameResult,null);
    }

	//Handle the result of joining a game
    public void JoinGameResult(int StatusCode, WWW www, MiteNiaManager.MiteNiaResult result, System.Object UserData)
    {
		//If we're good, move on to the game queue
        if(result == MiteNiaManager.MiteNiaResult.Success)
        {
			//Goto the game queue
            MiteNiaGame CurrentGame = AssassinGameManager.Instance.FindGameBeingPlayed(GameInviteCode);
            // Status 550 goes to the game queue; any other status opens the game info screen for
            // the same game.
            if(CurrentGame.GameStatus == (int)GameEventTypes.GAME_STATUS_NEW)
            {
                GameQueueScreen thisScreen = (GameQueueScreen)LS_UIManager.Instance.PopAndPushScreen("GameQueue");
                Debug.Log("Setting game invite code to " + GameInviteCode);
                thisScreen.SetGameID(GameInviteCode);
            }
            else
            {
                GameInfoScreen nextScreen = (GameInfoScreen)LS_UIManager.Instance.PopAndPushScreen("GameInfo");
                nextScreen.SetGame(CurrentGame);
            }
            
        }
        else
        {
			//Error in this case
            GameStatus.text = "ERROR CONNECTING";
            GameStatus.color = Color.red;
            Debug.Log("Error is " + www.error);
            Debug.Log("Result text is " + www.text);
        }
    }

	//Handle the result of creating a game
    public void CreateGameResult(int StatusCode, WWW www, MiteNiaManager.MiteNiaResult result, System.Object UserData)
    {
        Debug.Log("We got a result of " + result);

        //If we're good, move on to the game queue
        if(result == MiteNiaManager.MiteNiaResult.Success)
        {
			//Being joining the game
            MiteNiaCreateGameResponse response = new MiteNiaCreateGameResponse();
            // If the body does not decode, the flow stops here with no join attempt and no change
            // to the status label.
            if (UxMiniJSONDecorator.DecorateObjectFromJSON(www.text, response) == false)
            {
                return;
            }
            // Kept in a field so JoinGameResult can look the game up by this code.
            GameInviteCode = response.game_code;
			
			//Tell user
            GameStatus.text = "JOINING GAME";
            GameStatus.color = Color.white;
			
			//Request join game message
            AssassinGameManager.Instance.JoinGame(GameInviteCode,JoinGameResult,null);

        }
        else
        if(result == MiteNiaManager.MiteNiaResult.InvalidToken)
        {
			//Log us in
            MiteNiaManager.Instance.MiteniaGetSessionToken(this.LoggedInResult,null);
        }
        else
        {
            //error in this case
            GameStatus.text = "ERROR CONNECTING";
            GameStatus.color = Color.red;
        }
    }

	//Delete the previous games
    public void PreviousGamesCallback(bool DeleteAll)
    {
        // Only a yes answer acts. It quits every game and then reruns the full create path,
        // including the one-game check.
        if(DeleteAll)
        {
            AssassinGameManager.Instance.QuitAllGames();
            this.CreateGamePressed();
        }
    }

	//Create the game button pressed
    public void CreateGamePressed()
    {
		//See if we already have a game going
        int GameCount = 0;
        // Counts games with status 550 or 551 and skips null slots. Any such game blocks creation
        // until the player agrees to quit.
        foreach(MiteNiaGame game in AssassinGameManager.GamesBeingPlayed)
        {
            if(game != null)
            {
                if(game.GameStatus == (int)GameEventTypes.GAME_STATUS_NEW || game.GameStatus == (int)GameEventTypes.GAME_STATUS_ACTIVE)
                {
                    ++GameCount;
                }
            }
        }
		
        if(GameCount > 0)
        {
			//Only one game at a time
            LS_UIManager.Instance.PopupYesNo("Only 1 game at a time is allowed. Quit previous game?", this.PreviousGamesCallback);
        }
        else
        {
			//Anywyas, move on
			GameStatus.text = "CREATING GAME...";
			GameStatus.color = Color.white;
			
			
			//If we're not logged in, do it now
			if(!MiteNiaManager.Instance.HasAccessToken())
			{
				// LoggedInResult creates the game once signed in, so both branches end in
				// CreateGameResult. An InvalidToken result there also comes back through this login.
				Debug.Log("We should be logging in ");
				MiteNiaManager.Instance.MiteniaGetSessionToken(this.LoggedInResult,null);
			}
			else
			{
                Debug.Log("Calling out to create game");
				AssassinGameManager.Instance.CreateGame(GameName.value, (int)GameEventTypes.GAME_TYPE_KILLORBEKILLED, this.CreateGameResult,null);
			}
			
        }
        
    }
}
