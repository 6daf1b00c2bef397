using UnityEngine;

/// <summary>
/// A Score of -1 stops the winner scan in MiteNiaGame.GameStatus.
/// </summary>
public class MiteNiaPlayer
{
    public int UserID;
    public int PlayerID;
    public string Alias;
    public int Status;
    public string PictureURL;
    public int Score;
    public float Distance;
    public float Bearing;

}
