using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using PubNubMessaging.Core;

/// <summary>
/// Talks to the game server for the player's profile, games and missions, keeps them cached for the
/// screens, and listens on the player's and the games' PubNub channels for changes.
/// </summary>
[UseUxInspector]
[InitializationDependency(typeof(MiteNiaManager))]
public class AssassinGameManager : UxSingletonBehaviour<AssassinGameManager>
{
    public static List<MiteNiaGame> GamesBeingPlayed = new List<MiteNiaGame>();
    public static List<MiteNiaMission> Missions = new List<MiteNiaMission>();
    public static UserProfile PlayerProfile = new UserProfile();

    /// <summary>
    /// Raised on the main thread after a game's channel reported a change and the game and missions
    /// have been fetched again; playerEventDelegate likewise for the player's own channel.
    /// </summary>
    public static Action gameEventDelegate;
    public static Action playerEventDelegate;

    /// <summary>
    /// The service UUID of the Bluetooth socket between a phone and its HUD.
    /// </summary>
    public static string AssassinHUD_UUID = "5A3E0C4B-6F2D-4E8A-9B17-0D4C2E6F8A31";

    [UxInspectInfo("The analytics object each screen is logged to")]
    [SerializeField]
    public GoogleAnalyticsV3 ga;

    [UxInspectInfo("Keep scanning for the remembered Lyter and LyteStrip and connect them")]
    [SerializeField]
    public bool AutoScan = true;

    // Shield state reported by the phone to the HUD.
    public bool UsingShield;
    public float ShieldEnergy;

    private const string PubNubPublishKey = "mitenia";
    private const string PubNubSubscribeKey = "mitenia";
    private static Pubnub PubNubClient = null;
    private static List<string> SubscribedChannels = new List<string>();

    /// <summary>
    /// Events arrive on PubNub's threads and are handled in Update; an event seen before is dropped.
    /// </summary>
    private static ConcurrentQueue<KeyValuePair<string, PubNubEvent>> PendingEvents = new ConcurrentQueue<KeyValuePair<string, PubNubEvent>>();
    private static HashSet<PubNubEvent> ReceivedEvents = new HashSet<PubNubEvent>();

    /// <summary>
    /// The last mission list the server sent, mapped again once the games it names are known.
    /// </summary>
    private List<MiteNiaMissionInfoResponse> LastMissionInfo = new List<MiteNiaMissionInfoResponse>();

    /// <summary>
    /// With a stored session, loads the profile, then the missions and the games they name.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        if (MiteNiaManager.Instance.HasAccessToken())
        {
            GetPlayerProfile((StatusCode, www, result, UserData) =>
            {
                if (result == MiteNiaManager.MiteNiaResult.Success)
                {
                    GetPlayerMissionInfo(null);
                }
            }, null);
        }
    }

    public void Update()
    {
        KeyValuePair<string, PubNubEvent> Pending;
        while (PendingEvents.TryDequeue(out Pending))
        {
            if (!ReceivedEvents.Add(Pending.Value))
            {
                continue;
            }
            string GameCode = Pending.Key;
            MiteNiaManager.ActionPerformList.Enqueue(() => HandleEvent(GameCode));
        }

        if (AutoScan && MiteNiaManager.HasInstance())
        {
            if (!MiteNiaManager.Instance.IsScanning())
            {
                MiteNiaManager.Instance.StartDeviceScan(true);
            }
            ConnectRememberedDevice(MiteNiaManager.LyterAddress, MiteNiaManager.LyterConnectionID);
            ConnectRememberedDevice(MiteNiaManager.LyteStripAddress, MiteNiaManager.LyteStripConnectionID);
        }
    }

    private void ConnectRememberedDevice(string DeviceAddress, int ConnectionID)
    {
        if (string.IsNullOrEmpty(DeviceAddress) || ConnectionID > 0 || BluetoothManager.GetDeviceIndex(DeviceAddress) < 0)
        {
            return;
        }
        if (BluetoothManager.IsConnecting(DeviceAddress) || BluetoothManager.GetConnectionIDFromAddress(DeviceAddress) > 0)
        {
            return;
        }
        MiteNiaManager.Instance.ConnectDevice(DeviceAddress);
    }

    /// <summary>
    /// A game channel's event refreshes that game, a player channel's (null code) the missions; then
    /// the matching delegate is raised.
    /// </summary>
    private void HandleEvent(string GameCode)
    {
        if (GameCode != null)
        {
            GetGameInfo(GameCode, (StatusCode, www, result, UserData) =>
            {
                GetPlayerMissionInfo((MissionStatus, MissionWWW, MissionResult, MissionData) =>
                {
                    if (gameEventDelegate != null)
                    {
                        gameEventDelegate();
                    }
                });
            });
        }
        else
        {
            GetPlayerMissionInfo((StatusCode, www, result, UserData) =>
            {
                if (playerEventDelegate != null)
                {
                    playerEventDelegate();
                }
            });
        }
    }

    private void Request(MiteNiaManager.HTTPRequestType RequestType, string Path, List<Tuple<string, string>> Fields,
        Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback, object UserData, Func<WWW, bool> ReadResponse)
    {
        MiteNiaManager.Instance.MakeHTTPRequest(RequestType, MiteNiaManager.MiteNiaAssassinServer + Path,
            Fields ?? new List<Tuple<string, string>>(), Callback, UserData, ReadResponse);
    }

    public void PerformUserSignIn(Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback, object UserData)
    {
        MiteNiaManager.Instance.MiteniaGetSessionToken(Callback, UserData);
    }

    public void GetPlayerProfile(Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback, object UserData)
    {
        Request(MiteNiaManager.HTTPRequestType.Get, "/profiles", null, Callback, UserData, www =>
        {
            MiteNiaPlayerProfileResponse Response = new MiteNiaPlayerProfileResponse();
            if (!UxMiniJSONDecorator.DecorateObjectFromJSON(www.text, Response))
            {
                return false;
            }
            PlayerProfile = new UserProfile();
            PlayerProfile.UserID = Response.user_id;
            PlayerProfile.Alias = Response.alias;
            PlayerProfile.Email = Response.email;
            PlayerProfile.FirstName = Response.first_name;
            PlayerProfile.LastName = Response.last_name;
            PlayerProfile.AuthCode = Response.auth_key;
            PlayerProfile.PictureURL = Response.image_url;
            PlayerProfile.PlayerChannel = Response.channel_name;
            Subscribe(Response.channel_name, null);
            return true;
        });
    }

    public void CreateGame(string Name, int GameType, Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback, object UserData)
    {
        List<Tuple<string, string>> Fields = new List<Tuple<string, string>>();
        Fields.Add(Tuple.Create("name", Name));
        Fields.Add(Tuple.Create("game_type", GameType.ToString()));
        Request(MiteNiaManager.HTTPRequestType.Post, "/games", Fields, Callback, UserData,
            www => UxMiniJSONDecorator.DecorateObjectFromJSON(www.text, new MiteNiaCreateGameResponse()));
    }

    /// <summary>
    /// Joins, then fetches the game so that FindGameBeingPlayed finds it when the callback runs.
    /// </summary>
    public void JoinGame(string GameCode, Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback, object UserData)
    {
        Request(MiteNiaManager.HTTPRequestType.Post, "/games/" + WWW.EscapeURL(GameCode) + "/join", null, (StatusCode, www, result, Data) =>
        {
            if (result == MiteNiaManager.MiteNiaResult.Success)
            {
                GetGameInfo(GameCode, Callback, UserData);
            }
            else if (Callback != null)
            {
                Callback(StatusCode, www, result, UserData);
            }
        }, null, www => UxMiniJSONDecorator.DecorateObjectFromJSON(www.text, new MiteNiaJoinGameResponse()));
    }

    public void GetGameInfo(string GameCode, Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback)
    {
        GetGameInfo(GameCode, Callback, null);
    }

    public void GetGameInfo(string GameCode, Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback, object UserData)
    {
        Request(MiteNiaManager.HTTPRequestType.Get, "/games/" + WWW.EscapeURL(GameCode), null, Callback, UserData, ReadGameInfo);
    }

    public void StartGame(string GameCode, Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback)
    {
        Request(MiteNiaManager.HTTPRequestType.Post, "/games/" + WWW.EscapeURL(GameCode) + "/start", null, Callback, null, ReadGameInfo);
    }

    public void EndGame(string GameCode, Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback)
    {
        Request(MiteNiaManager.HTTPRequestType.Post, "/games/" + WWW.EscapeURL(GameCode), DeleteFields(), Callback, null, ReadGameInfo);
    }

    /// <summary>
    /// WWW only sends GET and POST, so a DELETE goes as a POST that names the method, as the
    /// server's framework expects.
    /// </summary>
    private static List<Tuple<string, string>> DeleteFields()
    {
        List<Tuple<string, string>> Fields = new List<Tuple<string, string>>();
        Fields.Add(Tuple.Create("_method", "delete"));
        return Fields;
    }

    /// <summary>
    /// Quits every cached game on the server and forgets the games and missions at once.
    /// </summary>
    public void QuitAllGames()
    {
        foreach (MiteNiaGame Game in GamesBeingPlayed)
        {
            Request(MiteNiaManager.HTTPRequestType.Post, "/games/" + WWW.EscapeURL(Game.GameInviteCode) + "/join", DeleteFields(), null, null, null);
            Unsubscribe(Game.GameChannel);
        }
        GamesBeingPlayed.Clear();
        Missions.Clear();
        LastMissionInfo.Clear();
    }

    public void GetPlayerMissionInfo(Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback)
    {
        GetPlayerMissionInfo(Callback, null);
    }

    /// <summary>
    /// Replaces Missions with the server's list; games that the missions name and that aren't cached
    /// yet are fetched before the callback runs.
    /// </summary>
    public void GetPlayerMissionInfo(Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Callback, object UserData)
    {
        Request(MiteNiaManager.HTTPRequestType.Get, "/missions", null, (StatusCode, www, result, Data) =>
        {
            List<string> UnknownGames = new List<string>();
            foreach (MiteNiaMissionInfoResponse Info in LastMissionInfo)
            {
                if (FindGameBeingPlayed(Info.game_id) == null && !UnknownGames.Contains(Info.game_id))
                {
                    UnknownGames.Add(Info.game_id);
                }
            }
            if (result != MiteNiaManager.MiteNiaResult.Success || UnknownGames.Count == 0)
            {
                if (Callback != null)
                {
                    Callback(StatusCode, www, result, UserData);
                }
                return;
            }
            int Remaining = UnknownGames.Count;
            foreach (string GameCode in UnknownGames)
            {
                GetGameInfo(GameCode, (GameStatus, GameWWW, GameResult, GameData) =>
                {
                    if (--Remaining == 0)
                    {
                        if (Callback != null)
                        {
                            Callback(StatusCode, www, result, UserData);
                        }
                    }
                });
            }
        }, null, www =>
        {
            List<MiteNiaMissionInfoResponse> Response = new List<MiteNiaMissionInfoResponse>();
            if (!UxMiniJSONDecorator.DecorateObjectFromJSON(www.text, Response))
            {
                return false;
            }
            LastMissionInfo = Response;
            MapMissions();
            return true;
        });
    }

    public MiteNiaGame FindGameBeingPlayed(string GameCode)
    {
        foreach (MiteNiaGame Game in GamesBeingPlayed)
        {
            if (Game != null && string.Compare(Game.GameInviteCode, GameCode, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Game;
            }
        }
        return null;
    }

    public List<MiteNiaMission> FindMissionsForGame(string GameCode)
    {
        return Missions.FindAll(Mission => string.Compare(Mission.GameCode, GameCode, StringComparison.OrdinalIgnoreCase) == 0);
    }

    /// <summary>
    /// The game's mission against another player, else its first one, else null.
    /// </summary>
    public MiteNiaMission GetMissionInfoForGame(string GameCode)
    {
        List<MiteNiaMission> GameMissions = FindMissionsForGame(GameCode);
        MiteNiaMission Hunting = GameMissions.Find(Mission => Mission.Target.UserID != PlayerProfile.UserID);
        return Hunting ?? (GameMissions.Count > 0 ? GameMissions[0] : null);
    }

    /// <summary>
    /// Reads a game info reply into its cached MiteNiaGame; the status is set last, through its
    /// property, so that the winner check sees the final players.
    /// </summary>
    private bool ReadGameInfo(WWW www)
    {
        MiteNiaGameInfoResponse Response = new MiteNiaGameInfoResponse();
        if (!UxMiniJSONDecorator.DecorateObjectFromJSON(www.text, Response) || string.IsNullOrEmpty(Response.game_code))
        {
            return false;
        }
        MiteNiaGame Game = FindGameBeingPlayed(Response.game_code);
        if (Game == null)
        {
            Game = new MiteNiaGame();
            Game.GameInviteCode = Response.game_code;
            GamesBeingPlayed.Add(Game);
        }
        Game.GameName = Response.name;
        Game.GameInviteCodeURL = Response.game_code_url;
        Game.GameChannel = Response.channel_name;
        Game.GameType = Response.game_type;
        Game.CreatorID = Response.creator_id;
        Game.StartTime = ToUnixSeconds(Response.game_starttime);
        Game.MissionStartTime = ToUnixSeconds(Response.mission_starttime);
        Game.EndTime = ToUnixSeconds(Response.game_endtime);

        Game.Players.RemoveAll(Player => !Response.players.Exists(Info => Info.id == Player.PlayerID));
        foreach (MiteNiaPlayerInfoResponse Info in Response.players)
        {
            Game.AddPlayer(Info.id, Info.user_id, Info.alias, Info.image_url, Info.status, Info.score, Info.distance, Info.bearing);
            if (Info.user_id == PlayerProfile.UserID)
            {
                Game.CurrentPlayerID = Info.id;
            }
        }
        // Missions read before these players were known get their targets' player IDs now.
        MapMissions();
        Game.GameStatus = Response.status;
        Subscribe(Game.GameChannel, Game.GameInviteCode);
        return true;
    }

    /// <summary>
    /// Rebuilds Missions from the last reply; each target is the game's player with that user ID,
    /// with the distance and bearing the mission gives.
    /// </summary>
    private void MapMissions()
    {
        Missions.Clear();
        foreach (MiteNiaMissionInfoResponse Info in LastMissionInfo)
        {
            MiteNiaMission Mission = new MiteNiaMission();
            Mission.MissionID = Info.id;
            Mission.GameCode = Info.game_id;
            Mission.Status = Info.status;
            Mission.MissionStartTime = ToUnixSeconds(Info.mission_starttime);
            Mission.MissionEndTime = ToUnixSeconds(Info.mission_endtime);

            MiteNiaGame Game = FindGameBeingPlayed(Info.game_id);
            MiteNiaPlayer Player = Game != null ? Game.Players.Find(Candidate => Candidate.UserID == Info.target_id) : null;
            Mission.Target = new MiteNiaPlayer();
            Mission.Target.UserID = Info.target_id;
            Mission.Target.PlayerID = Player != null ? Player.PlayerID : 0;
            Mission.Target.Status = Player != null ? Player.Status : 0;
            Mission.Target.Score = Player != null ? Player.Score : 0;
            Mission.Target.Alias = Info.target_alias;
            Mission.Target.PictureURL = Info.target_image;
            Mission.Target.Distance = Info.target_distance;
            Mission.Target.Bearing = Info.target_bearing;
            Missions.Add(Mission);
        }
    }

    /// <summary>
    /// The server's times are Unix seconds or ISO 8601 text; an empty time is 0.
    /// </summary>
    private static int ToUnixSeconds(string Time)
    {
        int Seconds;
        if (string.IsNullOrEmpty(Time))
        {
            return 0;
        }
        if (int.TryParse(Time, out Seconds))
        {
            return Seconds;
        }
        DateTime Parsed = DateTime.Parse(Time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        return (int)(Parsed - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    /// <summary>
    /// Listens on a channel once; GameCode is null for the player's own channel.
    /// </summary>
    private static void Subscribe(string Channel, string GameCode)
    {
        if (string.IsNullOrEmpty(Channel) || SubscribedChannels.Contains(Channel))
        {
            return;
        }
        if (PubNubClient == null)
        {
            PubNubClient = new Pubnub(PubNubPublishKey, PubNubSubscribeKey);
        }
        PubNubClient.AuthenticationKey = PlayerProfile.AuthCode;
        SubscribedChannels.Add(Channel);
        PubNubClient.Subscribe<string>(Channel, Message =>
        {
            PubNubEvent Event = new PubNubEvent();
            if (UxMiniJSONDecorator.DecorateObjectFromJSON(Message, Event))
            {
                PendingEvents.Enqueue(new KeyValuePair<string, PubNubEvent>(GameCode, Event));
            }
        }, Connected => Debug.Log("Listening on channel " + Connected), Error => Debug.Log("PubNub error on " + Error.Channel + ": " + Error.Message));
    }

    private static void Unsubscribe(string Channel)
    {
        if (PubNubClient != null && SubscribedChannels.Remove(Channel))
        {
            PubNubClient.Unsubscribe<string>(Channel);
        }
    }
}
