/*
 * Connects the app to Lyter and LyteStrip Bluetooth devices, sends HTTP requests and calls into
 * the Android activity. Request coroutines parse a status code and queue the caller's callback on
 * ActionPerformList, which Update drains one entry per frame. The overload taking a MiteNiaResult
 * callback passes replies through ProcessResponse first. The session token lives in SessionCookie
 * and the MiteNiaSession pref: HasAccessToken loads it, SetSessionToken stores it, a 401 clears
 * it, and each request sends it as a cookie. Device connections run from ConnectDevice through
 * DeviceConnectionChanged into ConnectDeviceCoroutine, which records the device and notifies
 * DeviceConnectStatus listeners.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

/// <summary>
/// Plain holders for server reply data; strings start empty and lists start allocated, so a fresh
/// instance has no null fields.
/// </summary>
internal class MiteNiaAccessTokenResponse
{
    public string access_token = string.Empty;
    public string token_type = string.Empty;
    public int expires_in = 0;
    public string refresh_token  = string.Empty;
    public string scope = string.Empty;
};

internal class MiteNiaCreateGameResponse
{
    public int application_id = 0;
    public string channel_name = string.Empty;
    public string created_at = string.Empty;
    public int creator_id = 0;
    public int game_type = 0;
    public int id = 0;
    public int status = 0;
    public string scope = string.Empty;
    public string game_code = string.Empty;
    public string game_code_url = string.Empty;
    public string name = string.Empty;
    public string updated_at = string.Empty;
    public string game_starttime = string.Empty;
    public string mission_starttime = string.Empty;
    public string game_endtime = string.Empty;
    public List<MiteNiaPropertyResponse> game_properties = new List<MiteNiaPropertyResponse>();
};

internal class MiteNiaJoinGameResponse
{
    public int id = 0;
    public int status = 0;
    public int user_id = 0;
    public string created_at = string.Empty;
    public string game_id = string.Empty;
    public string updated_at = string.Empty;
    public string auth_code = string.Empty;
    public string game_starttime = string.Empty;
    public string mission_starttime = string.Empty;
    public List<MiteNiaPropertyResponse> game_properties = new List<MiteNiaPropertyResponse>();
};

internal class MiteNiaPropertyResponse
{
    public string property_type = string.Empty;
    public string value = string.Empty;
};

internal class MiteNiaPlayerProfileResponse
{
    public int user_id = 0;
    public string alias = string.Empty;
    public string email = string.Empty;
    public string first_name = string.Empty;
    public string last_name = string.Empty;
    public string auth_key = string.Empty;
    public string image_url = string.Empty;
    public string channel_name = string.Empty;
};

internal class MiteNiaPlayerInfoResponse
{
    public int id = 0;
    public int status = 0;
    public int user_id = -1;
    public string alias = string.Empty;
    public string image_url = string.Empty;
    public int score = -1;
    public float distance = -1;
    public float bearing = 0;
    public List<MiteNiaPropertyResponse> player_properties = new List<MiteNiaPropertyResponse>();
};

internal class MiteNiaMissionInfoResponse
{
    public int id = 0;
    public string game_id = string.Empty;
    public int target_id = 0;
    public string target_alias = string.Empty;
    public string target_image = string.Empty;
    public float target_distance = -1;
    public float target_bearing = 0;
    public int status = 0;
    public string mission_starttime = string.Empty;
    public string mission_endtime = string.Empty;
};

internal class MiteNiaGameInfoResponse
{
    public int id = 0;
    public int application_id = 0;
    public int creator_id = 0;
    public int status = 0;
    public int game_type = 0;
    public string game_code = string.Empty;
    public string game_code_url = string.Empty;
    public string channel_name = string.Empty;
    public string name = string.Empty;
    public string game_starttime = string.Empty;
    public string mission_starttime = string.Empty;
    public string game_endtime = string.Empty;
    public List<MiteNiaPlayerInfoResponse> players = new List<MiteNiaPlayerInfoResponse>();
    public List<MiteNiaPropertyResponse> game_properties = new List<MiteNiaPropertyResponse>();
};

[UseUxInspector]
[InitializationDependency(typeof(BluetoothManager))]
public class MiteNiaManager : UxSingletonBehaviour<MiteNiaManager>
{
    [UxInspectInfo("Game/Client ID")]
    [SerializeField]
    public string MiteNiaGameID = string.Empty;

    /// <summary>
    /// Asks the Java activity for the server address on every read, with no caching, and appends
    /// "/2"; the login URL in MiteniaGetSessionToken is built from it.
    /// </summary>
    public static string MiteNiaAssassinServer
    {
        get
        {
            return JavaClass.CallStatic<string>("GetMiteniaServerAddress") + "/2";
        }
    }

    /// <summary>
    /// Bluetooth UUID strings handed to BluetoothManager: StartDeviceScan requires the service ID,
    /// and ConnectDeviceCoroutine reads the capabilities characteristic under it.
    /// </summary>
    public static string MiteNiaServiceID = "E873B858-A5BA-4F85-9E7E-E762972A496E";
    public static string MiteNiaCapabilitiesID = "D4237AE9-0D0F-43AF-A441-247A3D60C322";
    public static string MiteNiaActivationID = "AB6B1851-B4C6-4FB6-8565-4ED2F1DEB98C";
    public static string MiteNiaPlayerActionID = "72BA34C3-D221-402A-AEB1-CDF660741D09";
    public static string MiteNiaActionID = "A6E6F01F-92E5-4EBA-B7D6-61AC79A222D6";
    public static string MiteNiaCommunicationID = "83A7A2F1-5397-4C17-AED9-EF08339FE6C1";
    public static string MiteNiaFeedbackID = "AAF6B943-0013-4A36-ACC8-D45D6ADF04CC";

    /// <summary>
    /// Scans also require this service, and a device offering it is not recorded as a Lyter or
    /// LyteStrip by ConnectDeviceCoroutine; instead any stored address equal to its own is cleared.
    /// </summary>
    public static string MiteNiaProximityServiceID = "E873B858-A5BA-4F85-9E7E-E762972A496F";
    public static string MiteNiaProximityUserIDPrefix = "0068BA54-5131-4AC1-ADDA-50EC";

    public static byte[] MiteniaFeedback = new byte[]
    {
        7, 0, 0, 0, 0
    };

    public enum HTTPRequestType
    {
        Get,
        Post,
        Delete
    }

    public delegate void DeviceConnectStatusDelegateType(string DeviceAddress, bool IsConnected);

    private bool _IsScanning = false;

    /// <summary>
    /// Work handed back for Update to run; Update dequeues at most one entry per frame, so five
    /// queued callbacks take five frames.
    /// </summary>
    public static Queue<Action> ActionPerformList = new Queue<Action>();

    /// <summary>
    /// Sent by HTTPRequestCoroutine as the _MiteNiaAssassin_session cookie whenever it is not null
    /// or empty; mirrored in the MiteNiaSession pref.
    /// </summary>
    public static string SessionCookie = null;

    /// <summary>
    /// Captured by MiteniaGetSessionToken and later handed to the profile check in SetSessionToken.
    /// </summary>
    private static Action<int, WWW, MiteNiaResult, object> SessionTokenCallback = null;
    private static object SessionTokenUserData = null;

    /// <summary>
    /// -1 means no device of that kind is connected; DeviceConnectionChanged resets it to -1 on
    /// disconnect while the stored address stays, so the device is still remembered.
    /// </summary>
    public static int LyterConnectionID = -1;
    private static string _LyterAddress = null;
    public static int LyteStripConnectionID = -1;
    private static string _LyteStripAddress = null;

    /// <summary>
    /// Outcome given to MiteNiaResult callbacks; ProcessResponse chooses it from the error text,
    /// status code and optional validator.
    /// </summary>
    public enum MiteNiaResult
    {
        Success,
        InvalidToken,
        UnableToConnect,
        InvalidResponse
    };

    public static void MiteNia_ScanQRCode()
    {
        Debug.Log("Calling the scan qr code function");
        JavaObj.Call("MiteNia_ScanQRCode");
    }

    /// <summary>
    /// Read from the LyterAddress pref on first access, then served from the static field; the
    /// setter writes through to the pref and saves at once, so a cleared address persists as empty
    /// across restarts.
    /// </summary>
    public static string LyterAddress
    {
        get
        {
            if (_LyterAddress == null)
            {
                _LyterAddress = PlayerPrefs.GetString("LyterAddress");
                if (_LyterAddress == null)
                {
                    _LyterAddress = string.Empty;
                }
            }
            return _LyterAddress;
        }
        set
        {
            _LyterAddress = value;
            PlayerPrefs.SetString("LyterAddress", _LyterAddress);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Same caching and write-through as LyterAddress, under the LyteStripAddress pref.
    /// </summary>
    public static string LyteStripAddress
    {
        get
        {
            if (_LyteStripAddress == null)
            {
                _LyteStripAddress = PlayerPrefs.GetString("LyteStripAddress");
                if (_LyteStripAddress == null)
                {
                    _LyteStripAddress = string.Empty;
                }
            }
            return _LyteStripAddress;
        }
        set
        {
            _LyteStripAddress = value;
            PlayerPrefs.SetString("LyteStripAddress", _LyteStripAddress);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Adds both the main and proximity service IDs as required features before scanning; with no
    /// Bluetooth service nothing happens, and if the user refuses to enable Bluetooth only a log
    /// line is written.
    /// </summary>
    public void StartDeviceScan(bool AllDevices = true)
    {
        if (BluetoothManager.HasBluetoothService())
        {
            if (BluetoothManager.EnableBluetooth())
            {
                BluetoothManager.AddRequiredFeature(MiteNiaServiceID);
                BluetoothManager.AddRequiredFeature(MiteNiaProximityServiceID);
                _IsScanning = true;
                BluetoothManager.StartDeviceScan();
            }
            else
            {
                Debug.Log("User Declined to enabled bluetooth");
            }
        }
    }
    
    /// <summary>
    /// Runs at most one queued action per frame, so callbacks from request coroutines execute here
    /// rather than inside the coroutine. A null entry is dropped but still uses that frame's turn.
    /// </summary>
    public void Update()
    {
        if (ActionPerformList.Count > 0)
        {
            Action ActionPerform = ActionPerformList.Dequeue();
            if (ActionPerform != null)
            {
                ActionPerform();
            }
        }
    }

    public void EndDeviceScan()
    {
        _IsScanning = false;
        BluetoothManager.EndDeviceScan();
    }

    public bool IsScanning()
    {
        return _IsScanning;
    }

    private static DeviceConnectStatusDelegateType DeviceConnectStatus = null;

    /// <summary>
    /// Removing before adding keeps a callback from being registered twice; the delegate is static,
    /// so listeners persist across instances.
    /// </summary>
    public void AddConnectStatusListener(DeviceConnectStatusDelegateType callback)
    {
        DeviceConnectStatus -= callback;
        DeviceConnectStatus += callback;
    }
    public void RemoveConnectStatusListener(DeviceConnectStatusDelegateType callback)
    {
        DeviceConnectStatus -= callback;
    }

    /// <summary>
    /// Stores the token in both SessionCookie and the MiteNiaSession pref, so requests send it at
    /// once and HasAccessToken finds it after a restart.
    /// </summary>
    public void SetSessionToken(string Token)
    {
        // An empty token leaves the stored session unchanged, but the profile check still runs
        // with the callback stored by MiteniaGetSessionToken.
        if (!String.IsNullOrEmpty(Token))
        {
            SessionCookie = Token;
            PlayerPrefs.SetString("MiteNiaSession", SessionCookie);
            PlayerPrefs.Save();
            Debug.Log("Have session token");
        }

        // Has a session token, now validate it
        UxSingletonBehaviour<AssassinGameManager>.Instance.GetPlayerProfile(SessionTokenCallback, SessionTokenUserData);
    }
    public void FailedSetSessionToken(string Reason)
    {
    }


    /// <summary>
    /// Installed in Initialize as the ServicePointManager callback, so it decides certificate
    /// checks for System.Net connections. With no errors it accepts; a host name mismatch rejects
    /// regardless of other flags; chain errors lead to a rebuild of the chain, accepted only if
    /// every element status is NoError; any other error rejects.
    /// </summary>
    static bool ValidateServerCertificate(
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
            return true;

        // There are errors with how the name is defined
        if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
        {
            return false;
        }

        if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
        {
            if (chain == null || chain.ChainStatus == null)
            {
                return false;
            }

            // The certificate is wrapped as X509Certificate2 for Build; the rebuild turns
            // revocation checking off, so only the remaining chain status flags decide the
            // outcome.
            X509Certificate2 X509cert = new X509Certificate2(certificate);

            // Invoke certificate chain building engine using the X509 certificate;
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

            // All the chain states are collected by invoking the Build() method on chain class.
            chain.Build(X509cert);

            // validate each chain element for errors 
            foreach (X509ChainStatus chainStatus in chain.ChainStatus)
            {
                if (chainStatus.Status != X509ChainStatusFlags.NoError)
                {
                    return false;
                }
            }

            return true;
        }

        // Reached when errors exist but include neither a name mismatch nor chain errors, such as
        // no certificate at all.
        return false;
    }

    /// <summary>
    /// Starts location updates with 1 m accuracy and 1 m update distance only if the user has
    /// enabled location, then installs the certificate callback.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        if (Input.location.isEnabledByUser)
        {
            Debug.Log("Starting location services");
            Input.location.Start(1,1);
        }
        else
        {
            Debug.Log("User has not enabled location services");
        }

        Debug.Log("We are starting the input location stuff");

        ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
    }

    /// <summary>
    /// UserData must be the tuple built by the first MakeHTTPRequest overload: result callback,
    /// caller data and optional validator. A non-empty WWW error maps by status code: 401 clears
    /// the session and reports InvalidToken, other 4xx codes report InvalidResponse, and anything
    /// else, including 0 when no code was parsed, reports UnableToConnect; e.g. 404 gives
    /// InvalidResponse, 503 gives UnableToConnect. Without an error the validator, when present,
    /// picks Success or InvalidResponse; with none the reply counts as Success.
    /// </summary>
    protected void ProcessResponse(int StatusCode, WWW www, object UserData)
    {
        Tuple<Action<int, WWW, MiteNiaResult, object>, object, Func<WWW, bool>> DataTuple = 
            (UserData as Tuple<Action<int, WWW, MiteNiaResult, object>, object, Func<WWW, bool>>);
       
        if (!String.IsNullOrEmpty(www.error))
        {
            // Got an error
            if (DataTuple.Item1 != null)
            {
                Debug.Log("Got status code of " + StatusCode);
                // Wiping the token in memory and in the pref means later requests go out without
                // the cookie and HasAccessToken returns false.
                if (StatusCode == 401)
                {
                    SessionCookie = null;
                    PlayerPrefs.SetString("MiteNiaSession", string.Empty);
                    PlayerPrefs.Save();
                    DataTuple.Item1(StatusCode, www, MiteNiaResult.InvalidToken, DataTuple.Item2);
                }
                else if (StatusCode >= 400 && StatusCode < 500)
                {
                    DataTuple.Item1(StatusCode, www, MiteNiaResult.InvalidResponse, DataTuple.Item2);
                }
                else
                {
                    DataTuple.Item1(StatusCode, www, MiteNiaResult.UnableToConnect, DataTuple.Item2);
                }
            }
        }
        else
        {
            // Process data callback
            bool HasValidResponse = (DataTuple.Item3 != null ? DataTuple.Item3(www) : true);
            // The validator has already run even when there is no result callback, so any side
            // effects it has still happen.
            if (DataTuple.Item1 != null)
            {
                if (HasValidResponse)
                {
                    DataTuple.Item1(StatusCode, www, MiteNiaResult.Success, DataTuple.Item2);
                }
                else
                {
                    DataTuple.Item1(StatusCode, www, MiteNiaResult.InvalidResponse, DataTuple.Item2);
                }
            }
        }
    }

    /// <summary>
    /// Reloads SessionCookie from the pref on each call, replacing the in-memory value, and reports
    /// whether it is non-empty.
    /// </summary>
    public bool HasAccessToken()
    {
        MiteNiaManager.SessionCookie = PlayerPrefs.GetString("MiteNiaSession");
        Debug.Log("Got session token: " + !String.IsNullOrEmpty(MiteNiaManager.SessionCookie));
        return !String.IsNullOrEmpty(MiteNiaManager.SessionCookie);
    }

    /// <summary>
    /// Created on first use and cached; JavaObj reads the static thisActivity field of that class,
    /// and every call into the Android side goes through it.
    /// </summary>
    private static AndroidJavaClass _javaClass = null;
    private static AndroidJavaObject _javaObj = null;

    public static AndroidJavaClass JavaClass
    {
        get
        {
            if (_javaClass == null)
            {
                _javaClass = new AndroidJavaClass("com.mitenia.assassin.MiteniaUnityActivity");
            }
            return _javaClass;
        }
    }

    public static AndroidJavaObject JavaObj
    {
        get
        {
            if (_javaObj == null)
            {
                _javaObj = JavaClass.GetStatic<AndroidJavaObject>("thisActivity");
            }
            return _javaObj;
        }
    }

    /// <summary>
    /// Saves the callback for SetSessionToken to use, then starts the Android login flow with the
    /// server's profiles URL; it returns before any token arrives, so no result comes back from
    /// this call itself.
    /// </summary>
    public void MiteniaGetSessionToken(Action<int, WWW, MiteNiaResult, object> Callback, object UserData)
    {
        Debug.Log("Getting session token");
        Debug.Log("Opening URL");

        SessionTokenCallback = Callback;
        SessionTokenUserData = UserData;

        Debug.Log("About to call init");
        JavaObj.Call("MiteNia_Login" , MiteNiaAssassinServer + "/profiles");

        Debug.Log("Called javaclass");
    }

    /// <summary>
    /// Packs the caller's callback, data and validator into one tuple and routes the reply through
    /// ProcessResponse, which unpacks it and maps it to a MiteNiaResult.
    /// </summary>
    public void MakeHTTPRequest(HTTPRequestType requestType, string URL, List<Tuple<string, string>> RequestParams,
        Action<int, WWW, MiteNiaResult, object> ProcessResponseCallback, object UserData, Func<WWW, bool> ProcessResponseDataCallback)
    {
        StartCoroutine(
            HTTPRequestCoroutine(requestType, URL, RequestParams, ProcessResponse, 
                Tuple.Create<Action<int, WWW, MiteNiaResult, object>, object, Func<WWW, bool>>(ProcessResponseCallback, UserData, ProcessResponseDataCallback)
            )
        );
    }
    /// <summary>
    /// The callback gets the parsed status code and the WWW object directly, with no result mapping
    /// or session clearing.
    /// </summary>
    public void MakeHTTPRequest(HTTPRequestType requestType, string URL, List<Tuple<string, string>> RequestParams,
        Action<int, WWW, object> Callback, object UserData)
    {
        StartCoroutine(HTTPRequestCoroutine(requestType, URL, RequestParams, Callback, UserData));
    }

    /// <summary>
    /// Encodes RequestParams, which must not be null, as a form string, e.g. [("a","1"),("b","2")]
    /// gives "a=1&amp;b=2". Post sends it as the body; any other type appends it after '?'. After
    /// the reply it works out a status code and queues the callback for Update.
    /// </summary>
    private IEnumerator HTTPRequestCoroutine(HTTPRequestType requestType, string URL, List<Tuple<string, string>> RequestParams, Action<int, WWW, object> Callback, object UserData)
    {
        string PostData = string.Empty;

        for (int Index = 0; Index < RequestParams.Count; ++Index)
        {
            if (Index == 0)
            {
                PostData = String.Format("{0}{1}={2}", PostData, WWW.EscapeURL(RequestParams[Index].Item1), WWW.EscapeURL(RequestParams[Index].Item2));
            }
            else
            {
                PostData = String.Format("{0}&{1}={2}", PostData, WWW.EscapeURL(RequestParams[Index].Item1), WWW.EscapeURL(RequestParams[Index].Item2));
            }
        }

        // Content-Type is sent on every request; the cookie is added only when a token is held.
        Dictionary<string, string> FormRequestHeaders = new Dictionary<string, string>();
        FormRequestHeaders.Add("Content-Type", "application/x-www-form-urlencoded");

        if (!String.IsNullOrEmpty(SessionCookie))
        {
            FormRequestHeaders.Add("Cookie", ("_MiteNiaAssassin_session=" + SessionCookie));
        }

        WWW www = null;
        if (requestType == HTTPRequestType.Post)
        {
            www = new WWW(URL, System.Text.Encoding.UTF8.GetBytes(PostData), FormRequestHeaders);
        }
        else
        {
            URL = string.Format("{0}?{1}", URL, PostData);
            www = new WWW(URL, null, FormRequestHeaders);
        }

        yield return www;

        if (www.error != null)
        {
            Debug.Log("Error URL is " + URL);
            Debug.Log("Got WWW error of " + www.error);

            if (www.text != null)
            {
                Debug.Log("Full text is " + www.text);
            }
        }

        if (Callback != null)
        {
            // E.g. an error of "404: Not Found" gives 404. If that fails, a STATUS header of
            // "HTTP/1.1 200 OK" splits on spaces to give 200 and a bare "200" parses directly; a
            // failed TryParse leaves 0, as does a missing header.
            int StatusCode = 0;

            string[] splitParams = null;

            if (!String.IsNullOrEmpty(www.error))
            {
                splitParams = www.error.Split(new char[] { ':' });
            }

            // WWW returns status code, but only errors. So first try getting the status code by splitting the error
            if ((splitParams == null) || !Int32.TryParse(splitParams[0], out StatusCode))
            {
                // If that didn't work, check responaheaders STATUS value and parse from there
                if (www.responseHeaders.ContainsKey("STATUS"))
                {
                    splitParams = www.responseHeaders["STATUS"].Split(new char[] { ' ' });

                    if (splitParams[0].StartsWith("HTTP"))
                    {
                        Int32.TryParse(splitParams[1], out StatusCode);
                    }
                    else if (!Int32.TryParse(splitParams[0], out StatusCode))
                    {
                        StatusCode = 0;
                    }
                }
           }

            // Put this on the queue to be called on the main thread
            ActionPerformList.Enqueue(() =>
            {
                // Captures www, StatusCode and UserData; the callback runs when Update reaches
                // this entry, not inside the coroutine.
                Callback(StatusCode, www, UserData);
            });
        }
    }

    /// <summary>
    /// Decides what the newly connected device is and records it. Without the proximity service,
    /// the capabilities characteristic is read: bit 1 marks a Lyter, bit 2 a LyteStrip, and a reply
    /// of 0 falls back to the name. Bit 1 wins, so 3 is recorded as a Lyter. A device of a kind
    /// already connected replaces the old one, which is announced as disconnected and dropped
    /// first. Proximity devices are not recorded.
    /// </summary>
    private IEnumerator ConnectDeviceCoroutine(string DeviceAddress)
    {
        Debug.Log("DeviceConnectedCoroutine is going");
        int ConnectionID = BluetoothManager.GetConnectionIDFromAddress(DeviceAddress);
        if (ConnectionID < 0)
        {
            Debug.Log("Couldn't get connection ID");
            yield break;
        }

        int DeviceIndex = BluetoothManager.GetDeviceIndex(DeviceAddress);
        if (!BluetoothManager.GetDeviceServiceAvailable(DeviceIndex, MiteNiaProximityServiceID))
        {
            Debug.Log("Getting characteristics");
            yield return StartCoroutine(BluetoothManager.UpdateAndWaitCharacteristic(ConnectionID, MiteNiaServiceID, MiteNiaCapabilitiesID));
            int Capabilities = BluetoothManager.GetCharacteristicAsShort(ConnectionID, MiteNiaServiceID, MiteNiaCapabilitiesID);
            Debug.Log("Got capabilities as " + Capabilities);
            Debug.Log("Device index " + DeviceIndex + " name: " + BluetoothManager.GetDeviceName(DeviceIndex));
            // "LyteStrip" does not start with "Lyter", so the two name checks cannot both match.
            if (Capabilities == 0)
            {
                if (BluetoothManager.GetDeviceName(DeviceIndex).StartsWith("Lyter"))
                {
                    // Its a lyter
                    Capabilities |= 1;
                }
                else if (BluetoothManager.GetDeviceName(DeviceIndex).StartsWith("LyteStrip"))
                {
                    Capabilities |= 2;
                }
            }
            Debug.Log("Got characteristics as " + Capabilities);
            if (((Capabilities & 1) != 0))
            {
                // Assign this as our device connection
                if (LyterConnectionID >= 0)
                {
                    // The old device is announced as disconnected before its link is dropped, then
                    // its ID and stored address are reset.
                    int OldDeviceIndex = BluetoothManager.GetConnectedDeviceIndex(LyterConnectionID);
                    string OldDeviceAddress = BluetoothManager.GetDeviceAddress(OldDeviceIndex);
                    if (DeviceConnectStatus != null)
                    {
                        DeviceConnectStatus(OldDeviceAddress, false);
                    }
                    BluetoothManager.DisconnectFromDevice(LyterConnectionID);
                    LyterConnectionID = -1;
                    LyterAddress = string.Empty;
                }
                LyterConnectionID = ConnectionID;
                LyterAddress = DeviceAddress;
                PlayerPrefs.SetString("LyterAddress", DeviceAddress);
                PlayerPrefs.Save();
            }
            else if ((Capabilities & 2) != 0)
            {
                if (LyteStripConnectionID >= 0)
                {
                    int OldDeviceIndex = BluetoothManager.GetConnectedDeviceIndex(LyteStripConnectionID);
                    string OldDeviceAddress = BluetoothManager.GetDeviceAddress(OldDeviceIndex);
                    if (DeviceConnectStatus != null)
                    {
                        DeviceConnectStatus(OldDeviceAddress, false);
                    }
                    BluetoothManager.DisconnectFromDevice(LyteStripConnectionID);
                    LyteStripConnectionID = -1;
                    LyteStripAddress = string.Empty;
                }
                LyteStripConnectionID = ConnectionID;
                Debug.Log("Setting lytestrip connection id to " + ConnectionID);
                LyteStripAddress = DeviceAddress;
                PlayerPrefs.SetString("LyteStripAddress", DeviceAddress);
                PlayerPrefs.Save();
            }
        }
        else
        {
            // Ordinal case-insensitive match, so addresses differing only in letter case count as
            // the same device.
            if (String.Compare(LyteStripAddress, DeviceAddress, StringComparison.OrdinalIgnoreCase) == 0)
            {
                LyteStripAddress = String.Empty;
                PlayerPrefs.SetString("LyteStripAddress", string.Empty);
                PlayerPrefs.Save();
            }
            if (String.Compare(LyterAddress, DeviceAddress, StringComparison.OrdinalIgnoreCase) == 0)
            {
                LyterAddress = String.Empty;
                PlayerPrefs.SetString("LyterAddress", string.Empty);
                PlayerPrefs.Save();
            }
        }

        // Reached on every path except the early exit for a missing connection ID, proximity
        // devices included.
        if (DeviceConnectStatus != null)
        {
            DeviceConnectStatus(DeviceAddress, true);
        }
    }

    /// <summary>
    /// Registered with BluetoothManager by ConnectDevice. A connect starts ConnectDeviceCoroutine;
    /// a disconnect resets the matching connection ID, LyteStrip checked first, but keeps the
    /// stored address, then tells listeners.
    /// </summary>
    public void DeviceConnectionChanged(string DeviceAddress, bool Connected)
    {
        if (Connected)
        {
            Debug.Log("Got device connected " + DeviceAddress);
            StartCoroutine(ConnectDeviceCoroutine(DeviceAddress));
        }
        else
        {
            Debug.Log("Got device disconnected " + DeviceAddress);
            if (String.Compare(DeviceAddress, LyteStripAddress, StringComparison.OrdinalIgnoreCase) == 0)
            {
                LyteStripConnectionID = -1;
            }
            else if (String.Compare(DeviceAddress, LyterAddress, StringComparison.OrdinalIgnoreCase) == 0)
            {
                LyterConnectionID = -1;
            }
            if (DeviceConnectStatus != null)
            {
                Debug.Log("Sending device connect status notification");
                DeviceConnectStatus(DeviceAddress, false);
            }
        }
    }

    /// <summary>
    /// Registers DeviceConnectionChanged before connecting, so the later connection event reaches
    /// ConnectDeviceCoroutine; an unknown address only logs.
    /// </summary>
    public void ConnectDevice(string DeviceAddress)
    {
        BluetoothManager.AddConnectionStatusChangedListener(DeviceConnectionChanged);

        int DeviceIndex = BluetoothManager.GetDeviceIndex(DeviceAddress);
        if (DeviceIndex < 0)
        {
            Debug.Log("Unable to find device index for device " + DeviceAddress);
            return;
        }

        ConnectDeviceIndex(DeviceIndex);
    }
    /// <summary>
    /// Skips indexes outside the device list and devices already recorded with a connection ID
    /// above zero, then asks BluetoothManager to connect; a returned 0 is logged as no connection.
    /// Called directly, it skips the listener registration done by ConnectDevice.
    /// </summary>
    public void ConnectDeviceIndex(int DeviceIndex)
    {
        if ((DeviceIndex < 0) || (DeviceIndex >= BluetoothManager.GetDeviceCount()))
        {
            Debug.Log("Unable to find device index for device " + DeviceIndex);
            return;
        }

        string DeviceAddress = BluetoothManager.GetDeviceAddress(DeviceIndex);

        int ConnectionID = 0;

        if (!String.IsNullOrEmpty(DeviceAddress))
        {
            Debug.Log("Got device address as " + DeviceAddress);
            if (String.Compare(DeviceAddress, LyterAddress, StringComparison.OrdinalIgnoreCase) == 0 && LyterConnectionID > 0)
            {
                Debug.Log("It thinks we are already connected");
                return;
            }
            else if (String.Compare(DeviceAddress, LyteStripAddress, StringComparison.OrdinalIgnoreCase) == 0 && LyteStripConnectionID > 0)
            {
                Debug.Log("It thinks we are already connected");
                return;
            }
        }

        ConnectionID = BluetoothManager.ConnectToDevice(DeviceIndex);

        if (ConnectionID == 0)
        {
            Debug.Log("Got no connection id");
            return;
        }
    }

    public static LocationUpdatedDelegateType LocationUpdatedDelegate;
    public delegate void LocationUpdatedDelegateType();

    /// <summary>
    /// Forwards to the static LocationUpdatedDelegate when one is set, taking nothing from its
    /// string argument.
    /// </summary>
    public void LocationUpdated(string unused)
    {
        if (LocationUpdatedDelegate != null)
        {
            LocationUpdatedDelegate();
        }
    }

    /// <summary>
    /// Takes the text after the last '/' as the code, e.g. "…/LyterCode/AB12" gives "AB12"; with no
    /// '/', LastIndexOf returns -1 and the whole text is used. Device codes connect the first
    /// scanned device whose name contains the code; game codes act only when the top screen is
    /// JoinGameScreen, filling in the code and pressing join.
    /// </summary>
    public void ScannedQRCode(string ScannedURL)
    {
        string GameID = ScannedURL.Substring(ScannedURL.LastIndexOf('/') + 1);
        Debug.Log("Extracted ID = " + GameID);

        if (ScannedURL.Contains("LyterCode") || ScannedURL.Contains("LyteStripCode"))
        {
            for (int DeviceIndex = 0; DeviceIndex < BluetoothManager.GetDeviceCount(); ++DeviceIndex)
            {
                string CheckDeviceName = BluetoothManager.GetDeviceName(DeviceIndex);
                if (CheckDeviceName.Contains(GameID))
                {
                    Debug.Log("Found device, connecting!");
                    string DeviceAddress = BluetoothManager.GetDeviceAddress(DeviceIndex);
                    ConnectDevice(DeviceAddress);
                    break;
                }
            }
        }
        else if (ScannedURL.Contains("AssassinGameCode"))
        {
            Debug.Log("It is an Assassin game, checking if we are at join game");
            JoinGameScreen JoinScreen = UxSingletonBehaviour<LS_UIManager>.Instance.PeekScreen() as JoinGameScreen;
            if (JoinScreen != null)
            {
                JoinScreen.GameInviteCode.value = GameID;
                JoinScreen.JoinGamePressed();
            }
        }
    }
}
