/*
 * Plain public fields for one user's identity, names, email, picture link, auth code and channel.
 */
using UnityEngine;

public class UserProfile {

    public int UserID;
    public string Alias;
    public string FirstName;
    public string LastName;
    public string Email;
    public string AuthCode;
    public string PictureURL;
    public string PlayerChannel;
}
