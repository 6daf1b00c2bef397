/*
 * Shows an alert with either a single dismiss button or a yes/no pair, chosen by whether a yes/no
 * callback is set when Initialize runs. On opening it also writes a byte value to a Bluetooth
 * characteristic. Each button handler pops this screen from the UI manager's stack and then calls
 * the matching callback if one is set, passing true for yes and false for no.
 */
using UnityEngine;

[UseUxInspector]
public class AlertScreen : LS_UIScreen {
	
	//--------------------------------
	// Exposed Properties
	//--------------------------------
	[UxInspectInfo( "The alert label field" )]
    [UnityEngine.SerializeField] public UILabel AlertText;
    [UxInspectInfo( "The function to call when yes or no selected, set at runtime when this is opened" )] 
	public System.Action<bool> YesNoAction;
	[UxInspectInfo( "The function to call when dismissed, set at runtime when this is opened" )] 
	public System.Action DismissAction;
    [UxInspectInfo( "The sprite to dismiss" )] public UIButton DismissButton;
    [UxInspectInfo( "The sprite to dismiss" )] public UIButton NoButton;
    [UxInspectInfo( "The sprite to dismiss" )] public UIButton YesButton;

	
	// Use this for initialization
	public override void Initialize () {
		base.Initialize();
		
		// The layout is chosen only here, so YesNoAction must be assigned before Initialize runs.
		// When a callback is set, SetButtonType is not called, so the yes/no layout depends on the
		// buttons' existing active state.
		if( YesNoAction == null )
		{
			//set button only, since only ok button is used
			SetButtonType( true );
		}
		
		//turn on led
		byte[] Val = new byte[] { 2, 0,0,0,0 };

		BluetoothManager.SetCharacteristic(MiteNiaManager.LyteStripConnectionID, MiteNiaManager.MiteNiaServiceID, 
															MiteNiaManager.MiteNiaFeedbackID, Val );
		
	}
	
	/// <summary>
	/// True shows only DismissButton, and false shows only Yes and No. Any button left unassigned
	/// is skipped.
	/// </summary>
	public void SetButtonType( bool OKOnly )
	{
		if( OKOnly )
		{
			if( NoButton != null){
				NoButton.gameObject.SetActive(false);
			}
			
			if( YesButton != null){
				YesButton.gameObject.SetActive(false);
			}
			
			if( DismissButton != null){
				DismissButton.gameObject.SetActive(true);
			}
		}
		else
		{
			if( NoButton != null){
				NoButton.gameObject.SetActive(true);
			}
			
			if( YesButton != null){
				YesButton.gameObject.SetActive(true);
			}
			
			if( DismissButton != null){
				DismissButton.gameObject.SetActive(false);
			}
			
			
		}
	}
	
	public void DismissButtonPressed()
	{
		// The screen is popped before the callback runs, so a callback that pushes or pops screens
		// works on a stack that no longer holds this alert.
		UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
		
		//do callback function if it was passed
		if( DismissAction != null)
		{
			DismissAction();
		}
	}
	
	public void YesButtonPressed()
	{
		UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
		//do callback function if it was passed
		if( YesNoAction != null)
		{
			YesNoAction(true);
		}
	}
	
	public void NoButtonPressed()
	{
		UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
		//do callback function if it was passed
		if( YesNoAction != null)
		{
			YesNoAction(false);
		}
	}
	
}
