/*
 * Shows one mission's dossier: the target's name and picture, the time left, compass arrows toward
 * the other player, and a ring on a map sized to the target distance. Initialize subscribes to
 * game events, applies the stored mission and draws from cached data. Update then runs every
 * frame: it turns the compass, counts down, and asks the game manager for fresh mission info at
 * most every three seconds, with MissionInfoUpdated as the callback. When the mission ends, an
 * eliminated stamp pops in and the screen leaves five seconds later. Every exit goes through
 * BackButtonPressed, which pops the screen once and is retried if Update still runs 60 frames
 * later.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

[UseUxInspector]
public class TargetDossierScreen : LS_UIScreen
{
    /// <summary>
    /// The mission shown. SetMission sets it, and MissionInfoUpdated replaces it with the game
    /// manager's current copy for the same game code, which may turn it null.
    /// </summary>
    protected MiteNiaMission CurrentMission = null;

    /// <summary>
    /// Set once the screen has been popped. BackButtonPressed ignores calls while it is true, and
    /// Update clears it after 60 frames.
    /// </summary>
    bool BackButtonPressedFlag = false;

    /// <summary>
    /// Frames counted while BackButtonPressedFlag is true; reset to 0 on any frame the flag is
    /// false.
    /// </summary>
    int BackButtonPressedFrameCount = 0;

    /// <summary>
    /// Real time at which the ended mission was first seen; 0 means the exit countdown has not
    /// started.
    /// </summary>
    float StartExitTimer = 0.0f;

    [SerializeField]
    [UxInspectInfo("The image of the target")]
    private UITexture TargetImage;

    [SerializeField]
    [UxInspectInfo("The name of the target")]
    private UILabel TargetName;

    [SerializeField]
    [UxInspectInfo("The description of the target")]
    private UILabel TargetDescription;

    [SerializeField]
    [UxInspectInfo("The hours left to kill the target")]
    private UILabel HoursLeft;

    [SerializeField]
    [UxInspectInfo("The minutes left to kill the target")]
    private UILabel MinutesLeft;

    [SerializeField]
    [UxInspectInfo("The seconds left to kill the target")]
    private UILabel SecondsLeft;

    [SerializeField]
    [UxInspectInfo("Whether the player is hunted or not!")]
    private UILabel PlayerType;

    [SerializeField]
    [UxInspectInfo("The player eliminated stamp")]
    private GameObject EliminatedStamp;

    [SerializeField]
    [UxInspectInfo("The map overlay container")]
    private GameObject MapOverlayContainer;

    [SerializeField]
    [UxInspectInfo("Whether the player is hunted or not!")]
    private UILabel PlayerEliminatedType;

    [SerializeField]
    [UxInspectInfo("Player's Current Role Panel")]
    private GameObject CurrentRolePanel;

    [SerializeField]
    [UxInspectInfo("Player's Current Role")]
    private UILabel CurrentRoleText;

    [SerializeField]
    [UxInspectInfo("The sprite used to show the target distance")]
    private UISprite TargetDistance;

    [SerializeField]
    [UxInspectInfo("Target bearing")]
    private UISprite TargetBearingSprite;

    [SerializeField]
    [UxInspectInfo("Player bearing")]
    private UISprite PlayerBearingSprite;

    [SerializeField]
    [UxInspectInfo("Target role icon")]
    private UISprite TargetRoleIcon;

    /// <summary>
    /// Real time of the last mission info request. Initialize sets it, so the first poll from
    /// Update waits three seconds.
    /// </summary>
    float LastUpdate = -1.0f;

    /// <summary>
    /// True while a polled request is outstanding, so Update does not start another;
    /// MissionInfoUpdated clears it.
    /// </summary>
    bool PendingConnect = false;

    /// <summary>
    /// Code to execute when the Tween on happens.  This default does nothing,
    /// but you can overload it in your derived classes as needed.
    /// </summary>
    public override void TweenOn()
    {
        base.TweenOn();
        // After the base behaviour runs, the background header is tweened away as this screen
        // tweens on.
        BackgroundAnimationController.CurrentInstance.TweenOffHeader();
    }

    /// <summary>
    /// Initize the panel.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // Set before SetMission because SetMission only fills the labels once the screen is
        // initialized; a mission stored earlier gets applied here.
        HasBeenInitialized = true;

        SetMission(CurrentMission);

        // Ok I need to subscribe to any game events here, because if I get
        // a triggered event, I may need to back out.
        AssassinGameManager.gameEventDelegate -= this.GameEventOccurred;
        // Removing first keeps the handler registered only once, even when Initialize runs more
        // than once.
        AssassinGameManager.gameEventDelegate += this.GameEventOccurred;

        BackButtonPressedFlag = false;

        // The stamp starts hidden; Update shows it once the mission has ended.
        EliminatedStamp.SetActive(false);
        // Called directly with a success code so the compass and distance ring are drawn from
        // cached mission data before any request returns.
        MissionInfoUpdated(0, null, MiteNiaManager.MiteNiaResult.Success, null);
        // This request passes no callback; later refreshes arrive through the polling in Update.
        UxSingletonBehaviour<AssassinGameManager>.Instance.GetPlayerMissionInfo(null, null);
        // Stamping the time here makes the first poll in Update wait a full three seconds.
        LastUpdate = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// An event occurred in game manager.
    /// </summary>
    public void GameEventOccurred()
    {
    }

    /// <summary>
    /// Make sure a value is within some range, and wrap around otherwise.
    /// </summary>
    public static float wrap(float value, float lower, float upper)
    {
        // Bounds given in the wrong order are swapped first, so the result always lies in [lower,
        // upper).
        if (upper <= lower)
        {
            float tmp = upper;
            upper = lower;
            lower = tmp;
        }
        float range = upper - lower;
        // The value is shifted by whole ranges. Example with -π and π: 4 gives floor((4 + 3.1416)
        // / 6.2832) = 1, so 4 - 6.2832 = -2.2832, while π itself maps to -π.
        float numRanges = (float)(System.Math.Floor((value - lower) / range));
        return value - numRanges * range;
    }

    /// <summary>
    /// One of our web requests returned.  This is pretty useless right now
    /// unless an error ocurred that is.
    /// </summary>
    public void MissionInfoUpdated(int result, WWW www, MiteNiaManager.MiteNiaResult resultCode, object Obj)
    {
        // Cleared first so that every early return below still lets Update issue the next poll.
        PendingConnect = false;

        if (CurrentMission == null)
        {
            return;
        }
        // Reloads the mission by game code from the game manager; the screen keeps whatever comes
        // back and stops here if it is null.
        CurrentMission = UxSingletonBehaviour<AssassinGameManager>.Instance.GetMissionInfoForGame(CurrentMission.GameCode);
        if (CurrentMission == null)
        {
            return;
        }

        MiteNiaGame TheGame = UxSingletonBehaviour<AssassinGameManager>.Instance.FindGameBeingPlayed(CurrentMission.GameCode);

        // Don't update the compass if we are in a survivor game, it's confusing.
        if (TheGame == null)
        {
            return;
        }
        // In any game type other than kill-or-be-killed, only the distance ring is hidden and this
        // method leaves the compass untouched.
        if (TheGame.GameType != (int)GameEventTypes.GAME_TYPE_KILLORBEKILLED)
        {
            if (TargetDistance != null)
            {
                TargetDistance.gameObject.SetActive(false);
            }
            return;
        }

        float DistanceToTarget = 0.0f;

        // When the player is the target, the other player's entry is read instead. Players[1 -
        // PlayerIndex] maps index 0 to 1 and 1 to 0, so only the first two entries are used.
        if (CurrentMission.Target.UserID == AssassinGameManager.PlayerProfile.UserID)
        {
            int PlayerIndex = TheGame.GetPlayerIndex(CurrentMission.Target.PlayerID);
            MiteNiaPlayer NotMe = TheGame.Players[1 - PlayerIndex];
            // The target arrow shows only while a positive distance is known; 0 or less hides it.
            if (NotMe.Distance > 0.0f)
            {
                TargetBearingSprite.gameObject.SetActive(true);
            }
            else
            {
                TargetBearingSprite.gameObject.SetActive(false);
            }
            DistanceToTarget = NotMe.Distance;

            // Heading is in degrees and bearings in radians; their difference is wrapped to [-π,
            // π). Example: a heading of 350° is 6.109 rad, and a bearing of 0.2 rad gives 5.909,
            // which wraps to -0.374 rad, about -21.4° of Z rotation.
            float MyHeading = UxSingletonBehaviour<LocationManager>.Instance.Heading * Mathf.Deg2Rad;
            float TargetBearing = MyHeading - NotMe.Bearing;
            TargetBearing = wrap(TargetBearing, -Mathf.PI, Mathf.PI);

            // The player arrow points along the other player's bearing, and the role icon is reset
            // to no rotation.
            PlayerBearingSprite.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, NotMe.Bearing * Mathf.Rad2Deg));
            TargetBearingSprite.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, TargetBearing * Mathf.Rad2Deg));
            TargetRoleIcon.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
        else
        {
            if (CurrentMission.Target.Distance > 0.0f)
            {
                // The distance is truncated to whole meters, so 12.7 shows as 12.
                TargetDescription.text = "Your target is within " + (int)(CurrentMission.Target.Distance) + " meters";
                TargetBearingSprite.gameObject.SetActive(true);
            }
            else
            {
                TargetDescription.text = "Target distance unavailable";
                TargetBearingSprite.gameObject.SetActive(false);
            }
            DistanceToTarget = CurrentMission.Target.Distance;

            float MyHeading = UxSingletonBehaviour<LocationManager>.Instance.Heading * Mathf.Deg2Rad;
            float TargetBearing = MyHeading - CurrentMission.Target.Bearing;
            TargetBearing = wrap(TargetBearing, -Mathf.PI, Mathf.PI);

            TargetBearingSprite.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, TargetBearing * Mathf.Rad2Deg));
        }
        // Invalidated so the sprite redraws with its new rotation.
        TargetBearingSprite.Invalidate(true);

        // Find out the distance to the target and size the range sprite to match.
        if (TargetDistance != null)
        {
            // Sizing needs the current latitude, so the ring is hidden when location is
            // unavailable.
            if (UxSingletonBehaviour<LocationManager>.Instance.isAvailable == true)
            {
                // Get the destination rectangle.  To do this we have to reference
                // the google map object.
                GoogleMap TheMap = GetComponent<GoogleMap>();

                // Distances under 5 m, including 0 for an unknown distance, are raised to 5 m so
                // the ring keeps a visible size.
                if (DistanceToTarget < 5.0f)
                {
                    DistanceToTarget = 5.0f;
                }

                // Meters are turned into map pixels at the player's latitude. The result is
                // multiplied by 4, then scaled from texture pixels to the drawn width, assuming
                // 512 when the texture is missing. Example: 40 pixels becomes 160, and on a 400
                // wide widget over a 512 wide texture that gives 400 * 160 / 512 = 125.
                float TargetDiameter = TheMap.projection.MetersToPixels(UxSingletonBehaviour<LocationManager>.Instance.Latitude, DistanceToTarget);

                // z - x and w - y of these dimensions serve as the drawn width and height below.
                Vector4 Dimensions = TheMap.destinationTex.drawingDimensions;

                TargetDiameter *= 4.0f;
                if (TheMap.destinationTex.mainTexture == null)
                {
                    TargetDiameter = (Dimensions.z - Dimensions.x) * (TargetDiameter / 512.0f);
                }
                else
                {
                    TargetDiameter = (Dimensions.z - Dimensions.x) * (TargetDiameter / TheMap.destinationTex.mainTexture.width);
                }

                // If the distance to the target is far larger than the map, don't show it.
                if (TargetDiameter > (Dimensions.z - Dimensions.x) * 2.0f ||
                    TargetDiameter > (Dimensions.w - Dimensions.y) * 2.0f)
                {
                    TargetDistance.gameObject.SetActive(false);
                }
                else
                {
                    // A ring that passes the two-times limits above is clamped to the drawn width
                    // and height. On a 400 by 300 area, a 500 diameter passes the 800 and 600
                    // limits and ends at 300, while a 700 diameter exceeds 600 and was hidden
                    // above.
                    TargetDiameter = Mathf.Min(Dimensions.z - Dimensions.x, TargetDiameter);
                    TargetDiameter = Mathf.Min(Dimensions.w - Dimensions.y, TargetDiameter);

                    TargetDistance.gameObject.SetActive(true);

                    TargetDistance.width = (int)TargetDiameter;
                    // Height copies width so the ring stays round.
                    TargetDistance.height = TargetDistance.width;
                }
            }
            else
            {
                TargetDistance.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called every frame by Update. It recomputes the target arrow as MissionInfoUpdated does,
    /// without touching distance, text or visibility. Expects CurrentMission to be set, which
    /// Update checks before calling.
    /// </summary>
    public void UpdateCompassHeading()
    {
        // Don't update the compass if we are in a survivor game, it's confusing.
        MiteNiaGame TheGame = UxSingletonBehaviour<AssassinGameManager>.Instance.FindGameBeingPlayed(CurrentMission.GameCode);
        if (TheGame != null && TheGame.GameType == (int)GameEventTypes.GAME_TYPE_KILLORBEKILLED)
        {
            if (CurrentMission.Target.UserID == AssassinGameManager.PlayerProfile.UserID)
            {
                int PlayerIndex = TheGame.GetPlayerIndex(CurrentMission.Target.PlayerID);
                MiteNiaPlayer NotMe = TheGame.Players[1 - PlayerIndex];
                
                float MyHeading = UxSingletonBehaviour<LocationManager>.Instance.Heading * Mathf.Deg2Rad;
                float TargetBearing = MyHeading - NotMe.Bearing;
                TargetBearing = wrap(TargetBearing, -Mathf.PI, Mathf.PI);

                TargetBearingSprite.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, TargetBearing * Mathf.Rad2Deg));
            }
            else
            {
                float MyHeading = UxSingletonBehaviour<LocationManager>.Instance.Heading * Mathf.Deg2Rad;
                float TargetBearing = MyHeading - CurrentMission.Target.Bearing;
                TargetBearing = wrap(TargetBearing, -Mathf.PI, Mathf.PI);

                TargetBearingSprite.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, TargetBearing * Mathf.Rad2Deg));
            }
        }

        // Get our heading and set our picture
        PlayerBearingSprite.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, UxSingletonBehaviour<LocationManager>.Instance.Heading));

        PlayerBearingSprite.Invalidate(true);
        TargetBearingSprite.Invalidate(true);
    }

    /// <summary>
    /// Update is called once per frame, if the script is enabled.
    /// </summary>
    public void Update()
    {
        // Nothing runs until Initialize has set HasBeenInitialized.
        if (HasBeenInitialized == true)
        {
            if (CurrentMission != null)
            {
                UpdateCompassHeading();

                // if the player is the one with the target
                if (CurrentMission.Target.UserID == AssassinGameManager.PlayerProfile.UserID)
                {
                    // The role panel is shown only while the player is the mission's target.
                    CurrentRolePanel.SetActive(true);
                }
                else
                {
                    CurrentRolePanel.SetActive(false);
                }

                // end the game if necessary
                MiteNiaGame MyGame = UxSingletonBehaviour<AssassinGameManager>.Instance.FindGameBeingPlayed(CurrentMission.GameCode);

                // An ended game leaves the screen; the calls that repeat on each later frame stop
                // at the guard in BackButtonPressed.
                if (MyGame != null && MyGame.GameStatus == (int)GameEventTypes.GAME_STATUS_ENDED)
                {
                    BackButtonPressed();
                }

                if (CurrentMission.Status == (int)GameEventTypes.MISSION_STATUS_ACTIVE)
                {
                    // MissionEndTime is read as Unix time in seconds, UTC.
                    System.DateTime EndTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    EndTime = EndTime.AddSeconds(CurrentMission.MissionEndTime);

                    TimeSpan ts = EndTime - DateTime.UtcNow;

                    // Hours use the whole TotalHours, so they can pass 24, while minutes and
                    // seconds are the time components; negative parts show as 00. Example: 93725
                    // seconds left shows 26, 02, 05.
                    HoursLeft.text = string.Format("{0:00}", Mathf.Max((int)(ts.TotalHours), 0));
                    MinutesLeft.text = string.Format("{0:00}", Mathf.Max(ts.Minutes, 0));
                    SecondsLeft.text = string.Format("{0:00}", Mathf.Max(ts.Seconds, 0));
                    // Once the end time has passed, the zeros turn red.
                    if (ts.TotalSeconds >= 0.0)
                    {
                        HoursLeft.color = Color.white;
                        MinutesLeft.color = Color.white;
                        SecondsLeft.color = Color.white;
                    }
                    else
                    {
                        HoursLeft.color = Color.red;
                        MinutesLeft.color = Color.red;
                        SecondsLeft.color = Color.red;
                    }
                }

                if (CurrentMission.Status == (int)GameEventTypes.MISSION_STATUS_ENDED)
                {
                    // Deal with the exit.
                    // It's showdown time
                    if (StartExitTimer == 0.0f)
                    {
                        StartExitTimer = Time.realtimeSinceStartup;

                        if (CurrentMission.Target.UserID == AssassinGameManager.PlayerProfile.UserID)
                        {
                            PlayerEliminatedType.text = "YOU ARE";
                            CurrentRolePanel.SetActive(true);
                            CurrentRoleText.text = "YOU ARE THE TARGET";
                        }
                        else
                        {
                            PlayerEliminatedType.text = "TARGET";
                            CurrentRolePanel.SetActive(false);
                            CurrentRoleText.text = "YOU ARE THE ASSASSIN";
                        }
                        if (EliminatedStamp.activeSelf == false)
                        {
                            // The stamp starts flattened to zero height and grows to full scale
                            // over 0.3 s with an overshooting ease; this is skipped when the stamp
                            // is already showing.
                            EliminatedStamp.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
                            HOTween.To(EliminatedStamp.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
                        }
                        EliminatedStamp.SetActive(true);
                    }
                }
            }
            // Automatically exit the screen after five seconds.
            if (StartExitTimer != 0.0f && (Time.realtimeSinceStartup - StartExitTimer) > 5.0f)
            {
                BackButtonPressed();
            }

            // The backbutton is a little quirky on the motorola on android.  Handle things
            // a little differently here.
            if (BackButtonPressedFlag == true)
            {
                // BackButtonPressed returns early while the flag is set, so this count is the only
                // way a repeat press gets through.
                BackButtonPressedFrameCount++;
            }
            else
            {
                BackButtonPressedFrameCount = 0;
            }

            // If we are still here 60 frames after the back button was pressed,
            // reset the flag and press it again.
            if (BackButtonPressedFrameCount > 60)
            {
                BackButtonPressedFrameCount = 0;
                BackButtonPressedFlag = false;
                BackButtonPressed();
            }

            // See if we need to get a new update.
            if (PendingConnect == false && (Time.realtimeSinceStartup - LastUpdate) > 3.0f)
            {
                // Marked pending before the request so polls never overlap; MissionInfoUpdated
                // clears the mark.
                PendingConnect = true;
                LastUpdate = Time.realtimeSinceStartup;
                UxSingletonBehaviour<AssassinGameManager>.Instance.GetPlayerMissionInfo(MissionInfoUpdated, null);
            }
        }
    }

    /// <summary>
    /// Sets the mission, when we get it.
    /// </summary>
    public void SetMission(MiteNiaMission mission)
    {
        // The mission is stored even before initialization, and Initialize applies it later.
        CurrentMission = mission;
        if (HasBeenInitialized == true)
        {
            if (CurrentMission != null && CurrentMission.Target != null)
            {
                Debug.Log("Current mission is not null");
                TargetName.text = CurrentMission.Target.Alias;
                // Update runs at once so the role panel, timer and stamp reflect the new mission
                // without waiting a frame.
                Update();

                Debug.Log("PictureURL is " + CurrentMission.Target.PictureURL);
                // A picture is downloaded only for a non-empty URL; otherwise the old texture is
                // removed.
                if (string.IsNullOrEmpty(CurrentMission.Target.PictureURL) == false)
                {
                    // Asynchronously load the texture
                    StartCoroutine(LoadImage(CurrentMission.Target.PictureURL));
                }
                else
                {
                    // Unload the picture.
                    TargetImage.mainTexture = null;
                }
            }
            else
            {
                // A null mission or target only resets the name and description; the image and
                // timers keep their values.
                Debug.Log("Current mission is null");            
                TargetName.text = "Not Available";
                TargetDescription.text = "No Description Available";
            }
        }
    }

    /// <summary>
    /// Coroutine that waits for the download, then puts the texture in a new material using the
    /// named shader. If that shader is not found, the image stays as it was. Each call builds a new
    /// material.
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
            // Logs True when the texture is null.
            Debug.Log("Texture is " + (texture == null));
            Material material = new Material(shader);
            material.mainTexture = texture;
            TargetImage.material = material;
            TargetImage.color = Color.white;
        }
    }

    public void BackButtonPressed()
    {
        // Prevents a second pop; Update resets the flag after 60 frames to allow one retry.
        if ( BackButtonPressedFlag == true )
        {
            Debug.Log("Backbutton pressed flag is true, we are already quitting");
            return;
        }
        // Counterpart of the subscription made in Initialize.
        AssassinGameManager.gameEventDelegate -= this.GameEventOccurred;

        UxSingletonBehaviour<LS_UIManager>.Instance.PopScreen();
        Debug.Log("Setting backbutton pressed flag to true");
        // Set after the pop, so only a later call finds it set.
        BackButtonPressedFlag = true;
    }

    private void ShowMapOverlay()
    {
        MapOverlayContainer.gameObject.SetActive(true);
    }

    private void HideMapOverlay()
    {
        MapOverlayContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// The map button opens the overlay, and tapping the overlay closes it again.
    /// </summary>
    public void MapButtonPressed()
    {
        ShowMapOverlay();
    }

    public void MapOverlayPressed()
    {
        HideMapOverlay();
    }
}
