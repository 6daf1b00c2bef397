using UnityEngine;
using System.Collections;

[UseUxInspector]
[InitializationDependency( typeof( MiteNiaManager ) )]
public class MissionList : LS_UIScreen {
	
	//--------------------------------
	// Exposed Properties
	//--------------------------------
	
    [UnityEngine.SerializeField][UxInspectInfo( "The object we will add missions to" )] public GameObject MissionListContainer;
    [UnityEngine.SerializeField][UxInspectInfo( "The scroll view to resize to" )] public GameObject MissionListScrollView;
    [UnityEngine.SerializeField] [UxInspectInfo( "The prefab for an object" )] public GameObject MissionItemPrefab;

    /// <summary>
    /// Hides the shared header while this list is shown; CurrentInstance must be set.
    /// </summary>
    public override void TweenOn()
    {
        base.TweenOn();

        BackgroundAnimationController.CurrentInstance.TweenOffHeader();
    }

    //When clicking back button, just go back to previous screen
    public void BackButtonPressed()
    {
      UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
    }

    /// <summary>
    /// The rebuild only starts when focus arrives on an active object, since coroutines cannot
    /// start on inactive objects.
    /// </summary>
    public override void SetScreenFocus(bool Focus)
    {
      base.SetScreenFocus(Focus);
      Debug.Log("We are now focused, and setactive is " + gameObject.activeSelf);
      if (Focus == true)
      {
        if (gameObject.activeSelf == true)
        {
          StartCoroutine(AddMissionsWithDelay());
        }
      }
    }
	
	//When we're here, we only want to see active missions
	public void AddMission(MiteNiaMission mission) {
	
		// Stretching left and right to offset 0 makes the row match the scroll view width exactly.
		GameObject row = NGUITools.AddChild(MissionListContainer,MissionItemPrefab);
		UIWidget widget = row.GetComponent<UIWidget>();
		//Set the widget to bind to the size of the row
		widget.leftAnchor.target = MissionListScrollView.transform;
		widget.leftAnchor.absolute = 0;
		widget.rightAnchor.target = MissionListScrollView.transform;
		widget.rightAnchor.absolute = 0;
		// Anchors must be reset after changing targets, then updated so the size applies before
		// the table lays out.
		widget.ResetAnchors();
		widget.UpdateAnchors();
		
		//Text in this row will be the user's alias
		UILabel label = row.GetComponentInChildren<UILabel>();
	
		//Update the UI with the mission data
		MissionEntry missionEntry = row.GetComponent<MissionEntry>();
	
		label.text = mission.Target.Alias;
		missionEntry.missionList = this;
		missionEntry.InitializeWithMission(mission);
		
	}
	
	/// <summary>
	/// Waits two frames so the list layout has settled, then rebuilds every row from the current
	/// mission list.
	/// </summary>
	public IEnumerator AddMissionsWithDelay()
	{
      yield return new WaitForEndOfFrame();
      yield return new WaitForEndOfFrame();

		UIScrollView scroll = MissionListScrollView.GetComponent<UIScrollView>();
		UITable table = MissionListContainer.GetComponent<UITable>();
		
		table.repositionNow = true;
		
		table.Reposition();
		scroll.UpdateScrollbars(true);
		scroll.ResetPosition();		
		
		//get rid of existing mission entries
		for( int i = MissionListContainer.gameObject.transform.childCount - 1; i >= 0; i-- )
		{
			GameObject currentChild = MissionListContainer.gameObject.transform.GetChild(i).gameObject;
			// Detached first so the table no longer counts the row in this frame; the destroy
			// itself may happen later.
			currentChild.transform.parent = null;
			
			NGUITools.Destroy(currentChild);
		}
		
		//add all the missions
		for( int i = 0; i < AssassinGameManager.Missions.Count; i++ )
		{
			//only add missions if they are not you
			if( AssassinGameManager.Missions[i].Target.UserID != AssassinGameManager.PlayerProfile.UserID)
			{
				AddMission(AssassinGameManager.Missions[i]);
			}
		}
		
		// The table and scroll view are laid out again after the rows change, so scrolling fits
		// the new content.
		table.repositionNow = true;
		
		table.Reposition();
		scroll.UpdateScrollbars(true);
		scroll.ResetPosition();		
		scroll.OnScrollBar();
		table.Reposition();
	}
	//--------------------------------
	// Initialize this element
	//--------------------------------
	public override void Initialize() {
	}
	
}
