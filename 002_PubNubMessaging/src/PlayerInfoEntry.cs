/*
 * A row for one player, showing name, status text with score, a picture loaded from a URL, and an
 * alternating background color. SetPlayer stores the player and row index. Before initialization
 * it only stores them, and Initialize replays the call. Update calls SetPlayerStatus every frame,
 * and that method rewrites the label only when the player's status differs from the last one
 * written.
 */
using UnityEngine;
using System.Collections;

[UseUxInspector]
public class PlayerInfoEntry : UxBehaviour 
{
	public MiteNiaPlayer ThisPlayer;
	
	
    [SerializeField]
    [UxInspectInfo("Game Name")]
    public UILabel PlayerName;
	
	
    [UxInspectInfo("Game Name")]
    [SerializeField]
    public UILabel PlayerInfo;
	
    [SerializeField]
    [UxInspectInfo("Game Name")]
    public UITexture PlayerImage;
	
    [SerializeField]
    [UxInspectInfo("The background sprite")]
    public UISprite BackgroundSprite;

    [SerializeField]
    [UxInspectInfo("The bright color")]
    public Color BrightColor;

    [SerializeField]
    [UxInspectInfo("The dark color")]
    public Color DarkColor;
	
	/// <summary>
	/// Starts at -1, and SetPlayer resets it, so the first SetPlayerStatus for a player always
	/// writes the label.
	/// </summary>
	int LastPlayerStatus = -1;
	
	/// <summary>
	/// Kept so Initialize can replay SetPlayer with the same index.
	/// </summary>
	int LastIndex = -1;
	
	
	public override void Initialize ()
	{
		base.Initialize ();
		HasBeenInitialized = true;
		
		SetPlayer(ThisPlayer, LastIndex);
	}

	public void SetPlayer(MiteNiaPlayer player, int Index)
	{
		ThisPlayer = player;
		LastPlayerStatus = -1;
		
		LastIndex = Index;
		if( ThisPlayer != null && HasBeenInitialized) 
		{
			PlayerName.text = ThisPlayer.Alias;
			
			SetPlayerStatus();
			
			if( ! string.IsNullOrEmpty(ThisPlayer.PictureURL)) 
			{
				StartCoroutine(LoadImage(ThisPlayer.PictureURL));
			}
			
			if( BackgroundSprite != null ) 
			{
				// Odd indices get the dark color and even ones the bright color, so index 0 is
				// bright, 1 is dark, and 2 is bright.
				if( Index % 2 != 0)
				{
					BackgroundSprite.color = DarkColor;					
				}
				else
				{
					BackgroundSprite.color = BrightColor;
				}
			}
		}
	}

	public IEnumerator LoadImage(string imageUrl)
	{
    	Debug.Log("image URL is " + imageUrl);
    	WWW loader = new WWW(imageUrl);
    	yield return loader;
		
		Texture2D texture = loader.texture;
		
		// find the shader and assign it to the material
		Shader shader = Shader.Find("Unlit/Transparent Colored");
		
		if ( shader != null )
		{
			Debug.Log ("Setting textre!");
			Debug.Log("Texture is " + (texture == null));
			
			// Each load creates a new material for the texture. The white tint shows the picture's
			// colors as loaded.
			Material material = new Material( shader);
			material.mainTexture = texture;
			
			PlayerImage.material = material;
			PlayerImage.color = Color.white;
		}
	}
	
	public void Update()
	{
		// After the first write this returns early on each frame until the status changes.
		SetPlayerStatus();
	}
	
	public void SetPlayerStatus() {
		// Only a status change triggers a rewrite. A score change alone leaves the label as it is.
		if( PlayerInfo == null || ThisPlayer == null || LastPlayerStatus == ThisPlayer.Status )
		{
			return;
		}

		Debug.Log ("ThisPlayer.Status = " + ThisPlayer.Status);
		
		if(ThisPlayer.Status == (int)GameEventTypes.PLAYER_STATUS_ACTIVE) 
		{
			PlayerInfo.text = "ACTIVE";
			PlayerInfo.color = Color.white;
		} 
		else if(ThisPlayer.Status == (int)GameEventTypes.PLAYER_STATUS_READY
										|| ThisPlayer.Status == (int)GameEventTypes.PLAYER_STATUS_STANDBY ) 
		{
			PlayerInfo.text = "WAITING FOR GAME START";
			PlayerInfo.color = Color.white;
		} 
		else if(ThisPlayer.Status == (int)GameEventTypes.PLAYER_STATUS_FINISHED) 
		{
			PlayerInfo.text = "FINISHED";
			PlayerInfo.color = Color.white;
			// Finished players end up white at alpha 180 of 255, dimmer than the other states.
			PlayerInfo.color = new Color32(255, 255,255,180);
		}
		else
		{
			// Any other status value shows ELIMINATED in red.
			PlayerInfo.text = "ELIMINATED";
			
			PlayerInfo.color = Color.red;
		}
		
		
		// The score is appended when it is non-negative and the player is not waiting. For
		// example, an active player with score 4 shows "ACTIVE - 4 points".
		if(ThisPlayer.Score >= 0
					&& ThisPlayer.Status != (int)GameEventTypes.PLAYER_STATUS_READY 
					&& ThisPlayer.Status != (int)GameEventTypes.PLAYER_STATUS_STANDBY ) 
		{
	
			PlayerInfo.text = string.Format("{0} - {1} points", PlayerInfo.text, ThisPlayer.Score);
		}
		
		LastPlayerStatus = ThisPlayer.Status;
	}
}
