/*
 * Plays an entrance animation for a button built from a background and two labels, one of which
 * gets random text in Initialize. TweenOn makes everything transparent and shifts the background
 * 30 units right. It then slides the background back and fades everything in, with the labels
 * starting 0.1 s after the background. AutoTween plays this from Initialize with a 0.2 s delay.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class TechButton : UxBehaviour
{

    public GameObject BackgroundObject;
    public GameObject TextObject;
    public GameObject FakeIDTextObject;
    public bool AutoTween = false;

    public override void Initialize()
    {
        base.Initialize();
        InitializeFakeID();
        if (AutoTween)
        {
            TweenOn(0.2f);
        }
    }


    public void TweenOn(float delay)
    {
        // Captured before the offset so the slide ends at the layout position. A call made
        // mid-slide captures the current, shifted position instead.
        Vector3 targetPosition = BackgroundObject.transform.localPosition;
        TextObject.GetComponent<UILabel>().alpha = 0;
        FakeIDTextObject.GetComponent<UILabel>().alpha = 0;
        BackgroundObject.GetComponent<UIWidget>().alpha = 0;
        BackgroundObject.transform.localPosition = new Vector3(BackgroundObject.transform.localPosition.x + 30f, BackgroundObject.transform.localPosition.y, BackgroundObject.transform.localPosition.z);
        Holoville.HOTween.HOTween.To(BackgroundObject.transform, 0.2f, new Holoville.HOTween.TweenParms().Prop("localPosition", targetPosition).Ease(Holoville.HOTween.EaseType.EaseOutQuart).Delay(delay));
        Holoville.HOTween.HOTween.To(BackgroundObject.GetComponent<UIWidget>(), 0.2f, new Holoville.HOTween.TweenParms().Prop("alpha", 1).Ease(Holoville.HOTween.EaseType.EaseOutQuad).Delay(delay));
        // For example, with delay 0.2 the background animates from 0.2 to 0.4 s and the labels
        // from 0.3 to 0.5 s.
        Holoville.HOTween.HOTween.To(TextObject.GetComponent<UILabel>(), 0.2f, new Holoville.HOTween.TweenParms().Prop("alpha", 1).Ease(Holoville.HOTween.EaseType.EaseOutQuad).Delay(0.1f + delay));
        Holoville.HOTween.HOTween.To(FakeIDTextObject.GetComponent<UILabel>(), 0.2f, new Holoville.HOTween.TweenParms().Prop("alpha", 1).Ease(Holoville.HOTween.EaseType.EaseOutQuad).Delay(0.1f + delay));
    }

    void InitializeFakeID()
    {
        // The integer Range excludes 60000, giving text such as "//100f" up to "//59999f".
        FakeIDTextObject.GetComponent<UILabel>().text = "//" + Random.Range(100, 60000) + "f";
    }
}
