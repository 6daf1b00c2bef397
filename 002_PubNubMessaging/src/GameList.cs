/*
 * A screen listing the games the player is in. Initialize starts a coroutine that waits two
 * end-of-frame points, lays out the table, and adds one GameEntry row per element of
 * AssassinGameManager.GamesBeingPlayed through AddGame. The coroutine then lays out the table and
 * scroll view again. AddGame creates a row from the prefab, stretches it to the scroll view's
 * width, links it to this list, hands it the game, and repositions the table.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

[UseUxInspector]
[InitializationDependency(typeof(MiteNiaManager))]	
public class GameList : LS_UIScreen 
{
	
    [UxInspectInfo("The object we will add games to")]
    [SerializeField]
    public GameObject GameListContainer;
	
    [UxInspectInfo("The scroll view to resize to")]
    [SerializeField]
    public GameObject GameListScrollView;
	
    [UxInspectInfo("The prefab for an object")]
    [SerializeField]
    public GameObject GameItemPrefab;

	public void BackButtonPressed()
	{
		UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
	}

	public void AddGame(MiteNiaGame game) 
	{
        // Adds a row on every call without checking for an existing row, so adding the same game
        // twice gives two rows.
        GameObject gameItem = NGUITools.AddChild(GameListContainer, GameItemPrefab);
		
        UIWidget anchorWidget = gameItem.GetComponent<UIWidget>();
        anchorWidget.leftAnchor.target = GameListScrollView.transform;
        anchorWidget.leftAnchor.absolute = 0;
        anchorWidget.rightAnchor.target = GameListScrollView.transform;
        anchorWidget.rightAnchor.absolute = 0;
        anchorWidget.ResetAnchors();
        anchorWidget.UpdateAnchors();

        // The prefab is expected to carry both a UIWidget and a GameEntry, since both are used
        // without a null check.
        GameEntry entry = gameItem.GetComponent<GameEntry>();
        entry.gameList = this;
        entry.InitializeWithGame(game);

        // refresh the table
        UITable gameListTable = GameListContainer.GetComponent<UITable>();
        // Setting repositionNow and calling Reposition lays out the new row in this frame.
        gameListTable.repositionNow = true;
        gameListTable.Reposition();
	}

	public IEnumerator AddGamesWithDelay() 
	{
		// do this to make sure things are ready
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

        UIScrollView scroll = GameListScrollView.GetComponent<UIScrollView>();
        UITable table = GameListContainer.GetComponent<UITable>();

        table.repositionNow = true;
        table.Reposition();
        
        scroll.UpdateScrollbars(true);
        scroll.ResetPosition();

        // Reads the static list once, at this point, so games added later appear only when the
        // screen is initialized again.
        for( int i = 0; i < AssassinGameManager.GamesBeingPlayed.Count; i++ ) 
        {
           AddGame(AssassinGameManager.GamesBeingPlayed[i]);
        }

        table.repositionNow = true;
        table.Reposition();

        scroll.UpdateScrollbars(true);
        scroll.ResetPosition();

        // secret function to update our scroll view
        scroll.OnScrollBar();

        // need to do this twice for reasons!
        table.Reposition();

        
	}

	public override void TweenOn ()
	{
		base.TweenOn();
		// Runs the base tween first, then hides the shared header for this screen.
		BackgroundAnimationController.CurrentInstance.TweenOffHeader();
	}
	
	public override void Initialize ()
	{
		// Rows are built by the coroutine rather than directly here.
		StartCoroutine(AddGamesWithDelay());
	}
}
