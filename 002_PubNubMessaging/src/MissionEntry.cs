using UnityEngine;

[UseUxInspector]
[InitializationDependency( typeof( MiteNiaManager ) )]
public class MissionEntry : UxBehaviour {

	//--------------------------------
	// Exposed Properties
	//--------------------------------
    [UnityEngine.SerializeField] [UxInspectInfo( "The info button" )] public UIButton InfoButton;
	/// <summary>
	/// Public so it can be set before Initialize; InitializeWithMission overwrites it.
	/// </summary>
	public MiteNiaMission currentMission;
	public MissionList missionList;
    [UxInspectInfo( "The name label" )] [UnityEngine.SerializeField] public UILabel NameText;
    [UnityEngine.SerializeField] [UxInspectInfo( "The info button" )] public UILabel DetailsText;
	
	public void ViewMission() {
		TargetDossierScreen screen = (TargetDossierScreen)UxSingletonBehaviour<LS_UIManager>.Instance.PushScreen("TargetDossier", true);
		screen.SetMission(currentMission);
	}

	//--------------------------------
	// Initialize this element
	//--------------------------------
	public override void Initialize() {
		base.Initialize();
		
		InitializeWithMission(currentMission);
	}
	
	
	/// <summary>
	/// Labels are filled only after initialization; an earlier call just stores the mission for
	/// Initialize to apply.
	/// </summary>
	public void InitializeWithMission( MiteNiaMission mission )
	{
		currentMission = mission;
		if( (currentMission != null) && (HasBeenInitialized) )
		{
			if( NameText != null)
			{
				NameText.text = currentMission.Target.Alias;
			}
			if( DetailsText != null)
			{
				System.TimeSpan span = TimeHelper.SecondsFromNow(currentMission.MissionEndTime);	
				DetailsText.text = TimeHelper.ConvertTimeSpanToString(span);	
				//if less than 1 second, then make the color red
				if( (span.TotalHours > 0) ||
					(span.TotalMinutes > 0) ||
					(span.TotalSeconds > 0) )
				{
					DetailsText.color = Color.white;
				}
				else
				{
					DetailsText.color = Color.red;
				}
			}
		
		}
	}
	
	/// <summary>
	/// Runs every frame once both the details label and a mission are set.
	/// </summary>
	public void Update()
	{
	
		//--------------------------------
		// Update Seconds Remaining
		//--------------------------------
		if(DetailsText != null && currentMission != null) {
				
			System.TimeSpan span = TimeHelper.SecondsFromNow(currentMission.MissionEndTime);	
			string NewText = TimeHelper.ConvertTimeSpanToString(span);
	
			Color NewColor;
			//if less than 1 second, then make the color red
			if( (span.TotalHours > 0) ||
				(span.TotalMinutes > 0) ||
				(span.TotalSeconds > 0) )
			{
				NewColor = Color.white;
			}
			else
			{
				NewColor = Color.red;
			}
			//only change the text if it is different..since string comparison can
			//be expensive every frame
			if( (NewColor != DetailsText.color) || 
				( string.Compare(NewText,DetailsText.text) != 0) )
			{
				DetailsText.color = NewColor;
				DetailsText.text = NewText;
			}			
		}
	
	}

}
