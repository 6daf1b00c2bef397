/*
 * Shows one of two objects, depending on whether the configured kind of device is connected. It
 * refreshes whenever the manager reports a connection status change. The listener is registered in
 * Initialize, so neither object is set until the first change event arrives.
 */
using UnityEngine;

[UseUxInspector]
[InitializationDependency( typeof( MiteNiaManager ) )]
public class LS_UIConnectionStatus : UxBehaviour {
	
	//--------------------------------
	// Exposed Properties
	//--------------------------------

	public enum DeviceType {
		Lyter,			//Lyter device
		LyteStrip,			//Lyte strip device
	}
	
	[UnityEngine.SerializeField][UxInspectInfo( "This is the type of device status that this thing signals" )] public DeviceType TypeOfDevice = DeviceType.Lyter;
    [UnityEngine.SerializeField][UxInspectInfo( "This is the connected object" )] public GameObject ConnectedObject;
    [UnityEngine.SerializeField][UxInspectInfo( "This is the not connected object" )] public GameObject NotConnectedObject;

	
	//--------------------------------
	// Initialize this element
	//--------------------------------
	public override void Initialize() {
		
		base.Initialize();
    	// The listener is added here and never removed.
    	UxSingletonBehaviour<MiteNiaManager>.Instance.AddConnectStatusListener(StatusChanged);
		
	}
	
	/// <summary>
	/// Both parameters are ignored. The state is read from the manager's static connection IDs,
	/// where any value above zero counts as connected. So an event for any device refreshes every
	/// indicator instance.
	/// </summary>
	private void StatusChanged( string DeviceAddress, bool IsConnected)
	{
		if( TypeOfDevice == DeviceType.Lyter )
		{
			if( MiteNiaManager.LyterConnectionID > 0 )
			{
				ConnectedObject.SetActive(true);
				NotConnectedObject.SetActive(false);
			}
			else
			{
				ConnectedObject.SetActive(false);
				NotConnectedObject.SetActive(true);
			}
		}
		else if ( TypeOfDevice == DeviceType.LyteStrip )
		{
			if( MiteNiaManager.LyteStripConnectionID > 0 )
			{
				ConnectedObject.SetActive(true);
				NotConnectedObject.SetActive(false);
			}
			else
			{
				ConnectedObject.SetActive(false);
				NotConnectedObject.SetActive(true);
			}
		}
	}
	
}
