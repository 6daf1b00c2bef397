/*
 * Plays whole games through the app's screens. World.Command presses buttons or sets fields by
 * name, and World.Until waits for a screen or for text in the World.Show dump, while OtherPlayer
 * objects act as the other players through HTTP calls on the /games endpoints. The helpers build
 * on each other: ToMainMenu sits under CreateGame, and OpenJoinScreen under JoinByCode, while
 * NewGameOf makes a game without the UI. State carries between steps through AssassinGameManager's
 * static lists, MiteNiaManager.SessionCookie, the "MiteNiaSession" preference and environment
 * variables the app reads, some of which tests change and restore in finally blocks.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Creating, joining and playing a game against the server stand-in, from the title screen on.</summary>
public class GameFlowTests
{
    /// <summary>
    /// Presses Start on the title and returns once the main menu is the top screen.
    /// </summary>
    private static void ToMainMenu()
    {
        World.Command("send Title StartPressed");
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
    }

    internal static string CreateGame()
    {
        ToMainMenu();
        World.Command("send MainMenu StartGamePressed");
        World.Until(() => World.Screen<CreateGameScreen>() != null, "the create screen");
        // A pushed screen reports HasBeenInitialized only after two frames, as ScreenTests shows,
        // so the press waits for them.
        World.Frames(2);
        World.Command("send CreateGame CreateGamePressed");
        // The queue screen appears before its player list is filled; a PlayerName line in the dump
        // shows the list has been read, and only then is the code label taken.
        World.Until(() => World.Screen<GameQueueScreen>() != null && World.Show().Contains("PlayerName: \""), "the game queue");
        return World.Screen<GameQueueScreen>().GameIdNumber.text;
    }

    private static void OpenJoinScreen()
    {
        ToMainMenu();
        World.Command("send MainMenu JoinGamePressed");
        World.Until(() => World.Screen<JoinGameScreen>() != null, "the join screen");
        World.Frames(2);
    }

    /// <summary>
    /// Returns the dump after the join settles, so callers can tell a stay on the join screen from
    /// a move on.
    /// </summary>
    internal static string JoinByCode(string code)
    {
        OpenJoinScreen();
        World.Command("set GameInviteCode " + code);
        World.Command("send JoinGame JoinGamePressed");
        // Stops waiting when the join screen is no longer on top, as on success, or when its
        // status has left "Joining game...", as after an unknown code.
        World.Until(() => !(World.Screen<LS_UIScreen>() is JoinGameScreen) || World.Screen<JoinGameScreen>().GameStatus.text != "Joining game...", "the join result");
        return World.Show();
    }

    /// <summary>
    /// Creates a game as the given player with the type number as form data and returns its code.
    /// The reply starts with the status the other calls check with StartsWith("200"), and its first
    /// four characters, that status and a separator, are dropped before the rest is parsed as JSON.
    /// </summary>
    internal static string NewGameOf(OtherPlayer creator, int type)
    {
        string created = creator.Call(HttpMethod.Post, "/games", "name=Ring&game_type=" + type);
        return (string)JObject.Parse(created.Substring(4))["game_code"];
    }

    [Fact]
    public void CreatingAGameSignsInAndShowsItsQueue()
    {
        World.NewScene("alice");
        string code = CreateGame();
        string screen = World.Show();
        Assert.Contains("GameIdNumber: \"" + code + "\"", screen);
        Assert.Contains("PlayerName: \"alice\"", screen);
        Assert.Contains("PlayerInfo: \"WAITING FOR GAME START\"", screen);
        // The game made from the create screen shows no start button to its creator; the next test
        // shows it starting once a second player joins.
        Assert.DoesNotContain("StartButton", screen);
        // Every screen shown is logged by name, in the order it appeared.
        Assert.Equal(new[] { "Title", "MainMenu", "CreateGame", "GameQueue" }, AssassinGameManager.Instance.ga.LoggedScreens);
        Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("MiteNiaSession")));

        GameQueueScreen queue = World.Screen<GameQueueScreen>();
        // The QR image arrives later than the screen, so the wait is on its material; its texture
        // is 256 pixels wide.
        World.Until(() => queue.QRCode.material != null, "the QR code image");
        Assert.Equal(256, queue.QRCode.material.mainTexture.width);
    }

    [Fact]
    public void AKillOrBeKilledGameStartsWhenTheSecondPlayerJoinsAndShowsItsEnd()
    {
        // The last argument sets the device location as latitude and longitude.
        World.NewScene("carol", "Title", "52.3702,4.8952");
        string code = CreateGame();
        // The second player is 0.001 degrees of latitude north of the first; a degree of latitude
        // is about 111 km, so this is about 111 m, the distance the dossier text is checked for.
        OtherPlayer dave = new OtherPlayer("dave", "52.3712", "4.8952");
        Assert.StartsWith("200", dave.Call(HttpMethod.Post, "/games/" + code + "/join"));

        World.Until(() => World.Screen<GameInfoScreen>() != null, "the game info screen");
        GameInfoScreen info = World.Screen<GameInfoScreen>();
        World.Until(() => World.Show().Contains("PlayerName: \"dave\"") && AssassinGameManager.Missions.Count == 1, "the second player and the mission");
        Assert.Contains("ACTIVE - 0 points", World.Show());
        Assert.Equal("OPERATION STARTS IN", info.CountdownLabel.text);
        World.Settle();

        World.Command("send GameInfo MissionButtonPressed");
        World.Until(() => World.Show().Contains("Your target is within 111 meters"), "the target's distance on the dossier");
        TargetDossierScreen dossier = World.Screen<TargetDossierScreen>();
        Assert.Contains("TargetName: \"dave\"", World.Show());
        // TargetDistance is private, so it is read by reflection; at this distance the ring is
        // shown with a width between 70 and 80.
        UISprite ring = (UISprite)typeof(TargetDossierScreen).GetField("TargetDistance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dossier);
        Assert.True(ring.gameObject.activeSelf);
        Assert.InRange(ring.width, 70, 80);
        World.Command("send TargetDossier BackButtonPressed");
        World.Until(() => World.Screen<GameInfoScreen>() != null, "the game info screen again");
        World.Settle();

        // Deleting the game ends it for both players; with the scores level the alert gives the
        // draw text, as equal scores do in TheWinnerIsAnnouncedWhenAWatchedGameEnds.
        Assert.StartsWith("200", dave.Call(HttpMethod.Delete, "/games/" + code));
        World.Until(() => info.CountdownLabel.text == "GAME ENDED", "the end of the game");
        Assert.StartsWith("TOP AGENT:", info.GameInfo.text);
        World.Until(() => World.Screen<AlertScreen>() != null, "the winner alert");
        Assert.Equal("The operation was a draw", World.Screen<AlertScreen>().AlertText.text);
    }

    [Fact]
    public void AKillOrBeKilledGameThatOnePlayerQuitsIsWonByTheOther()
    {
        World.NewScene("olga");
        string code = CreateGame();
        OtherPlayer pete = new OtherPlayer("pete");
        pete.Call(HttpMethod.Post, "/games/" + code + "/join");
        World.Until(() => World.Screen<GameInfoScreen>() != null && AssassinGameManager.Missions.Count == 1, "the started game");
        GameInfoScreen info = World.Screen<GameInfoScreen>();
        World.Settle();

        // Leaving a started two-player game through DELETE on /join ends it, and the player who
        // stayed is named winner with 1 point in the info label.
        Assert.StartsWith("200", pete.Call(HttpMethod.Delete, "/games/" + code + "/join"));
        World.Until(() => World.Screen<AlertScreen>() != null, "the winner alert");
        Assert.Equal("The operation has been won by olga", World.Screen<AlertScreen>().AlertText.text);
        Assert.Equal("GAME ENDED", info.CountdownLabel.text);
        Assert.Equal("TOP AGENT: olga (1 POINTS)", info.GameInfo.text);
    }

    [Fact]
    public void JoiningByCodeOrScanShowsTheQueueAndAnUnknownCodeAnError()
    {
        OtherPlayer erin = new OtherPlayer("erin");
        string code = NewGameOf(erin, 581);
        World.NewScene("frank");
        // An unknown code keeps the join screen open, its clone still in the dump, and shows the
        // connection error text; the same screen then joins a real code without being reopened.
        Assert.Contains("JoinGame(Clone)", JoinByCode("NOSUCH"));
        Assert.Equal("Error connecting to server...", World.Screen<JoinGameScreen>().GameStatus.text);

        World.Command("set GameInviteCode " + code);
        World.Command("send JoinGame JoinGamePressed");
        World.Until(() => World.Screen<GameQueueScreen>() != null, "the game queue");
        World.Until(() => World.Show().Contains("PlayerName: \"frank\""), "the player list");
        // A player who joined rather than created gets no start button.
        Assert.DoesNotContain("StartButton", World.Show());

        string other = NewGameOf(erin, 581);
        World.NewScene("grace");
        // The scan takes its text from MITENIA_QR, and the queue shown afterwards must carry the
        // code that ends that text.
        Environment.SetEnvironmentVariable("MITENIA_QR", "http://mitenia.com/AssassinGameCode/" + other);
        OpenJoinScreen();
        World.Command("send JoinGame ScanCodePressed");
        World.Until(() => World.Screen<GameQueueScreen>() != null && World.Show().Contains("PlayerName: \""), "the game queue after a scan");
        Assert.Contains("GameIdNumber: \"" + other + "\"", World.Show());
    }

    [Fact]
    public void TheCreatorStartsARingGameAndPlaysItFromTheListsAndTheDossier()
    {
        World.NewScene("heidi");
        OtherPlayer ivan = new OtherPlayer("ivan");
        string ring = NewGameOf(ivan, 581);
        Assert.StartsWith("200", ivan.Call(HttpMethod.Post, "/games/" + ring + "/join"));
        JoinByCode(ring);
        World.Until(() => World.Screen<GameQueueScreen>() != null && World.Show().Contains("ivan"), "the ring game's queue");

        // Starting by HTTP moves the app from the queue to the game info screen without any press
        // in the app.
        Assert.StartsWith("200", ivan.Call(HttpMethod.Post, "/games/" + ring + "/start"));
        World.Until(() => World.Screen<GameInfoScreen>() != null, "the game info screen");
        World.Until(() => AssassinGameManager.Missions.Count == 2, "the ring's two missions");
        World.Settle();
        World.Command("send GameInfo MissionButtonPressed");
        World.Until(() => World.Show().Contains("TargetName: \"ivan\""), "the dossier of the player she hunts");
        World.Command("send TargetDossier BackButtonPressed");
        World.Until(() => World.Screen<GameInfoScreen>() != null, "the game info screen again");

        // Popping the game info screen returns to the main menu, from where the games and missions
        // lists are checked.
        LS_UIManager.Instance.PopScreen();
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        World.Frames(2);
        World.Command("send MainMenu GamesPressed");
        // The games list row shows the raw status 551 and the count of players left.
        World.Until(() => World.Show().Contains("551 - 2 players left"), "the games list");
        World.Command("send GamesList BackButtonPressed");
        World.Frames(2);
        World.Command("send MainMenu MissionsPressed");
        World.Until(() => World.Show().Contains("MissionEntry(Clone)"), "the missions list");
        Assert.Contains("Label: \"ivan\"", World.Show());

        // ViewMission on the row opens the dossier for that mission.
        World.Command("send MissionEntry ViewMission");
        World.Until(() => World.Screen<TargetDossierScreen>() != null, "the dossier");
        World.Until(() => World.Show().Contains("TargetName: \"ivan\""), "the target");

        // When the creator deletes the game, the open dossier closes on its own and the stored
        // status becomes 553, which the games list then shows as ended with a winner.
        Assert.StartsWith("200", ivan.Call(HttpMethod.Delete, "/games/" + ring));
        World.Until(() => World.Screen<TargetDossierScreen>() == null, "the dossier to close once the game ends");
        World.Until(() => AssassinGameManager.Instance.FindGameBeingPlayed(ring).GameStatus == 553, "the ended game");
        World.Command("send MissionsList BackButtonPressed");
        World.Frames(2);
        World.Command("send MainMenu GamesPressed");
        World.Until(() => World.Show().Contains("Ended - ivan was the winner"), "the ended game in the list");
    }

    [Fact]
    public void TheCreatorOfARingGameSeesJoinsAndStartsItAndLeavingEndsADuel()
    {
        World.NewScene("wendy");
        string duel = CreateGame();
        // Leaving the queue of the game just made ends it on the server; the other player polls
        // GET until the status reads 553.
        World.Command("send GameQueue LeaveButtonPressed");
        OtherPlayer xena = new OtherPlayer("xena");
        World.Until(() => xena.Call(HttpMethod.Get, "/games/" + duel).Contains("\"status\":553"), "the left duel to end");

        string ring = null;
        // The ring game is made through the manager's API instead of the screens; the callback
        // decodes the raw reply text into a MiteNiaCreateGameResponse to get the code.
        AssassinGameManager.Instance.CreateGame("Circle", 581, (status, www, result, data) =>
        {
            MiteNiaCreateGameResponse created = new MiteNiaCreateGameResponse();
            UxMiniJSONDecorator.DecorateObjectFromJSON(www.text, created);
            ring = created.game_code;
        }, null);
        World.Until(() => ring != null, "the ring game");
        bool joined = false;
        AssassinGameManager.Instance.JoinGame(ring, (status, www, result, data) => joined = true, null);
        World.Until(() => joined, "the join");
        // The queue is pushed directly and pointed at the game with SetGameID; as creator of this
        // game the player sees the start button.
        GameQueueScreen queue = (GameQueueScreen)LS_UIManager.Instance.PushScreen("GameQueue");
        queue.SetGameID(ring);
        World.Until(() => World.Show().Contains("PlayerName: \"wendy\""), "the ring's queue");
        Assert.Contains("StartButton", World.Show());

        xena.Call(HttpMethod.Post, "/games/" + ring + "/join");
        // A player who joins by HTTP appears without any press, so the queue refreshes on its own.
        World.Until(() => World.Show().Contains("PlayerName: \"xena\""), "the joined player, without a press");
        World.Command("send GameQueue StartButtonPressed");
        World.Until(() => World.Screen<GameInfoScreen>() != null, "the started game's info");
        Assert.Equal(551, AssassinGameManager.Instance.FindGameBeingPlayed(ring).GameStatus);
    }

    [Fact]
    public void OnlyOneGameAtATimeUnlessThePlayerQuitsTheOld()
    {
        World.NewScene("judy");
        string first = CreateGame();
        // Returns to the main menu while the first game is still being played.
        LS_UIManager.Instance.PopScreen();
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        World.Frames(2);
        World.Command("send MainMenu StartGamePressed");
        World.Until(() => World.Screen<CreateGameScreen>() != null, "the create screen");
        World.Frames(2);
        World.Command("send CreateGame CreateGamePressed");
        World.Frames(2);
        // A second create while a game is played raises an alert with only a Yes choice.
        Assert.Equal("Only 1 game at a time is allowed. Quit previous game?", World.Screen<AlertScreen>().AlertText.text);
        Assert.Contains("YesButton", World.Show());
        Assert.DoesNotContain("DismissButton", World.Show());

        // Yes quits the old game and creates a new one; the wait is for a six-character code in
        // the new queue, which must differ from the first, with one game left in GamesBeingPlayed.
        World.Command("send PopupAlert YesButtonPressed");
        World.Until(() => World.Screen<GameQueueScreen>() != null && World.Screen<GameQueueScreen>().GameIdNumber.text.Length == 6, "the new game's queue");
        Assert.NotEqual(first, World.Screen<GameQueueScreen>().GameIdNumber.text);
        Assert.Single(AssassinGameManager.GamesBeingPlayed);
    }

    [Fact]
    public void ARejectedSessionIsClearedAndAStoredOneIsRestored()
    {
        World.NewScene("kate");
        string code = CreateGame();
        string session = PlayerPrefs.GetString("MiteNiaSession");

        World.NewScene("kate");
        // The saved session is stored before the Title scene is built, so the app starts with it;
        // the profile alias matching the player shows it was used.
        PlayerPrefs.SetString("MiteNiaSession", session);
        PlayerLoop.Clear();
        World.Root = SceneBuilder.Build("Title");
        World.Until(() => AssassinGameManager.PlayerProfile.Alias == "kate", "the stored session's profile");

        // result starts at Success so that any change marks the callback; a session the server
        // does not know yields InvalidToken, and both the cookie and the stored preference are
        // cleared.
        MiteNiaManager.MiteNiaResult result = MiteNiaManager.MiteNiaResult.Success;
        MiteNiaManager.SessionCookie = "forged";
        PlayerPrefs.SetString("MiteNiaSession", "forged");
        AssassinGameManager.Instance.GetGameInfo(code, (status, www, r, data) => result = r);
        World.Until(() => result != MiteNiaManager.MiteNiaResult.Success, "the rejected request");
        Assert.Equal(MiteNiaManager.MiteNiaResult.InvalidToken, result);
        Assert.Null(MiteNiaManager.SessionCookie);
        Assert.Equal(string.Empty, PlayerPrefs.GetString("MiteNiaSession"));
    }

    [Fact]
    public void DeletingPlayerInformationResetsTheSession()
    {
        World.NewScene("leo");
        CreateGame();
        LS_UIManager.Instance.PopScreen();
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        World.Frames(2);
        World.Command("send MainMenu SettingsPressed");
        World.Until(() => World.Screen<DeviceList>() != null, "the settings screen");
        World.Frames(2);
        string session = MiteNiaManager.SessionCookie;
        // Deleting the player information clears the cookie and resets the profile's UserID to 0.
        World.Command("send DeviceList DeletePlayerInformation");
        World.Until(() => MiteNiaManager.SessionCookie == null, "the session to be cleared");
        Assert.Equal(0, AssassinGameManager.PlayerProfile.UserID);

        MiteNiaManager.MiteNiaResult result = MiteNiaManager.MiteNiaResult.Success;
        // The old session is put back by hand, and the server must refuse it, shown by the result
        // leaving Success.
        MiteNiaManager.SessionCookie = session;
        AssassinGameManager.Instance.GetPlayerProfile((status, www, r, data) => result = r, null);
        World.Until(() => result != MiteNiaManager.MiteNiaResult.Success, "the old session to be refused");
        World.Command("send DeviceList BackButtonPressed");
    }

    [Fact]
    public void TheWinnerIsAnnouncedWhenAWatchedGameEnds()
    {
        World.NewScene("yara");
        World.Frames(1);
        // The game is built directly, so GameStatus changes alone decide whether the winner alert
        // appears.
        MiteNiaGame game = new MiteNiaGame();
        game.AddPlayer(1, 10, "ann", "", 752, 1, -1, 0);
        game.AddPlayer(2, 20, "bea", "", 752, 4, -1, 0);
        // Going straight to 553 without passing through 551 shows no alert; going from 551 to 553
        // names the higher score, 4 against 1.
        game.GameStatus = 553;
        World.Frames(1);
        Assert.Null(World.Screen<AlertScreen>());
        game.GameStatus = 551;
        game.GameStatus = 553;
        World.Frames(1);
        Assert.Equal("The operation has been won by bea", World.Screen<AlertScreen>().AlertText.text);

        MiteNiaGame tie = new MiteNiaGame();
        // Level scores, 2 and 2, give the draw text, checked here with no frame in between.
        tie.AddPlayer(1, 10, "ann", "", 752, 2, -1, 0);
        tie.AddPlayer(2, 20, "bea", "", 752, 2, -1, 0);
        tie.GameStatus = 551;
        tie.GameStatus = 553;
        Assert.Equal("The operation was a draw", World.Screen<AlertScreen>().AlertText.text);

        // A game whose players aren't read yet defers the verdict.
        MiteNiaGame unread = new MiteNiaGame();
        unread.GameStatus = 551;
        unread.GameStatus = 553;
        Assert.True(unread.SignalWin);

        // A player without a score yet defers the verdict to the next status.
        game.AddPlayer(3, 30, "cy", "", 752, -1, -1, 0);
        game.GameStatus = 551;
        game.GameStatus = 553;
        Assert.True(game.SignalWin);
    }

    [Fact]
    public void CreatingAGameWithoutTheServerSaysSo()
    {
        World.NewScene("zack");
        World.Command("send Title StartPressed");
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        World.Command("send MainMenu StartGamePressed");
        World.Frames(2);
        // The server address comes from MITENIA_SERVER; it is pointed where no server answers and
        // put back in finally whatever the assertions do.
        string server = Environment.GetEnvironmentVariable("MITENIA_SERVER");
        PlayerPrefs.SetString("MiteNiaSession", "stored");
        Environment.SetEnvironmentVariable("MITENIA_SERVER", "http://127.0.0.1:9");
        try
        {
            World.Command("send CreateGame CreateGamePressed");
            CreateGameScreen create = World.Screen<CreateGameScreen>();
            // The status text changes as soon as the press is handled, before any reply; the
            // connection failure then turns it to ERROR CONNECTING in red.
            Assert.Equal("CREATING GAME...", create.GameStatus.text);
            World.Until(() => create.GameStatus.text == "ERROR CONNECTING", "the connection error");
            Assert.Equal(Color.red, create.GameStatus.color);
        }
        finally
        {
            Environment.SetEnvironmentVariable("MITENIA_SERVER", server);
        }

        // The sign-in gives a session that the server refuses: an error, not another login.
        CreateGameScreen screen = World.Screen<CreateGameScreen>();
        // With no stored session and an empty MITENIA_USER the next create goes through sign-in,
        // and the command hands MiteNiaManager the session token "refused".
        PlayerPrefs.SetString("MiteNiaSession", string.Empty);
        Environment.SetEnvironmentVariable("MITENIA_USER", string.Empty);
        World.Command("send CreateGame CreateGamePressed");
        World.Command("send MiteNiaManager SetSessionToken refused");
        World.Until(() => screen.GameStatus.text == "ERROR CONNECTING", "the refused sign-in");
        World.Settle();
        Assert.Equal("ERROR CONNECTING", screen.GameStatus.text);
    }

    [Fact]
    public void MissionsReadBeforeTheirGamesPlayersGetTheirTargetOnceThePlayersAreRead()
    {
        World.NewScene("liam");
        OtherPlayer nora = new OtherPlayer("nora");
        string code = NewGameOf(nora, 580);
        nora.Call(HttpMethod.Post, "/games/" + code + "/join");
        // PUBNUB_ORIGIN is saved here and restored in finally.
        string origin = Environment.GetEnvironmentVariable("PUBNUB_ORIGIN");
        // No messaging, so that only these reads happen, in this order.
        Environment.SetEnvironmentVariable("PUBNUB_ORIGIN", "http://127.0.0.1:9");
        try
        {
            bool done = false;
            // One callback serves every request; done is reset before each call and waited on
            // after it, so the reads run one at a time in this order.
            Action<int, WWW, MiteNiaManager.MiteNiaResult, object> Done = (status, www, result, data) => done = true;
            AssassinGameManager.Instance.PerformUserSignIn(Done, null);
            World.Until(() => done, "the sign-in");
            done = false;
            // This read stores the game while only its creator is in it.
            AssassinGameManager.Instance.GetGameInfo(code, Done);
            World.Until(() => done, "the game before the join");
            // A client under the scene player's alias joins by HTTP, so the app learns of the join
            // only through its later reads.
            new OtherPlayer("liam").Call(HttpMethod.Post, "/games/" + code + "/join");
            done = false;
            // Missions are read while the stored game still lacks the joined player.
            AssassinGameManager.Instance.GetPlayerMissionInfo(Done);
            World.Until(() => done, "the missions");
            done = false;
            AssassinGameManager.Instance.GetGameInfo(code, Done);
            World.Until(() => done, "the game with both players");
            MiteNiaGame game = AssassinGameManager.Instance.FindGameBeingPlayed(code);
            // After the second game read the mission's target carries the id the stored game
            // reports as CurrentPlayerID.
            Assert.Equal(game.CurrentPlayerID, AssassinGameManager.Missions.Single().Target.PlayerID);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PUBNUB_ORIGIN", origin);
        }
    }
}
