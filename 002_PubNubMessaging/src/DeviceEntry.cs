/*
 * Lists one Bluetooth device and, when asked, makes it flash so the user can tell which device it
 * is; ConnectDevice passes its address to MiteNiaManager instead. IdentifyDevice starts the
 * coroutine only while isConnecting is false, and the coroutine clears that flag on both of its
 * exit paths. The coroutine reuses the stored Lyter or LyteStrip connection when the address
 * matches, otherwise opens a new one. It then waits for the link, writes the feedback value while
 * activation is on, and disconnects unless the ID matches either stored connection.
 */
using UnityEngine;
using System.Collections;

[UseUxInspector]
[InitializationDependency(typeof(MiteNiaManager))]
public class DeviceEntry : UxBehaviour 
{
    public string DeviceAddress;
    public int DeviceIndex;
    public DeviceList deviceList;
	private bool isConnecting=false;
    private IEnumerator IdentifyDeviceCoroutine()
    {
        int ConnectionID = 0;

        // The address match ignores case, and a stored connection ID counts only when it is above
        // zero.
        if(!(string.IsNullOrEmpty(DeviceAddress)) && string.Compare(DeviceAddress,MiteNiaManager.LyterAddress, System.StringComparison.OrdinalIgnoreCase) == 0 && MiteNiaManager.LyterConnectionID > 0)
        {
            //Lyter  was already connected
            ConnectionID = MiteNiaManager.LyterConnectionID;
            Debug.Log("Setting connection to lyter");
        }
        else
        if(!(string.IsNullOrEmpty(DeviceAddress)) && string.Compare(DeviceAddress,MiteNiaManager.LyteStripAddress, System.StringComparison.OrdinalIgnoreCase) == 0 && MiteNiaManager.LyteStripConnectionID > 0)
        {
            //Lyte strip as already connected
            ConnectionID = MiteNiaManager.LyteStripConnectionID;
            Debug.Log("Setting connection to lytestrip");
        }
        else
        {
            //Something else, try to connect
            ConnectionID = BluetoothManager.ConnectToDevice(DeviceIndex);
            Debug.Log("Setting connection to new device");
        }
        
        Debug.Log("Connection id is " + ConnectionID);
        // An ID of 0 ends the coroutine at once; clearing isConnecting first lets a later press
        // start it again.
        if(ConnectionID == 0)
        {
			isConnecting=false;
            yield break;
        }
        else
        {
            Debug.Log("Waiting for connection");
            // Polls once per frame until the address is no longer reported as connecting.
            while(BluetoothManager.IsConnecting(DeviceAddress))
            {
                yield return new WaitForEndOfFrame();
            }
            //Next, flash the lights        
            Debug.Log("Flashing colors");
            BluetoothManager.SetCharacteristic(ConnectionID,MiteNiaManager.MiteNiaServiceID,MiteNiaManager.MiteNiaActivationID,(byte)1);
            BluetoothManager.SetCharacteristic(ConnectionID,MiteNiaManager.MiteNiaServiceID,MiteNiaManager.MiteNiaFeedbackID,MiteNiaManager.MiteniaFeedback);
            // Activation stays at 1 for half a second before being set back to 0.
            yield return new WaitForSeconds(0.5f);
            BluetoothManager.SetCharacteristic(ConnectionID,MiteNiaManager.MiteNiaServiceID,MiteNiaManager.MiteNiaActivationID,(byte)0);
            
            //Disconnect from device since this is just a scan
            if(ConnectionID != MiteNiaManager.LyteStripConnectionID && ConnectionID != MiteNiaManager.LyterConnectionID)
            {
                //If we're not connecting to the lyte stuff, disconnect
                BluetoothManager.DisconnectFromDevice(ConnectionID);
            }
        }
		isConnecting=false;
    }
    public void IdentifyDevice()
    {
		
		// Presses made while an identify is running start no second coroutine.
		if(isConnecting == false){
			isConnecting=true;
        	StartCoroutine(IdentifyDeviceCoroutine());
		}
    }
    public void UpdatedCharacteristic(string CharacteristicID)
    {
        Debug.Log("Characteristic " + CharacteristicID + " Updated");
    }
    public void ConnectDevice()
    {
        MiteNiaManager.Instance.ConnectDevice(DeviceAddress);
    }
}
