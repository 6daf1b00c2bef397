/*
 * ExecuteButtonController.C#
 * 
 * This is attached to the Execute button on the attempt to infect screen. It will
 * tween it off when hidden, and tween it back on when shown.
 * 
 */

using UnityEngine;
using Holoville.HOTween;

//--------------------------------
// ExecuteButtonController - controls the execute button
//--------------------------------
public class ExecuteButtonController : MonoBehaviour 
{


	public void TweenOn()
	{
		gameObject.SetActive(true);
		gameObject.transform.localScale = new Vector3(1.0f, 0, 1.0f);
		HOTween.To(gameObject.transform, .3f, new TweenParms().Prop("localScale", Vector3.one).Ease (EaseType.EaseOutBack));
	}
	/// <summary>
	/// Shrinks the height to zero and deactivates the object only once the tween ends, so the
	/// animation stays visible.
	/// </summary>
	public void TweenOff()
	{
		HOTween.To(gameObject.transform, .2f, new TweenParms().Prop("localScale", new Vector3(1.0f, 0, 1.0f)).Ease (EaseType.EaseInBack).OnComplete(Hide));
	}


	private void Hide()
	{
		gameObject.SetActive(false);
	}
}
