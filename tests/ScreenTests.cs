/*
 * Checks screen behaviour frame by frame. It covers how LS_UIManager clones and wires screen
 * prefabs, fades and scales run by World.Frames, whose second argument is the seconds each frame
 * advances, the looping background, the shield, execute and reticle tweens, and the map's request
 * and UV window driven by the location environment variables. Further tests cover the eliminated
 * stamp, screens missing their data, the screen stack and the sound channel limits. Private fields
 * are read through Field.
 */
using System;
using System.Linq;
using System.Net.Http;
using Holoville.HOTween;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Screens, tweens and the map, on the engine stand-in as the scene runs them.</summary>
public class ScreenTests
{
    /// <summary>
    /// Reads a named instance field, public or not, of the object's runtime type; GetField does not
    /// return fields private to a base class, and a missing name makes GetValue run on null and
    /// throw NullReferenceException.
    /// </summary>
    private static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(target);
    }

    [Fact]
    public void AScreenIsAWiredCloneOfItsPrefabAndIsGoneOncePopped()
    {
        World.NewScene("paul");
        World.Command("send Title StartPressed");
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        World.Command("send MainMenu StartGamePressed");
        CreateGameScreen create = World.Screen<CreateGameScreen>();
        // The clone's references point at its own children, not the prefab's: GameStatus sits
        // directly under the clone.
        Assert.Same(create.transform, create.GameStatus.transform.parent);
        Assert.Equal("CreateGame(Clone)", create.name);
        // Initialization comes two frames after the push, and the create button starts fully
        // transparent.
        Assert.False(create.HasBeenInitialized);
        World.Frames(2);
        Assert.True(create.HasBeenInitialized);
        Assert.Equal(0f, create.CreateButton.GetComponent<UIWidget>().alpha);

        // One one-second frame completes the fade-in and the bottom panel's scale to one, while
        // the main menu below is neither on top nor in the dump.
        World.Frames(1, 1f);
        Assert.Equal(1f, create.CreateButton.GetComponent<UIWidget>().alpha);
        Assert.Equal(Vector3.one, create.BottomPanel.transform.localScale);
        Assert.False(World.Screen<LS_UIScreen>() is MainMenuScreen);
        Assert.DoesNotContain("MainMenu(Clone)", World.Show());

        // Back destroys the create screen by the next frame, puts the main menu back on top and
        // logs it as the latest screen.
        World.Command("send CreateGame BackButtonPressed");
        World.Frames(1);
        Assert.True(create == null);
        Assert.Same(World.Screen<MainMenuScreen>(), LS_UIManager.Instance.PeekScreen());
        Assert.Equal("MainMenu", AssassinGameManager.Instance.ga.LoggedScreens[AssassinGameManager.Instance.ga.LoggedScreens.Count - 1]);
    }

    [Fact]
    public void TheMenuAndBackgroundAnimate()
    {
        World.NewScene("quinn");
        BackgroundAnimationController background = BackgroundAnimationController.CurrentInstance;
        World.Command("send Title StartPressed");
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        MainMenuScreen menu = World.Screen<MainMenuScreen>();
        TechButton button = menu.GetComponent<MainMenuTween>().TechButtons[2];
        World.Frames(2);
        Assert.Equal(0f, button.TextObject.GetComponent<UILabel>().alpha);
        World.Frames(1, 1f);
        Assert.Equal(1f, button.TextObject.GetComponent<UILabel>().alpha);
        // The fake id label reads "//", digits and "f".
        Assert.Matches("^//\\d+f$", button.FakeIDTextObject.GetComponent<UILabel>().text);

        // Opening settings dims the menu under it to alpha 0.1 within a second.
        World.Command("send MainMenu SettingsPressed");
        World.Frames(1, 1f);
        Assert.Equal(0.1f, menu.GetComponent<UIWidget>().alpha, 3);

        // The header bars go out and back for ever, 36 seconds each way.
        World.Frames(1, 36f);
        // Each 36-second frame runs one leg and the zero-second frame after it reads the result:
        // -1000, then 0, then -1000, so the bars go out and back rather than restarting.
        World.Frames(1, 0f);
        Assert.Equal(new Vector3(-1000, 0, 0), background.HeaderBarsLeft.transform.localPosition);
        World.Frames(1, 36f);
        World.Frames(1, 0f);
        Assert.Equal(Vector3.zero, background.HeaderBarsLeft.transform.localPosition);
        World.Frames(1, 36f);
        World.Frames(1, 0f);
        Assert.Equal(new Vector3(-1000, 0, 0), background.HeaderBarsLeft.transform.localPosition);
        World.Command("send DeviceList BackButtonPressed");
    }

    [Fact]
    public void ShieldReticleAndExecuteButtonTweenOnAndOff()
    {
        World.NewScene("rosa");
        GameObject shieldObject = new GameObject("Shield");
        ShieldDisplay shield = shieldObject.AddComponent<ShieldDisplay>();
        shield.ShieldGameObject = new GameObject("ShieldGameObject");
        shield.EmptyShieldIcon = new GameObject("EmptyShieldIcon");
        shield.ShieldMeterSprite = new GameObject("Meter").AddComponent<UISprite>();
        shield.ReticleSprite = new GameObject("Reticle").AddComponent<UISprite>();
        // With no frame passed, TweenOn puts the shield object at the origin.
        shield.TweenOn();
        Assert.Equal(Vector3.zero, shield.ShieldGameObject.transform.localPosition);
        // Two 0.3-second frames finish the slide-out: the object is inactive, left at (150, 100,
        // 0); half a second after TweenOn it rests at (-90, 100, 0).
        shield.TweenOff();
        World.Frames(1, 0.3f);
        World.Frames(1, 0.3f);
        Assert.False(shieldObject.activeSelf);
        Assert.Equal(new Vector3(150, 100, 0), shield.ShieldGameObject.transform.localPosition);
        shield.TweenOn();
        World.Frames(1, 0.5f);
        Assert.Equal(new Vector3(-90, 100, 0), shield.ShieldGameObject.transform.localPosition);
        // Back on before the slide-out has run: it stays on.
        shield.TweenOff();
        World.Frames(1, 0.1f);
        shield.TweenOn();
        World.Frames(5, 0.2f);
        Assert.True(shieldObject.activeSelf);
        Assert.Equal(new Vector3(-90, 100, 0), shield.ShieldGameObject.transform.localPosition);
        // A zero amount shows the empty icon and empties the meter fill.
        shield.setShieldAmount(0);
        Assert.True(shield.EmptyShieldIcon.activeSelf);
        Assert.Equal(0f, shield.ShieldMeterSprite.fillAmount);

        // Two 0.2-second frames finish the execute button's tween off, leaving it inactive;
        // TweenOn restores its scale to one within 0.4 seconds.
        ExecuteButtonController execute = new GameObject("Execute").AddComponent<ExecuteButtonController>();
        execute.TweenOff();
        World.Frames(2, 0.2f);
        Assert.False(execute.gameObject.activeSelf);
        execute.TweenOn();
        World.Frames(1, 0.4f);
        Assert.Equal(Vector3.one, execute.transform.localScale);

        GameObject reticle = new GameObject("Reticle");
        // The reticle is added while inactive so its fields are set before it is enabled and its
        // motion starts.
        reticle.SetActive(false);
        ReticleAmbientTween ambient = reticle.AddComponent<ReticleAmbientTween>();
        ambient.InnerReticle = new GameObject("Inner");
        ambient.HashLines = new GameObject("Hash");
        reticle.SetActive(true);
        // Up to 30 one-second frames are given, stopping at the first that moves the reticle from
        // the origin.
        for (int i = 0; i < 30 && reticle.transform.localPosition == Vector3.zero; i++) World.Frames(1, 1f);
        Assert.NotEqual(Vector3.zero, reticle.transform.localPosition);
    }

    [Fact]
    public void TheDossierMapFollowsThePlayerAndTheCompassTheHeading()
    {
        World.NewScene("sam", "Title", "52.3702,4.8952");
        // Heading comes from UNITY_HEADING and the position from the location passed to NewScene;
        // two frames let LocationManager pick them up.
        Environment.SetEnvironmentVariable("UNITY_HEADING", "90");
        World.Frames(2);
        Assert.Equal(52.3702f, LocationManager.Instance.Latitude, 3);
        Assert.Equal(90f, LocationManager.Instance.Heading);

        World.Command("send Title StartPressed");
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        TargetDossierScreen dossier = (TargetDossierScreen)LS_UIManager.Instance.PushScreen("TargetDossier");
        GoogleMap map = dossier.GetComponent<GoogleMap>();
        // The map request appears in the log with the location as center, its comma URL-encoded as
        // %2C, at zoom 14.
        string log = World.Log(() => World.Until(() => map.destinationTex.mainTexture != null, "the map image"));
        Assert.Contains("center=52.3702%2C4.8952&zoom=14", log);
        // The 512-pixel image is shown through a window starting a quarter of the way in on both
        // axes.
        Assert.Equal(512, map.destinationTex.mainTexture.width);
        Assert.True(map.destinationTex.gameObject.activeSelf);
        Assert.Equal(0.25f, map.destinationTex.uvRect.x, 3);
        Assert.Equal(0.25f, map.destinationTex.uvRect.y, 3);

        Environment.SetEnvironmentVariable("UNITY_LOCATION", "52.3702,4.9052");
        // The window's x moves by 119.3 / 512, about 0.233, from 0.25 to about 0.483.
        World.Frames(2);
        // 0.01 degrees east at zoom 14 is 119 pixels, a quarter of the 512 pixel map.
        Assert.Equal(0.25f + 119.3f / 512f, map.destinationTex.uvRect.x, 2);
        // With no mission set, the dossier's target name reads "Not Available".
        Assert.Equal("Not Available", Field<UILabel>(dossier, "TargetName").text);
        // DisplayedSize becomes the window's width after a frame.
        map.DisplayedSize = 0.75f;
        World.Frames(1);
        Assert.Equal(0.75f, map.destinationTex.uvRect.width);

        // A new map releases the one it replaces.
        Material first = map.destinationTex.material;
        // Once the new map's material has replaced it, one more frame is needed before the old one
        // reports destroyed.
        map.Refresh();
        World.Until(() => map.destinationTex.material != first, "the new map");
        World.Frames(1);
        Assert.True(first == null);

        // Location turned off: no position to show.
        Environment.SetEnvironmentVariable("UNITY_LOCATION", null);
        // With UNITY_LOCATION cleared, one frame makes the manager report location unavailable.
        World.Frames(1);
        Assert.False(LocationManager.Instance.isAvailable);
    }

    [Fact]
    public void ATargetWhoQuitsIsStampedEliminatedAndTheDossierCloses()
    {
        World.NewScene("tara");
        OtherPlayer vera = new OtherPlayer("vera");
        // Three players: the creator, the app player joining by code and one more, who becomes the
        // app player's target.
        string code = GameFlowTests.NewGameOf(vera, 581);
        vera.Call(HttpMethod.Post, "/games/" + code + "/join");
        GameFlowTests.JoinByCode(code);
        OtherPlayer uma = new OtherPlayer("uma");
        uma.Call(HttpMethod.Post, "/games/" + code + "/join");
        vera.Call(HttpMethod.Post, "/games/" + code + "/start");
        World.Until(() => World.Screen<GameInfoScreen>() != null && AssassinGameManager.Missions.Count == 2, "the started ring");
        World.Settle();
        World.Command("send GameInfo MissionButtonPressed");
        World.Until(() => World.Show().Contains("TargetName: \"uma\""), "the dossier");
        TargetDossierScreen dossier = World.Screen<TargetDossierScreen>();
        GameObject stamp = Field<GameObject>(dossier, "EliminatedStamp");
        Assert.False(stamp.activeSelf);

        // When the target leaves, the stamp appears marked "TARGET", scales to one over half a
        // second, and the dossier then closes with the game info screen under it.
        uma.Call(HttpMethod.Delete, "/games/" + code + "/join");
        World.Until(() => stamp.activeSelf, "the eliminated stamp", 10f);
        Assert.Equal("TARGET", Field<UILabel>(dossier, "PlayerEliminatedType").text);
        World.Frames(1, 0.5f);
        Assert.Equal(Vector3.one, stamp.transform.localScale);
        World.Until(() => dossier == null, "the dossier to close by itself", 10f);
        Assert.NotNull(World.Screen<GameInfoScreen>());
    }

    [Fact]
    public void ScreensAndRowsWithoutTheirGameOrPlayerWaitForThem()
    {
        World.NewScene("ursula");
        World.Command("send Title StartPressed");
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        // The mission names a game code that no stored game has.
        MiteNiaMission mission = new MiteNiaMission { GameCode = "GONE", Target = new MiteNiaPlayer { Alias = "ghost" } };
        AssassinGameManager.Missions.Add(mission);
        string dossier = null;
        string log = World.Log(() =>
        {
            // A row with no player, a dossier for that mission and a queue with no game set each
            // run three frames without a NullReferenceException, and the dossier still shows the
            // target's alias.
            PlayerInfoEntry row = new GameObject("row").AddComponent<PlayerInfoEntry>();
            row.PlayerInfo = new GameObject("info").AddComponent<UILabel>();
            ((TargetDossierScreen)LS_UIManager.Instance.PushScreen("TargetDossier")).SetMission(mission);
            World.Frames(3);
            dossier = World.Show();
            LS_UIManager.Instance.PushScreen("GameQueue");
            World.Frames(3);
        });
        Assert.Contains("TargetName: \"ghost\"", dossier);
        Assert.NotNull(World.Screen<GameQueueScreen>());
        Assert.DoesNotContain("NullReferenceException", log);
    }

    [Fact]
    public void TheScreenStackFindsItsRootAndPassesOverClearedScreens()
    {
        World.NewScene("viktor");
        PlayerLoop.Clear();
        World.Root = SceneBuilder.Build("Title");
        // With RootUIObject cleared, the manager finds the scene root again within two frames.
        LS_UIManager.Instance.RootUIObject = null;
        World.Frames(2);
        Assert.Same(World.Root, LS_UIManager.Instance.RootUIObject);
        Assert.NotNull(World.Screen<TitleScreen>());

        World.Command("send Title StartPressed");
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        // Two JoinGame screens around a CreateGame now sit above the main menu; PopTo passes them
        // and reports true, and reports true again with the main menu already on top.
        LS_UIManager.Instance.PushScreen("JoinGame");
        LS_UIManager.Instance.PushScreen("CreateGame");
        LS_UIManager.Instance.PushScreen("JoinGame");
        World.Frames(2);
        Assert.True(LS_UIManager.Instance.PopTo("MainMenu"));
        Assert.True(LS_UIManager.Instance.PopTo("MainMenu"));
        Assert.True(LS_UIManager.Instance.PopScreenImmediate());
        Assert.NotNull(World.Screen<MainMenuScreen>());
    }

    [Fact]
    public void EachSoundTypeHasItsOwnLimitAndAbortingReplacesTheOldestOfItsType()
    {
        World.NewScene("tina");
        SoundManager sound = SoundManager.Instance;
        System.Collections.IDictionary types = Field<System.Collections.IDictionary>(sound, "VolumeDict");
        // VolumeDict is private and keyed by AudioType; Set changes a public field on one type's
        // settings object by reflection, so each limit applies only to that type.
        Action<SoundManager.AudioType, string, object> Set = (type, name, value) => types[type].GetType().GetField(name).SetValue(types[type], value);
        // 441000 samples at 44100 Hz in one channel make a ten-second clip, so no clip ends during
        // the test.
        Func<string, AudioClip> Clip = name => AudioClip.Create(name, 441000, 1, 44100, false);
        // The manager's AudioSources are its channels; this scene has four, as the expected arrays
        // show.
        Func<AudioSource[]> Channels = () => sound.GetComponentsInChildren<AudioSource>();

        // With music limited to one, the effect takes channel 0, the music channel 1, and the
        // other two stay empty.
        Set(SoundManager.AudioType.AUDIOTYPE_MUSIC, "MaxSimultaneous", 1);
        sound.PlaySound(Clip("shot"), SoundManager.AudioType.AUDIOTYPE_SFX);
        sound.PlaySound(Clip("theme"), SoundManager.AudioType.AUDIOTYPE_MUSIC);
        Assert.Equal(new[] { "shot", "theme", null, null }, Channels().Select(c => c.clip == null ? null : c.clip.name));

        // Below its limit a voice takes a free channel; at it, the oldest voice is replaced.
        Set(SoundManager.AudioType.AUDIOTYPE_VOICE, "MaxSimultaneous", 2);
        // The first two voices take free channels 2 and 3, the frame between them making the first
        // the older; the third, at the limit with AbortExisting set, replaces the first in channel
        // 2.
        Set(SoundManager.AudioType.AUDIOTYPE_VOICE, "AbortExisting", true);
        sound.PlaySound(Clip("first"), SoundManager.AudioType.AUDIOTYPE_VOICE);
        World.Frames(1);
        sound.PlaySound(Clip("second"), SoundManager.AudioType.AUDIOTYPE_VOICE);
        sound.PlaySound(Clip("third"), SoundManager.AudioType.AUDIOTYPE_VOICE);
        Assert.Equal(new[] { "shot", "theme", "third", "second" }, Channels().Select(c => c.clip.name));
    }
}
