/*
 * Defines game event, status and type codes, which both screens compare as ints, and a screen fed
 * over Bluetooth. Initialize registers listeners for new connections, incoming data and closed
 * sockets. A new connection is remembered and listening stops, so only that socket's data is read;
 * a closed socket restarts listening. GotBluetoothData decodes each binary message: one message
 * type only records a time for the eliminated banner, and another carries the game state. That
 * state updates the shield values in the game manager, the target's alias and picture, the banner
 * and the countdown. Update and UpdateCompassHeading read device angles from an Android activity
 * object.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;

/// <summary>
/// Codes are grouped by hundreds. The MISSION_STATUS values are not declared in numeric order, so
/// compare them by value, not by position.
/// </summary>
public enum GameEventTypes { EVENT_SEND_UNKNOWN = 0,
EVENT_SEND_PLAYER_COMMUNICATION = 1,
EVENT_SEND_PLAYER_BULLETS = 2,
EVENT_SEND_PLAYER_POSITION = 3,
EVENT_GAME_CREATED = 300,
EVENT_GAME_STATUS_CHANGED = 301,
EVENT_GAME_PROPERTY_ADDED = 310,
EVENT_GAME_PROPERTY_UPDATED = 311,
EVENT_GAME_PROPERTY_DELETED = 312,
EVENT_NEW_PLAYER_JOINED = 400,
EVENT_PLAYER_STATUS_CHANGED = 401,
EVENT_PLAYER_DELETED = 402,
EVENT_PLAYER_PROPERTY_ADDED = 410,
EVENT_PLAYER_PROPERTY_UPDATED = 411,
EVENT_PLAYER_PROPERTY_DELETED = 412,
GAME_STATUS_NEW = 550,
GAME_STATUS_ACTIVE = 551,
GAME_STATUS_SUSPENDED = 552,
GAME_STATUS_ENDED = 553,
GAME_TYPE_KILLORBEKILLED = 580,
GAME_TYPE_STANDARD = 581,
MISSION_STATUS_ACTIVE = 650,
MISSION_STATUS_EXPIRED = 653,
MISSION_STATUS_SUSPENDED = 651,
MISSION_STATUS_ENDED = 652,
PLAYER_STATUS_STANDBY = 750,
PLAYER_STATUS_READY = 751,
PLAYER_STATUS_ACTIVE = 752,
PLAYER_STATUS_SUSPENDED = 753,
PLAYER_STATUS_ELIMINATED = 754,
PLAYER_STATUS_INACTIVE = 755,
PLAYER_STATUS_FINISHED = 756 };

/// <summary>
/// Screen that waits for a bluetooth connection and then shows the game status it receives.
/// </summary>
[UseUxInspector]
public class WaitingForConnectionScreen : LS_UIScreen
{
    [SerializeField]
    [UxInspectInfo("Our Waiting for connection text")]
    private UILabel waitingForConnection;

    [SerializeField]
    [UxInspectInfo("The clock container")]
    private GameObject CountdownContainer;

    [SerializeField]
    [UxInspectInfo("The hours container")]
    private UILabel HoursText;

    [SerializeField]
    [UxInspectInfo("The minutes container")]
    private UILabel MinutesText;

    [SerializeField]
    [UxInspectInfo("The seconds container")]
    private UILabel SecondsText;

    [SerializeField]
    [UxInspectInfo("The info container")]
    private UILabel MissionInfoText;

    [SerializeField]
    [UxInspectInfo("The assassin logo container")]
    private GameObject AssassinLogo;

    [SerializeField]
    [UxInspectInfo("The target container container")]
    private GameObject TargetLogo;

    [SerializeField]
    [UxInspectInfo("The info container")]
    private GameObject TargetEliminatedObject;

    [SerializeField]
    [UxInspectInfo("The info container")]
    private UILabel TargetEliminatedText;

    [SerializeField]
    [UxInspectInfo("The scroll view container")]
    private UISprite TestScroll;

    [SerializeField]
    [UxInspectInfo("The target alias")]
    private UILabel TargetAliasLabel;

    [SerializeField]
    [UxInspectInfo("The target image")]
    private UITexture TargetImage;

    [SerializeField]
    [UxInspectInfo("The target range sprite")]
    private UISprite TargetDistanceSprite;

    [SerializeField]
    [UxInspectInfo("Target bearing")]
    private UISprite TargetBearingSprite;

    float LastBearing = 0.0f;
    float LastStampTime = 0.0f;

    string LastAlias = string.Empty;
    string LastURL = string.Empty;

    string connectionSocket;

    /// <summary>
    /// Cached statics shared by every instance and created on first use.
    /// </summary>
    private static AndroidJavaClass _javaClass;
    private static AndroidJavaObject _javaObj;

    public static UnityEngine.AndroidJavaClass JavaClass
    {
        get
        {
            if (_javaClass == null)
            {
            // The Java class is looked up by its full name once and then cached.
            _javaClass = new AndroidJavaClass("com.mitenia.assassin.MiteniaUnityActivity");
            }
            return _javaClass;
        }
    }

    public static UnityEngine.AndroidJavaObject JavaObj {
    get {
        if (_javaObj == null) {
        // The activity instance comes from the class's static field thisActivity on first access.
        _javaObj = JavaClass.GetStatic<AndroidJavaObject>("thisActivity");
        }
        return _javaObj;
    }
    }

    public override void Initialize()
    {
        // Three listeners route socket events here. A connection must arrive before data is
        // accepted, since GotBluetoothData matches the stored socket ID.
        base.Initialize();
        BluetoothManager.AddIncomingConnectionListener(this.GotBluetoothConnection);
        BluetoothManager.AddIncomingDataListener(this.GotBluetoothData);
        BluetoothManager.AddClosedSocketListener(this.SocketClosed);
    }

    public void Update()
    {
        // Each frame, the pitch moves the scroll sprite to y = max(0, 5 + 40 * pitch / π). So π/2
        // gives 25, and -π/4 gives -5, which is clamped to 0; the world position is set.
        float pitch = JavaObj.Call<float>("GetPitch");
        TestScroll.transform.position = new Vector3(0.0f, Mathf.Max(0.0f, 5.0f + ( 40.0f * ( pitch / Mathf.PI))), 0.0f);
        TestScroll.gameObject.SetActive(true);
    }

    void SocketClosed(string SocketID) {
        // The socket ID is ignored. The countdown is hidden, and listening restarts with the fixed
        // service name and the UUID from AssassinGameManager.
        CountdownContainer.SetActive(false);
        waitingForConnection.text = "Waiting For Connection";
        BluetoothManager.EnableBluetoothListenSocket("MiteniaHUD", AssassinGameManager.AssassinHUD_UUID);
    }
    
    void GotBluetoothConnection(string SocketID) {
        Debug.Log("Got bluetooth connection");
        // Stored so GotBluetoothData can drop data from any other socket.
        connectionSocket = SocketID;
        waitingForConnection.text = "CONNECTION ESTABLISHED";
        CountdownContainer.SetActive(false);
        BluetoothManager.EnableSocketRead(SocketID);
        // Listening stops, so no second phone can connect until SocketClosed restarts it.
        BluetoothManager.DisableBluetoothListenSocket(); // For now we are just connecting to one phone
    }

    /// <summary>
    /// Make sure a value is within some range, and wrap around otherwise.
    /// </summary>
    public static float wrap(float value, float lower, float upper)
    {
        // Same wrapping as in the dossier screen. Example: -4 within -π and π gives floor(-0.137)
        // = -1, so -4 + 6.283 = 2.283.
        if (upper <= lower )
        {
            float tmp = upper;
            upper = lower;
            lower = tmp;
        }
        float range = upper - lower;
        float numRanges = (float)(System.Math.Floor((value - lower) / range));
        return value - numRanges * range;
    }

    void GotBluetoothData(string SocketID) {
        // Case-sensitive match on the stored ID; data from any other socket is logged and dropped.
        if ( string.Compare(SocketID, connectionSocket, false) == 0 ) {
            // The whole received buffer is decoded with BinaryReader: little-endian numbers, and
            // strings with a 7-bit encoded length prefix. The field order below must match the
            // sender exactly.
            byte[] data = BluetoothManager.ReadSocketData(SocketID);
            MemoryStream stream = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(stream);

            // The leading uint selects the layout; any value other than the two handled ones only
            // shows the data length.
            uint messageType = reader.ReadUInt32();
            if ( messageType == 4098u )
            {
               // This message carries nothing more; its arrival time opens the five-second banner
               // window checked below.
               LastStampTime = Time.realtimeSinceStartup; 
            }
            else if ( messageType == 4097u )
            {
                // The shield state and energy go into the game manager straight from the stream.
                UxSingletonBehaviour<AssassinGameManager>.Instance.UsingShield = reader.ReadBoolean();
                UxSingletonBehaviour<AssassinGameManager>.Instance.ShieldEnergy = reader.ReadSingle();

                string GameCode = reader.ReadString();

                int GameStatus = reader.ReadInt32();
                double GameCountdown = reader.ReadDouble();
                // Missions start five minutes after the game starts.
                double MissionCountdown = reader.ReadDouble();
                int NumPlayers = reader.ReadInt32();
                int NumTargetedPlayers = reader.ReadInt32();

                // Each player entry holds at least a one byte string length prefix and two ints.
                const int MinPlayerEntrySize = 1 + sizeof(int) + sizeof(int);
                // Example: with 90 bytes left at 9 per entry, at most 10 entries are allowed. A
                // negative or larger count drops the whole message before the array is allocated.
                if (NumTargetedPlayers < 0 || NumTargetedPlayers > (stream.Length - stream.Position) / MinPlayerEntrySize)
                {
                    Debug.Log("Invalid player count " + NumTargetedPlayers + " for data length " + data.Length);
                    return;
                }

                MiteNiaPlayer[] TargetedPlayers = new MiteNiaPlayer[NumTargetedPlayers];
                for (int PlayerIndex = 0; PlayerIndex < NumTargetedPlayers; PlayerIndex++)
                {
                    TargetedPlayers[PlayerIndex] = new MiteNiaPlayer();
                    // Each entry is read as alias, player ID and score, in that order.
                    TargetedPlayers[PlayerIndex].Alias = reader.ReadString();
                    TargetedPlayers[PlayerIndex].PlayerID = reader.ReadInt32();
                    TargetedPlayers[PlayerIndex].Score = reader.ReadInt32();
                }

                double MissionEndTime = reader.ReadDouble();
                string TargetName = reader.ReadString();
                string TargetPic = reader.ReadString();
                // The alias label changes only when the name differs, ignoring case.
                if (string.Compare(TargetName,LastAlias, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    LastAlias = TargetName;
                    TargetAliasLabel.text = LastAlias;
                }
                // A picture is fetched only when the URL changes. Since LastURL starts empty, an
                // empty URL never starts a download.
                if (string.Compare(TargetPic, LastURL, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    LastURL = TargetPic;
                    StartCoroutine(LoadImage(LastURL));
                }
                bool TargetEliminated = reader.ReadBoolean();

                // The banner is shown within five seconds of a stamp message, its text set as it
                // appears, and hidden after them.
                if (Time.realtimeSinceStartup - LastStampTime < 5.0f && TargetEliminatedObject.activeSelf == false)
                {
                    if (TargetEliminated == true)
                    {
                        TargetEliminatedText.text = "YOU HAVE BEEN";
                    }
                    else
                    {
                        TargetEliminatedText.text = "TARGET";
                    }
                    TargetEliminatedObject.SetActive(true);
                }
                else if (Time.realtimeSinceStartup - LastStampTime >= 5.0f)
                {
                    TargetEliminatedObject.SetActive(false);
                }

                // New and ended games hide the countdown. Any other status shows it, preferring
                // the game start countdown, then the mission start countdown, then the mission end
                // time.
                if (GameStatus == (int)GameEventTypes.GAME_STATUS_NEW)
                {
                    CountdownContainer.SetActive(false);
                    waitingForConnection.text = "Waiting for game start";
                }
                else if (GameStatus == (int)GameEventTypes.GAME_STATUS_ENDED)
                {
                    CountdownContainer.SetActive(false);
                    waitingForConnection.text = "GAME OVER";
                }
                else
                {
                    waitingForConnection.text = string.Empty;
                    CountdownContainer.SetActive(true);
                    if (GameCountdown > 0)
                    {
                        MissionInfoText.text = "OPERATION STARTS IN";
                        // Update our countdown.
                        int seconds = (int)GameCountdown;

                        // Whole seconds are split into hours, minutes and seconds: 3725 gives 1, 2
                        // and 5, shown as 01, 02, 05. Hours are not capped at 24.
                        int Minutes = (seconds / 60) % 60;
                        int Hours = seconds / (60 * 60);
                        seconds = seconds % 60;

                        // Digits turn red only when hours and minutes are both 0 and fewer than 15
                        // seconds remain.
                        if ( Minutes == 0 && Hours == 0 && seconds < 15 )
                        {
                            SecondsText.color = Color.red;
                            MinutesText.color = Color.red;
                            HoursText.color = Color.red;
                        }
                        else
                        {
                            SecondsText.color = Color.white;
                            MinutesText.color = Color.white;
                            HoursText.color = Color.white;
                        }

                        SecondsText.text = String.Format("{0:00}", seconds);
                        MinutesText.text = String.Format("{0:00}", Minutes);
                        HoursText.text = String.Format("{0:00}", Hours);
                    }
                    else if (MissionCountdown > 0.0)
                    {
                        MissionInfoText.text = "MISSION STARTS IN";
                        // Update our countdown.
                        int seconds = (int)MissionCountdown;

                        // Same split and coloring as the game start countdown.
                        int Minutes = (seconds / 60) % 60;
                        int Hours = seconds / (60 * 60);
                        seconds = seconds % 60;

                        if (Minutes == 0 && Hours == 0 && seconds < 15)
                        {
                            SecondsText.color = Color.red;
                            MinutesText.color = Color.red;
                            HoursText.color = Color.red;
                        }
                        else
                        {
                            SecondsText.color = Color.white;
                            MinutesText.color = Color.white;
                            HoursText.color = Color.white;
                        }

                        SecondsText.text = String.Format("{0:00}", seconds);
                        MinutesText.text = String.Format("{0:00}", Minutes);
                        HoursText.text = String.Format("{0:00}", Hours);
                    }
                    else
                    {
                        // An eliminated player sees the target logo; otherwise the assassin logo
                        // is shown.
                        if (TargetEliminated == true)
                        {
                            MissionInfoText.text = string.Empty;
                            AssassinLogo.SetActive(false);
                            TargetLogo.SetActive(true);
                        }
                        else
                        {
                            MissionInfoText.text = string.Empty;
                            AssassinLogo.SetActive(true);
                            TargetLogo.SetActive(false);
                        }

                        // Here MissionEndTime is used as a count of remaining seconds and split
                        // like the countdowns above.
                        int seconds = (int)(MissionEndTime);

                        int Minutes = (seconds / 60) % 60;
                        int Hours = seconds / (60 * 60);
                        seconds = seconds % 60;

                        if (Minutes == 0 && Hours == 0 && seconds < 15)
                        {
                            SecondsText.color = Color.red;
                            MinutesText.color = Color.red;
                            HoursText.color = Color.red;
                        }
                        else
                        {
                            SecondsText.color = Color.white;
                            MinutesText.color = Color.white;
                            HoursText.color = Color.white;
                        }

                        SecondsText.text = String.Format("{0:00}", seconds);
                        MinutesText.text = String.Format("{0:00}", Minutes);
                        HoursText.text = String.Format("{0:00}", Hours);
                    }
                }
            }
            else
            {
                // Unrecognized message types show their total length in place of the status text.
                waitingForConnection.text = "Data length " + data.Length;
            }

        }                
        else
        {
            Debug.Log("Doesn't match our socket ID " + SocketID + " " + connectionSocket);
        }
    }
    
    /// <summary>
    /// Same loader as in the dossier screen. It waits for the download, then wraps the texture in a
    /// new material with the named shader, leaving the image unchanged if that shader is missing.
    /// </summary>
    public System.Collections.IEnumerator LoadImage(string imageUrl) 
    {
        Debug.Log("image URL is " + imageUrl);
        WWW loader = new WWW(imageUrl);
        yield return loader;

        // Get the downloaded texture
        Texture2D texture = loader.texture;
        // Create a new material with the given texture in it
        Shader shader = Shader.Find("Unlit/Transparent Colored");
        if (shader != null)
        {
            Debug.Log("Setting textre!");
            Debug.Log("Texture is " + (texture == null));
            Material material = new Material(shader);
            material.mainTexture = texture;
            TargetImage.material = material;
            TargetImage.color = Color.white;
        }

    }

    public void UpdateCompassHeading()
    {
        // Get our heading and set our picture
        float HeadingRadians = 0.0f;
        float PitchRadians = 0.0f;
        float RollRadians = 0.0f; // Not used

        // All three angles come from the Android activity object, in radians.
        PitchRadians = JavaObj.Call<float>("GetPitch");
        HeadingRadians = JavaObj.Call<float>("GetYaw");
        RollRadians = JavaObj.Call<float>("GetRoll");

        // LastBearing is never set, so the arrow follows the raw yaw.
        float TargetBearing = HeadingRadians - LastBearing;
        // The yaw is wrapped to [-π, π) and converted to degrees for the Z rotation; for example,
        // 4 rad becomes -2.283 rad, about -130.8°.
        TargetBearing = wrap(TargetBearing, -Mathf.PI, Mathf.PI);

        TargetBearingSprite.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, TargetBearing * Mathf.Rad2Deg));

        TargetBearingSprite.Invalidate(true);
    }
}
