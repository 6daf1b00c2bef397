/*
 * Keeps the native Bluetooth layer and its listeners in step by polling. Each frame, Update
 * compares the device list and each device's connection ID with what it last reported, and raises
 * an event only on a change. The lists it compares against are static and shared by every
 * instance. Socket calls go the other way: a call to the activity returns at once, and the result
 * comes back later as one of the message methods at the end, which set IsListenSocketEnabled or
 * invoke the socket listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps the native Bluetooth LE layer (UxBluetooth) and the activity's Bluetooth socket that feeds a
/// HUD. Device discovery and connection changes are raised from Update by watching what the native
/// layer reports; socket events arrive from the activity as messages to this object.
/// </summary>
[UseUxInspector]
public class BluetoothManager : UxBehaviour
{
    /// <summary>
    /// Update passes false for ForceAdd.
    /// </summary>
    public delegate void DeviceDiscoveredDelegate(string DeviceAddress, bool ForceAdd);
    public delegate void ConnectionStatusChangedDelegate(string DeviceAddress, bool Connected);
    public delegate void SocketDelegate(string SocketID);

    /// <summary>
    /// Static, so listeners stay registered across instances and scene loads until removed.
    /// </summary>
    private static DeviceDiscoveredDelegate DeviceDiscovered = null;
    private static ConnectionStatusChangedDelegate ConnectionStatusChanged = null;
    private static SocketDelegate IncomingConnection = null;
    private static SocketDelegate IncomingData = null;
    private static SocketDelegate ClosedSocket = null;

    /// <summary>
    /// Changed only by the activity's messages, never by the calls that ask for the socket.
    /// </summary>
    private static bool IsListenSocketEnabled = false;

    /// <summary>
    /// Addresses already reported as discovered in this scan, and the connection state last
    /// reported for each.
    /// </summary>
    private static List<string> ReportedDevices = new List<string>();
    /// <summary>
    /// A missing address reads as false through TryGetValue, so a device that has never been
    /// connected raises no event until it connects.
    /// </summary>
    private static Dictionary<string, bool> ReportedConnections = new Dictionary<string, bool>();

    public override void Initialize()
    {
        base.Initialize();
        // The native layer is set up before the listen socket is requested.
        UxBluetooth.UxBluetooth_Initialize();
        // A HUD device listens for its phone from start-up; elsewhere the activity ignores this.
        EnableBluetoothListenSocket("MiteniaHUD", AssassinGameManager.AssassinHUD_UUID);
    }

    public void Update()
    {
        // An address is reported once per scan; only StartDeviceScan clears the list, so a device
        // that drops out of range and returns in the same scan is not reported again.
        int DeviceCount = GetDeviceCount();
        for (int DeviceIndex = 0; DeviceIndex < DeviceCount; ++DeviceIndex)
        {
            string DeviceAddress = GetDeviceAddress(DeviceIndex);
            if (!ReportedDevices.Contains(DeviceAddress))
            {
                ReportedDevices.Add(DeviceAddress);
                if (DeviceDiscovered != null)
                {
                    DeviceDiscovered(DeviceAddress, false);
                }
            }
        }

        // Iterates over a copy, so a listener that calls StartDeviceScan and clears
        // ReportedDevices does not break the loop.
        foreach (string DeviceAddress in ReportedDevices.ToArray())
        {
            // Any ID above 0 counts as connected; the -1 for no connection reads as disconnected.
            bool IsConnected = GetConnectionIDFromAddress(DeviceAddress) > 0;
            bool WasConnected;
            ReportedConnections.TryGetValue(DeviceAddress, out WasConnected);
            // Example: a device first seen with ID 3 gives true against the stored false, so the
            // state is stored and the listeners get true; the next frame it is still 3, so nothing
            // is raised.
            if (IsConnected != WasConnected)
            {
                ReportedConnections[DeviceAddress] = IsConnected;
                if (ConnectionStatusChanged != null)
                {
                    ConnectionStatusChanged(DeviceAddress, IsConnected);
                }
            }
        }
    }

    public static void AddDeviceDiscoveredListener(DeviceDiscoveredDelegate Listener)
    {
        // Removing first means a listener added twice is still invoked only once per event.
        DeviceDiscovered -= Listener;
        DeviceDiscovered += Listener;
    }

    public static void RemoveDeviceDiscoveredListener(DeviceDiscoveredDelegate Listener)
    {
        DeviceDiscovered -= Listener;
    }

    public static void AddConnectionStatusChangedListener(ConnectionStatusChangedDelegate Listener)
    {
        ConnectionStatusChanged -= Listener;
        ConnectionStatusChanged += Listener;
    }

    public static bool HasBluetoothService()
    {
        return UxBluetooth.UxBluetooth_HasBluetoothService();
    }

    public static bool HasBluetoothLE()
    {
        return UxBluetooth.UxBluetooth_HasBluetoothService();
    }

    public static bool EnableBluetooth()
    {
        return UxBluetooth.UxBluetooth_EnableBluetooth();
    }

    public static void AddRequiredFeature(string UUID)
    {
        UxBluetooth.UxBluetooth_AddRequiredFeature(UUID);
    }

    /// <summary>
    /// A new scan reports every device in range again to the discovery listeners.
    /// </summary>
    public static void StartDeviceScan()
    {
        // ReportedConnections is kept, so a device that is rediscovered while still connected
        // raises no second connection event.
        ReportedDevices.Clear();
        UxBluetooth.UxBluetooth_StartDeviceScan();
    }

    public static void EndDeviceScan()
    {
        UxBluetooth.UxBluetooth_EndDeviceScan();
    }

    public static int GetDeviceCount()
    {
        return UxBluetooth.UxBluetooth_GetDeviceCount();
    }

    public static string GetDeviceName(int DeviceIndex)
    {
        return UxBluetooth.UxBluetooth_GetDeviceName(DeviceIndex);
    }

    public static string GetDeviceAddress(int DeviceIndex)
    {
        return UxBluetooth.UxBluetooth_GetDeviceAddress(DeviceIndex);
    }

    public static int GetDeviceIndex(string DeviceAddress)
    {
        return UxBluetooth.UxBluetooth_GetDeviceIndex(DeviceAddress);
    }

    public static bool GetDeviceServiceAvailable(int DeviceIndex, string ServiceID)
    {
        return UxBluetooth.UxBluetooth_GetDeviceServiceAvailable(DeviceIndex, ServiceID);
    }

    public static bool IsConnecting(string DeviceAddress)
    {
        return UxBluetooth.UxBluetooth_IsConnecting(DeviceAddress);
    }

    /// <summary>
    /// Returns the new connection's ID, or 0 when none could be made.
    /// </summary>
    public static int ConnectToDevice(int DeviceIndex)
    {
        return UxBluetooth.UxBluetooth_ConnectToDevice(DeviceIndex);
    }

    public static int GetConnectedDeviceIndex(int ConnectionID)
    {
        return UxBluetooth.UxBluetooth_GetConnectedDeviceIndex(ConnectionID);
    }

    /// <summary>
    /// The ID of a finished connection to that address, or -1.
    /// </summary>
    public static int GetConnectionIDFromAddress(string DeviceAddress)
    {
        return UxBluetooth.UxBluetooth_GetConnectionIDFromAddress(DeviceAddress);
    }

    public static bool DisconnectFromDevice(int ConnectionID)
    {
        return UxBluetooth.UxBluetooth_DisconnectFromDevice(ConnectionID);
    }

    public static bool SetCharacteristic(int ConnectionID, string ServiceID, string CharacteristicID, byte Value)
    {
        return UxBluetooth.UxBluetooth_SetCharacteristicAsByte(ConnectionID, ServiceID, CharacteristicID, Value);
    }

    public static bool SetCharacteristic(int ConnectionID, string ServiceID, string CharacteristicID, byte[] Value)
    {
        // The array's length goes to the native call with it; a null array throws here instead.
        return UxBluetooth.UxBluetooth_SetCharacteristicAsByteArray(ConnectionID, ServiceID, CharacteristicID, Value, Value.Length);
    }

    public static int GetCharacteristicAsShort(int ConnectionID, string ServiceID, string CharacteristicID)
    {
        return UxBluetooth.UxBluetooth_GetCharacteristicAsShort(ConnectionID, ServiceID, CharacteristicID);
    }

    /// <summary>
    /// Asks the device for the characteristic's value; the answer is in place the next frame.
    /// </summary>
    public static IEnumerator UpdateAndWaitCharacteristic(int ConnectionID, string ServiceID, string CharacteristicID)
    {
        UxBluetooth.UxBluetooth_UpdateCharacteristic(ConnectionID, ServiceID, CharacteristicID);
        // The iterator body runs only when the caller drives it, for example through
        // StartCoroutine; calling the method without iterating the result sends no request.
        yield return null;
    }

    /// <summary>
    /// True while the listen socket for the HUD link is up.
    /// </summary>
    public static bool IsInitialized()
    {
        return IsListenSocketEnabled;
    }

    public static void EnableBluetoothListenSocket(string Name, string UUID)
    {
        // Returns before the socket exists; IsInitialized becomes true only when the activity
        // answers with BluetoothListenSocketEnabled.
        MiteNiaManager.JavaObj.Call("EnableBluetoothListenSocket", Name, UUID);
    }

    public static void DisableBluetoothListenSocket()
    {
        MiteNiaManager.JavaObj.Call("DisableBluetoothListenSocket");
    }

    public static void EnableSocketRead(string SocketID)
    {
        // The activity then sends BluetoothSocketData for this socket when data is ready to read.
        MiteNiaManager.JavaObj.Call("EnableSocketRead", SocketID);
    }

    public static byte[] ReadSocketData(string SocketID)
    {
        // Call with a byte array type parameter returns the Java method's result as a managed
        // array.
        return MiteNiaManager.JavaObj.Call<byte[]>("ReadSocketData", SocketID);
    }

    public static void AddIncomingConnectionListener(SocketDelegate Listener)
    {
        IncomingConnection -= Listener;
        IncomingConnection += Listener;
    }

    public static void AddIncomingDataListener(SocketDelegate Listener)
    {
        IncomingData -= Listener;
        IncomingData += Listener;
    }

    public static void AddClosedSocketListener(SocketDelegate Listener)
    {
        ClosedSocket -= Listener;
        ClosedSocket += Listener;
    }

    // Messages from the activity (UnitySendMessage).

    public void BluetoothListenSocketEnabled(string Name)
    {
        // The socket's name is not kept; only the enabled state is stored.
        IsListenSocketEnabled = true;
    }

    public void BluetoothListenSocketDisabled(string Unused)
    {
        IsListenSocketEnabled = false;
    }

    public void BluetoothSocketConnected(string SocketID)
    {
        if (IncomingConnection != null)
        {
            // The listener receives only the socket ID; it calls EnableSocketRead or
            // ReadSocketData with that ID to use the socket.
            IncomingConnection(SocketID);
        }
    }

    public void BluetoothSocketData(string SocketID)
    {
        if (IncomingData != null)
        {
            IncomingData(SocketID);
        }
    }

    public void BluetoothSocketClosed(string SocketID)
    {
        if (ClosedSocket != null)
        {
            // A closed socket's ID is passed to listeners, which drop any state they keep for it.
            ClosedSocket(SocketID);
        }
    }
}
