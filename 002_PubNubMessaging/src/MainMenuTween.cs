/*
 * Tweens the menu's scale and widget alpha in or out within a fraction of a second, and staggers
 * the tech buttons' entrance.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class MainMenuTween : MonoBehaviour {

	public List<TechButton> TechButtons;

	public void tweenOn()
	{
		HOTween.To(gameObject.transform, .3f, new TweenParms().Prop("localScale", Vector3.one).Ease (EaseType.EaseOutQuad));
		HOTween.To(gameObject.GetComponent<UIWidget>(), .3f, new TweenParms().Prop("alpha", 1.0f));
		for (int i = 0; i < TechButtons.Count; i++)
		{
			// The delay is 0.2 s plus 0.1 s per index, so button 0 starts at 0.2 s and button 3 at
			// 0.5 s.
			TechButtons[i].TweenOn(.1f * i + .2f);	//Buttons also pass in a delay to keep buttons in staggered formation
		}
	}
	public void tweenOff()
	{
		// The off state shrinks to 85% scale and fades to 0.1 alpha instead of deactivating the
		// object.
		HOTween.To(gameObject.transform, .4f, new TweenParms().Prop("localScale", Vector3.one * .85f).Ease (EaseType.EaseOutQuad));
		HOTween.To(gameObject.GetComponent<UIWidget>(), .3f, new TweenParms().Prop("alpha", .1f));
		
		Debug.Log("main menu tweening off");
	}
}
