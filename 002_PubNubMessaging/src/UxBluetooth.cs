/*
 * Declares static bindings to native Bluetooth Low Energy functions linked into the app's own
 * binary. These bindings let C# scan for and connect to devices, read, write and subscribe to
 * characteristics, publish its own services and answer incoming requests. The class holds no
 * state: native code keeps it, and calls refer to it by a scan-list device index, an integer
 * connection ID or a request GUID string. Each signature must match its native declaration
 * exactly.
 */
#pragma warning disable 0618			
using System;
using UnityEngine;
using System.Runtime.InteropServices;

#pragma warning restore 0618				

#pragma warning restore 0414

/// <summary>
/// Marked internal, so only code in this assembly can call these bindings.
/// </summary>
internal class UxBluetooth
{	
	/// <summary>
	/// The "__Internal" library name makes the runtime look up each function in the executable
	/// itself, as needed for statically linked plugins such as on iOS, rather than in a separate
	/// dynamic library.
	/// </summary>
	[DllImport("__Internal")]
	public static extern void UxBluetooth_Initialize();
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_HasBluetoothService();
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_EnableBluetooth();
	[DllImport("__Internal")]
	public static extern void UxBluetooth_AddRequiredFeature(string UUID);
	[DllImport("__Internal")]
	public static extern void UxBluetooth_RemoveRequiredFeature(string UUID);
	[DllImport("__Internal")]
	public static extern void UxBluetooth_ClearRequiredFeatures();
	[DllImport("__Internal")]
	public static extern void UxBluetooth_StartDeviceScan();
	[DllImport("__Internal")]
	public static extern void UxBluetooth_EndDeviceScan();
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_IsScanning();
	[DllImport("__Internal")]
	public static extern int UxBluetooth_GetDeviceCount();
	[DllImport("__Internal")]
	public static extern String UxBluetooth_GetDeviceName(int DeviceIndex);
	[DllImport("__Internal")]
	public static extern void UxBluetooth_DiscoverDeviceServices(int DeviceIndex);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_DeviceServicesAvailable(int DeviceIndex);
	[DllImport("__Internal")]
	public static extern int UxBluetooth_GetDeviceRSSI(int DeviceIndex);
	[DllImport("__Internal")]
	public static extern string UxBluetooth_GetDeviceAddress(int DeviceIndex);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_GetDeviceServiceAvailable(int DeviceIndex, string ServiceAddress);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_GetDeviceCharacteristicAvailable(int DeviceIndex, string ServiceAddress, string CharID);
	/// <summary>
	/// Turns a device address into the scan-list index that the index-based calls expect.
	/// </summary>
	[DllImport("__Internal")]
	public static extern int UxBluetooth_GetDeviceIndex(string DeviceAddress);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_IsConnecting(string DeviceAddress);
	[DllImport("__Internal")]
	public static extern int UxBluetooth_ConnectToDevice(int DeviceIndex);
	[DllImport("__Internal")]
	public static extern int UxBluetooth_ConnectToDeviceByAddress(string DeviceAddress);
	/// <summary>
	/// Maps a connection ID back to a scan-list device index.
	/// </summary>
	[DllImport("__Internal")]
	public static extern int UxBluetooth_GetConnectedDeviceIndex(int ConnectionID);
	[DllImport("__Internal")]
	public static extern int UxBluetooth_GetConnectionIDFromAddress(string DeviceAddress);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_DisconnectFromDevice(int ConnectionID);
	/// <summary>
	/// The Set calls differ only in payload width: 32-bit, raw bytes, 8-bit and 16-bit.
	/// </summary>
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_SetCharacteristic(int ConnectionID, String ServiceID, String CharacteristicID, UInt32 sendData);
	/// <summary>
	/// The array and its length are passed separately, so length must not exceed sendData.Length or
	/// native code reads past the buffer.
	/// </summary>
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_SetCharacteristicAsByteArray(int ConnectionID, String ServiceID, String CharacteristicID, byte[] sendData, int length);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_SetCharacteristicAsByte(int ConnectionID, String ServiceID, String CharacteristicID, byte sendData);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_SetCharacteristicAsShort(int ConnectionID, String ServiceID, String CharacteristicID, UInt16 sendData);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_UpdateCharacteristic(int ConnectionID, String ServiceID, String CharacteristicID);
	/// <summary>
	/// Data comes back through dataPtr as an unmanaged pointer, which must be copied into a managed
	/// array, for example with Marshal.Copy, before C# can read it.
	/// </summary>
	[DllImport("__Internal")]
	public static extern int UxBluetooth_GetCharacteristicAsByteArray(int ConnectionID, String ServiceID, String CharacteristicID, out IntPtr dataPtr);
	[DllImport("__Internal")]
	public static extern byte UxBluetooth_GetCharacteristicAsByte(int ConnectionID, String ServiceID, String CharacteristicID);
	[DllImport("__Internal")]
	public static extern short UxBluetooth_GetCharacteristicAsShort(int ConnectionID, String ServiceID, String CharacteristicID);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_AddCharacteristicListener(int ConnectionID, String ServiceID, String CharacteristicID);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_RemoveCharacteristicListener(int ConnectionID, String ServiceID, String CharacteristicID);	
	/// <summary>
	/// From here the calls serve the other role, where this device offers services and
	/// characteristics for others to read, write and subscribe to.
	/// </summary>
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_AddListeningService(string serviceUUID, bool IsPrimary);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_RemoveListeningService(string serviceUUID);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_AddListeningCharacteristic(string serviceUUID, string charUUID, bool Readable, bool Writable, bool Notifiable);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_RemoveListeningCharacteristic(string serviceUUID, string charUUID);
	[DllImport("__Internal")]
	public static extern void UxBluetooth_InitializeBLEListener();	
	/// <summary>
	/// A RequestGUID string names one incoming request and ties together reading its
	/// characteristic, offset and data and sending the response.
	/// </summary>
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_RespondToWriteRequest(string RequestGUID);
	[DllImport("__Internal")]
	public static extern bool UxBluetooth_RespondToReadRequest(string RequestGUID, byte[] sendData, int length);
	[DllImport("__Internal")]
	public static extern string UxBluetooth_GetRequestCharacteristic(string RequestGUID);
	[DllImport("__Internal")]
	public static extern UInt32 UxBluetooth_GetRequestOffset(string RequestGUID);
	/// <summary>
	/// As with characteristic reads, data arrives as an unmanaged pointer that must be copied
	/// before use.
	/// </summary>
	[DllImport("__Internal")]
	public static extern int UxBluetooth_GetRequestData(string RequestGUID, out IntPtr dataPtr);
}
