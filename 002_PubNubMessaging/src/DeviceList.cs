using System;
using UnityEngine;
using System.Collections.Generic;

[UseUxInspector]
[InitializationDependency(typeof(MiteNiaManager))]
public class DeviceList : LS_UIScreen 
{
	//Object we will be adding devices to
    [UxInspectInfo("The object we will add devices to")]
    [SerializeField]
    public GameObject DeviceListContainer;

    //The table to attach devices to
    [UxInspectInfo("The scroll view to resize to")]
    [SerializeField]
    public GameObject DeviceListScrollView;

    //The prototype for devices
    [UxInspectInfo("The prefab for an object")]
    [SerializeField]
    public GameObject DeviceItemPrefab;

    //The Lyter name
    [UxInspectInfo("The Lyter name")]
    [SerializeField]
    public GameObject LyterNameLabel;

    //The LyteStrip name
    [UxInspectInfo("The LyteStrip name")]
    [SerializeField]
    public GameObject LyteStripNameLabel;

    //The disconnect button for the lyter
    [UxInspectInfo("The Lyter disconnect button")]
    [SerializeField]
    public GameObject LyterDisconnectButton;

    //The lystrip 
    [UxInspectInfo("The LyteStrip disconnect button")]
    [SerializeField]
    public GameObject LyteStripDisconnectButton;

	//List of devices
    Dictionary<string,GameObject> DeviceListByAddress = new Dictionary<string,GameObject>();
    Dictionary<int, string> DeviceAddressByInstanceID = new Dictionary<int, string>();
	
	//Is the device scanner on
    bool IsScanning = false;
	
	//Is the device list screen initialized
    bool IsScrollViewInitialized = false;

	//Set the lyter name
    public void SetLyterName(string Name)
    {
        UILabel nameLabel = LyterNameLabel.GetComponent<UILabel>();
        nameLabel.text = "Lyter: " + Name;
    }

	//Set the lystrip name
    public void SetLyteStripName(string Name)
    {
        UILabel nameLabel = LyteStripNameLabel.GetComponent<UILabel>();

        nameLabel.text = "LyteStrip: " + Name;
    }

	//What to do if we disconnect lyter
    public void DisconnectLyter()
    {
        if(MiteNiaManager.LyterConnectionID != -1)
        {
            BluetoothManager.DisconnectFromDevice(MiteNiaManager.LyterConnectionID);
            MiteNiaManager.LyterConnectionID = -1;
            MiteNiaManager.LyterAddress = string.Empty;
        }
    }

	//What to do if we disconnect from LyteStrip
    public void DisconnectLyteStrip()
    {
        if(MiteNiaManager.LyteStripConnectionID != -1)
        {
            BluetoothManager.DisconnectFromDevice(MiteNiaManager.LyteStripConnectionID);
            MiteNiaManager.LyteStripConnectionID = -1;
            MiteNiaManager.LyteStripAddress = string.Empty;
        }
    }
    
	//What to do when we find a device, recieve here
    public void FoundDevice(string Address, bool ForceAdd = false)
    {
        Debug.Log("Got a device found notification!");
        //If it's already our lyter or our strip
        if((string.Compare(MiteNiaManager.LyterAddress,Address,false) == 0 && MiteNiaManager.LyterConnectionID != -1) ||
            (string.Compare(MiteNiaManager.LyteStripAddress,Address,false) == 0 && MiteNiaManager.LyteStripConnectionID != -1))
            return;	
		
		//Ignore our player hardware
        int DeviceIndex = BluetoothManager.GetDeviceIndex(Address);
		if(BluetoothManager.GetDeviceServiceAvailable(DeviceIndex, MiteNiaManager.MiteNiaProximityServiceID))
        {
			// If this device has our Proximity service, it is the player hardware and not the lyter
			// Ignore it
            return;
        }
        
		//If we don't know him, throw him in
        Debug.Log("Adding device with address " + Address);
        Debug.Log("DeviceList.Contains=" + DeviceListByAddress.ContainsKey(Address));
        //If it's already in the list, skip it
        if(!DeviceListByAddress.ContainsKey(Address) || ForceAdd)
        {
            //Add it
            Debug.Log("Adding device " + Address);
            GameObject newDevice = NGUITools.AddChild(DeviceListContainer, DeviceItemPrefab);

            //Make sure we're always the size of the frame
            UIWidget widget = newDevice.GetComponent<UIWidget>();

            widget.leftAnchor.target = DeviceListScrollView.transform;
            widget.leftAnchor.absolute = 0;
            widget.rightAnchor.target = DeviceListScrollView.transform;
            widget.rightAnchor.absolute = 0;

            widget.ResetAnchors();
            widget.UpdateAnchors();

			//Label to assign the name to
            UILabel DeviceName = newDevice.GetComponentInChildren<UILabel>();

			//Add it to the list
            if(!DeviceListByAddress.ContainsKey(Address))DeviceListByAddress.Add(Address, newDevice);
            if(!DeviceAddressByInstanceID.ContainsKey(newDevice.GetInstanceID()))DeviceAddressByInstanceID.Add(newDevice.GetInstanceID(), Address);

			//Set address
            DeviceEntry entry = newDevice.GetComponent<DeviceEntry>();

			//If we know his name, set it
            if(DeviceIndex != -1)
            {
                DeviceName.text = BluetoothManager.GetDeviceName(DeviceIndex);
            }
            else
            {
				//If we don't, then just go with the address
                DeviceName.text = "Device " + Address;
            }

            entry.DeviceIndex = DeviceIndex;
            entry.DeviceAddress = Address;
            entry.deviceList = this;

            UITable table = DeviceListContainer.GetComponent<UITable>();
            
            table.repositionNow = true;
            table.Reposition();

            if(IsScrollViewInitialized == false)
            {
                UIScrollView scrollview = DeviceListScrollView.GetComponent<UIScrollView>();

                //Try the resize shit
                scrollview.UpdateScrollbars(true);
                scrollview.ResetPosition();
                scrollview.OnScrollBar();
                IsScrollViewInitialized = true;
                table.repositionNow = true;
                table.Reposition();
            }
        }
    }

    //Back button pressed
    public void BackButtonPressed()
    {
		//Unsubscribe to events
        MiteNiaManager.Instance.RemoveConnectStatusListener(DeviceConnected);
        BluetoothManager.RemoveDeviceDiscoveredListener(FoundDevice);
        LS_UIManager.Instance.PopScreen();
        AssassinGameManager.Instance.AutoScan = true;

    }

	//What to do when a device is connected
    //Need the next one
    public void DeviceConnected(string DeviceAddress, bool IsConnected)
    {
        bool RemoveEntry = false;
        Debug.Log("Got device connection callback in list " + DeviceAddress + " " + IsConnected);


        //If it's connected, add it to our UI
        if(string.Compare(DeviceAddress,MiteNiaManager.LyterAddress,System.StringComparison.OrdinalIgnoreCase) == 0)
        {
            if (IsConnected && MiteNiaManager.LyterConnectionID >= 0)
            {
                RemoveEntry = true;
                Debug.Log("Connecting lyter");
                SetLyterName(BluetoothManager.GetDeviceName(BluetoothManager.GetDeviceIndex(MiteNiaManager.LyterAddress)));
                LyterDisconnectButton.SetActive(true);
            }
            else
            {
                SetLyterName("Disconnected");
                LyterDisconnectButton.SetActive(false);
                RemoveEntry = true;
            }
        }
        else
        if(string.Compare(DeviceAddress,MiteNiaManager.LyteStripAddress,System.StringComparison.OrdinalIgnoreCase) == 0)
        {

            if (IsConnected && MiteNiaManager.LyteStripConnectionID >= 0)
            {
                Debug.Log("Connecting lytestrip");
                RemoveEntry = true;
                SetLyteStripName(BluetoothManager.GetDeviceName(BluetoothManager.GetDeviceIndex(MiteNiaManager.LyteStripAddress)));
                LyteStripDisconnectButton.SetActive(true);
            }
            else
            {
                SetLyteStripName("Disconnected");
                LyteStripDisconnectButton.SetActive(false);
                RemoveEntry = true;
            }
        }

        if(RemoveEntry == true)
        {
            DeviceEntry[] children = DeviceListContainer.GetComponentsInChildren<DeviceEntry>();

            foreach(DeviceEntry child in children)
            {
                Debug.Log("This is item " + child.DeviceAddress);
                if(string.Compare(child.DeviceAddress, DeviceAddress, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
					Debug.Log("We are removing a device");
                    DeviceListByAddress.Remove(child.DeviceAddress);
                    DeviceAddressByInstanceID.Remove(child.gameObject.GetInstanceID());
                    int DeviceIndex = BluetoothManager.GetDeviceIndex(child.DeviceAddress);
                    Debug.Log("Device name is " + BluetoothManager.GetDeviceName(DeviceIndex));
                    NGUITools.Destroy(child.gameObject);

                    //Need to reposition the device
                    UITable table = DeviceListContainer.GetComponent<UITable>();
                    

                    table.repositionNow = true;
                    table.Reposition();
                    break;
                }
            }
        }
        else
        {
            FoundDevice(DeviceAddress, false);
        }
    }
    public override void Initialize()
    {
        AssassinGameManager.Instance.AutoScan = false;
		Debug.Log("Watching for connect, disconnect and discovery notifications");
        MiteNiaManager.Instance.AddConnectStatusListener(DeviceConnected);
        BluetoothManager.AddDeviceDiscoveredListener(FoundDevice);

        IsScanning = MiteNiaManager.Instance.IsScanning();

        MiteNiaManager.Instance.EndDeviceScan();
        MiteNiaManager.Instance.StartDeviceScan(true);

		//Inactivate the disconnect buttons
        LyterDisconnectButton.SetActive(false);
        LyteStripDisconnectButton.SetActive(false);
		
		//If our lyter is here, show it
        if(MiteNiaManager.LyterConnectionID >= 0)
        {
			Debug.Log("Found lyter connected");
            if(BluetoothManager.GetDeviceIndex(MiteNiaManager.LyterAddress) == -1)
            {
                Debug.Log("Lyter Address is " + MiteNiaManager.LyterAddress);
            }
            else
            {
				Debug.Log("Setting lyter name");
                LyterDisconnectButton.SetActive(true);
                SetLyterName(BluetoothManager.GetDeviceName(BluetoothManager.GetDeviceIndex(MiteNiaManager.LyterAddress)));
            }
        }
        else
		{
			Debug.Log("No lyter to disconnect");
		}

        if(MiteNiaManager.LyteStripConnectionID >= 0)
        {
			Debug.Log("Found lytestrip connected");
            if(BluetoothManager.GetDeviceIndex(MiteNiaManager.LyteStripAddress) == -1)
            {
                Debug.Log("LyteStrip Address is " + MiteNiaManager.LyteStripAddress);
            }
            else
            {
				Debug.Log("Setting lytestrip name");
                SetLyteStripName(BluetoothManager.GetDeviceName(BluetoothManager.GetDeviceIndex(MiteNiaManager.LyteStripAddress)));
                LyteStripDisconnectButton.SetActive(true);
            }
        }
        else
		{
			Debug.Log("No lytestrip to disconnect");
		}
    }

	//Callback for deleting players cookie
    public void DeletePlayerInformationCallback(int resultCode, WWW www, MiteNiaManager.MiteNiaResult result, System.Object userData)
    {
		Debug.Log("Deleting all our session info");
        MiteNiaManager.SessionCookie = null;

		//Throw away the current player profile
		AssassinGameManager.PlayerProfile = new UserProfile();
        PlayerPrefs.SetString("MiteNiaSession", MiteNiaManager.SessionCookie);
        PlayerPrefs.Save();
    }
	//Delete all our player information
    public void DeletePlayerInformation()
    {
        Debug.Log("Making request");
        List<Tuple<string, string>> formfields = new List<Tuple<string, string>>();

        MiteNiaManager.Instance.MakeHTTPRequest(MiteNiaManager.HTTPRequestType.Post, MiteNiaManager.MiteNiaAssassinServer + "/users/reset_session", formfields, this.DeletePlayerInformationCallback, null, null);

#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass activityClass = new AndroidJavaClass("com.mitenia.assassin.MiteniaUnityActivity");
        activityClass.CallStatic("ResetCookies");
#endif



    }

    public void ScanQRCode()
    {
        //Go straight over to the qr code scanner
        MiteNiaManager.MiteNia_ScanQRCode();
    }
}
