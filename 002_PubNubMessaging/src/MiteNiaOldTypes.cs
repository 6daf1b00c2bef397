using System.Collections.Generic;
using UnityEngine;

public class MiteNiaMission
{
    public int MissionID;
    public string GameCode;
    public MiteNiaPlayer Target;
    public string MissionType;
    public int MissionValue;
    public int MissionStartTime;
    public int MissionEndTime;
    public int Status;
}

public class MiteNiaProximity
{
    public string DeviceID;
    public int Status;
}

public class MiteNiaGame
{
    public int CurrentPlayerID;
    public string GameName;
    
    public int gameStatus;
    public int GameStatus
    {
        get { return gameStatus; }
        // With Bluetooth LE, the winner check runs when SignalWin is already set or the status
        // moves from 551 to 553. It compares against the old value, so the assignment at the end
        // must stay last.
        set
        {
            if (BluetoothManager.HasBluetoothLE())
            {
            
                //This logic just checks at the end and determines a winner.
                if (SignalWin || (gameStatus == (int)GameEventTypes.GAME_STATUS_ACTIVE && value == (int)GameEventTypes.GAME_STATUS_ENDED))
                {
                    // Starting at -1 makes the first scored player the leader, so every later one
                    // with the same score counts as a tie.
                    int HighestScore = -1;
                    int HighestScoreIndex = 0;
                    // Counts later players who match the current top score; it resets when a new
                    // leader appears.
                    int NumWithSameScore = 0;


                    int i = 0;
                    for( ; i < Players.Count; ++i){
                        if(Players[i].Score > HighestScore){
                            HighestScoreIndex = i;
                            HighestScore = Players[i].Score;
                            NumWithSameScore = 0;
                        }
                        else if(Players[i].Score == HighestScore){
                            NumWithSameScore++;
                        }
                        // A -1 score ends the scan before every player is checked. That sends
                        // control to the else branch.
                        if(Players[i].Score == -1)
                            break;
                    }
                    // With no players read yet there is no winner to name, so the check waits as
                    // for a missing score.
                    if(i >= Players.Count && Players.Count > 0)
                    {
                        // A draw is announced when any other player matches the top score.
                        if (NumWithSameScore > 0)
                        {
                            UxSingletonBehaviour<LS_UIManager>.Instance.PopupAlert("The operation was a draw", null);
                        }
                        else
                        {
                            UxSingletonBehaviour<LS_UIManager>.Instance.PopupAlert("The operation has been won by " + Players[HighestScoreIndex].Alias, null);
                        }
                    }
                    else
                    {
                        // The incomplete scan or empty list leaves SignalWin set, so the next status
                        // assignment repeats the check whatever the status values are.
                        SignalWin = true;

                        UxSingletonBehaviour<AssassinGameManager>.Instance.GetGameInfo(GameInviteCode, null, null);
                    }
                }
            }

            gameStatus = value;
        }
    }

    public string CurrentTargetID;

    public string GameInviteCode;
    public string GameInviteCodeURL;
    public string GameChannel;
    public int GameType;
    public int StartTime;
    public int EndTime;
    public int MissionStartTime;
    public int CreatorID;
    public bool SignalWin = false;

    public List<MiteNiaPlayer> Players = new List<MiteNiaPlayer>();

    /// <summary>
    /// Returns null when no player has that ID.
    /// </summary>
    public MiteNiaPlayer GetPlayer(int CurrentPlayerID)
    {

        int ndx = GetPlayerIndex(CurrentPlayerID);

        if (ndx == -1)
        {
            return null;
        }

        return Players[ndx];
    }

    /// <summary>
    /// Linear search that returns the first match, or -1 when absent.
    /// </summary>
    public int GetPlayerIndex(int CurrentPlayerID)
    {
        for (int i = 0; i < Players.Count; i++)
        {
            if (Players[i].PlayerID == CurrentPlayerID)
                return i;
        }

        return -1;
    }

    public bool HasPlayer(int CurrentPlayerID)
    {
        return !(GetPlayerIndex(CurrentPlayerID) == -1);
    }

    /// <summary>
    /// Adds the player.
    /// </summary>
    /// <returns><c>true</c>, if player was added, <c>false</c> otherwise.</returns>
    /// <param name="NewPlayerID">New player ID.</param>
    /// <param name="UserID">User ID.</param>
    /// <param name="Alias">Alias.</param>
    /// <param name="PictureURL">Picture URL.</param>
    /// <param name="Status">Status.</param>
    /// <param name="Score">Score.</param>
    /// <param name="Distance">Distance.</param>
    /// <param name="Bearing">Bearing.</param>
    public bool AddPlayer(int NewPlayerID, int UserID, string Alias, string PictureURL, int Status, int Score, float Distance, float Bearing)
    {
        // Acts as an upsert: an existing ID has all fields overwritten. It always returns true.
        int ndx = GetPlayerIndex(NewPlayerID);

        if (ndx == -1)
        {
            //We didn't find them, so add them.
            ndx = Players.Count;
            Players.Add(new MiteNiaPlayer());
        }
            
        //Setup the info
        Players[ndx].PlayerID = NewPlayerID;
        Players[ndx].UserID = UserID;
        Players[ndx].Alias = Alias;
        Players[ndx].PictureURL = PictureURL;
        Players[ndx].Status = Status;
        Players[ndx].Score = Score;
        Players[ndx].Distance = Distance;
        Players[ndx].Bearing = Bearing;

        return true;
    }

    /// <summary>
    /// Removes the player.
    /// </summary>
    /// <returns><c>true</c>, if player was removed, <c>false</c> otherwise.</returns>
    /// <param name="NewPlayerID">New player ID.</param>
    public bool RemovePlayer(int NewPlayerID)
    {
        // Removes only the first player with that ID. Returns false when none matches.
        int ndx = GetPlayerIndex(NewPlayerID);

        if (ndx == -1)
            return false;

        Players.RemoveAt(ndx);

        return true;
    }
}
