/*
 * Slides the shield panel in and out horizontally, spins a reticle while it is shown, and fills a
 * meter from a value. IsCurrentlyActive blocks repeated calls and also ends the reticle's
 * self-repeating rotation.
 */
using UnityEngine;
using Holoville.HOTween;

public class ShieldDisplay : MonoBehaviour 
{
	public UISprite ShieldMeterSprite;
	public GameObject ShieldGameObject;
	public GameObject EmptyShieldIcon;
	public UISprite ReticleSprite;
	
	/// <summary>
	/// Starts true, so a TweenOn before the first TweenOff does nothing.
	/// </summary>
	private bool IsCurrentlyActive = true;
	
	private Vector3 positionActive = new Vector3(-90, 100, 0);
	private Vector3 positionInactive = new Vector3(150, 100, 0);
	
	public void TweenOn()
	{
		
		if (IsCurrentlyActive == false)
		{
			IsCurrentlyActive = true;
			RotateReticle();
			gameObject.SetActive(true);
			// A slide-out still pending would hide the shield again.
			HOTween.Kill(ShieldGameObject.transform);
			ShieldGameObject.transform.localPosition = positionInactive;
			HOTween.To(ShieldGameObject.transform, .3f, new TweenParms().Prop("localPosition", positionActive).Ease (EaseType.EaseOutQuad));
		}
	}
	
	public void TweenOff()
	{
		if (IsCurrentlyActive == true)
		{
			HOTween.To(ShieldGameObject.transform, .2f, new TweenParms().Prop("localPosition", positionInactive).Ease (EaseType.EaseInQuad).Delay(.2f).OnComplete(Hide));
			IsCurrentlyActive = false;
		}
	}
	
	private void Hide()
	{
		gameObject.SetActive(false);
	}
	
	
	private void RotateReticle()
	{
		if (IsCurrentlyActive == true)
		{
			// Picks one of four right-angle orientations (0, 90, 180 or 270 degrees), and each
			// turn lasts 0.6 to 1.6 seconds. On completion it schedules the next turn, until
			// TweenOff clears the flag.
			Vector3 orientation = new Vector3(0, 0, 90 * Random.Range(0, 4));
			HOTween.To(ReticleSprite.transform, .6f + Random.value, new TweenParms().Prop("eulerAngles", orientation).Ease (EaseType.EaseOutQuart).OnComplete(RotateReticle));
		}
	}
	
	public void setShieldAmount(float value)
	{
		ShieldMeterSprite.fillAmount = value;
		
		// Only a value of exactly zero shows the empty icon.
		if (value == 0)
		{
			EmptyShieldIcon.SetActive(true);
		}
		else
		{
			EmptyShieldIcon.SetActive(false);
		}
	}

}
