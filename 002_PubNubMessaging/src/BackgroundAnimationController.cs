/*
 * Runs endless background loops and two header transitions, all as HOTween tweens. Initialize
 * starts two self-repeating cycles, zoom in and out and the header bars sliding out and back,
 * where each leg's OnComplete starts the other leg. It then collapses the header and calls
 * TweenOnHeader to grow it in. TweenOffHeader and TweenOnHeader are public counterparts.
 * TweenOffHeader collapses the header, which HideHeader then deactivates, and zooms and fades in
 * the satellite container. TweenOnHeader hides the satellite container, reopens the header if it
 * is inactive, and restores the other container. CurrentInstance gives other code the instance
 * that most recently ran Initialize.
 */
using UnityEngine;

public class BackgroundAnimationController : UxBehaviour
{
    /// <summary>
    /// Null until Initialize runs; each later Initialize overwrites it with that instance.
    /// </summary>
    public static BackgroundAnimationController CurrentInstance;
    public GameObject SmallHashes;
    public GameObject LargeHashes;
    public GameObject Character;
    public GameObject HeaderBarsLeft;
    public GameObject HeaderBarsLeft02;
    public GameObject HeaderBarsRight;
    public GameObject HeaderContainer;
    public GameObject OverlayObject;
    public GameObject SatelliteBackgroundContainer;
    public GameObject AssassinBackgroundContainer;

    /// <summary>
    /// Seconds per zoom leg, so a full zoom cycle takes 36 s. Header bars use twice this, 36 s per
    /// leg and 72 s per full cycle.
    /// </summary>
    float tweenLength = 18.0f;

    public override void Initialize()
    {
        base.Initialize();
        CurrentInstance = this;
        TweenZoomIn();
        TweenHeaderBarsLeft();
        // Collapsing the header to zero height and deactivating it makes TweenOnHeader's
        // activeSelf check pass, so the header grows from 0 to 1 in y over 0.5 s.
        HeaderContainer.transform.localScale = new Vector3(1, 0, 1);
        HeaderContainer.gameObject.SetActive(false);
        SatelliteBackgroundContainer.SetActive(false);
        TweenOnHeader();
        OverlayObject.SetActive(false);
    }


    public void TweenOffHeader()
    {
        Debug.Log("tweening off header");
        // Collapses y over 0.25 s. HideHeader then deactivates it, which lets a later
        // TweenOnHeader reopen it.
        Holoville.HOTween.HOTween.To(HeaderContainer.transform, 0.25f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(1,0,1)).Ease(Holoville.HOTween.EaseType.EaseInQuart).OnComplete(HideHeader));

        SatelliteBackgroundContainer.SetActive(true);
        // Starts at five times normal size and shrinks to 1 over 0.9 s. EaseOutQuart makes most of
        // the shrink happen early.
        SatelliteBackgroundContainer.transform.localScale = Vector3.one * 5;
        Holoville.HOTween.HOTween.To(SatelliteBackgroundContainer.transform, 0.9f, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one).Ease(Holoville.HOTween.EaseType.EaseOutQuart));


        // Alpha is reset to 0 first, so the 0.3 s fade always starts from transparent even if an
        // earlier call left it at 1.
        SatelliteBackgroundContainer.GetComponent<UIWidget>().alpha = 0;
        Holoville.HOTween.HOTween.To(SatelliteBackgroundContainer.GetComponent<UIWidget>(), 0.3f, new Holoville.HOTween.TweenParms().Prop("alpha", 1));

        // Alpha is set to 0 and tweened to 0, so this container stays invisible while it shrinks
        // to half scale over 0.5 s.
        AssassinBackgroundContainer.GetComponent<UIWidget>().alpha = 0;
        Holoville.HOTween.HOTween.To(AssassinBackgroundContainer.GetComponent<UIWidget>(), 0.3f, new Holoville.HOTween.TweenParms().Prop("alpha", 0));
        Holoville.HOTween.HOTween.To(AssassinBackgroundContainer.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one * 0.5f).Ease(Holoville.HOTween.EaseType.EaseInQuad));
    }

    public void TweenOnHeader()
    {
        SatelliteBackgroundContainer.SetActive(false);
        // Reopens only when the header is inactive, which is after HideHeader or Initialize. If
        // the header is already shown, no scale tween starts.
        if (!HeaderContainer.gameObject.activeSelf)
        {
            HeaderContainer.gameObject.SetActive(true);
            Holoville.HOTween.HOTween.To(HeaderContainer.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one).Ease(Holoville.HOTween.EaseType.EaseOutQuad));
        }

        // Undoes TweenOffHeader's half scale, returning to 1 over 0.5 s, and fades in from 0 over
        // 0.3 s.
        Holoville.HOTween.HOTween.To(AssassinBackgroundContainer.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one).Ease(Holoville.HOTween.EaseType.EaseOutQuad));
        AssassinBackgroundContainer.GetComponent<UIWidget>().alpha = 0;
        Holoville.HOTween.HOTween.To(AssassinBackgroundContainer.GetComponent<UIWidget>(), 0.3f, new Holoville.HOTween.TweenParms().Prop("alpha", 1));
    }

    void HideHeader()
    {
        HeaderContainer.gameObject.SetActive(false);
    }
    void TweenHeaderBarsLeft()
    {
        // Only this tween chains to TweenHeaderBarsRight, which returns all three bars to the
        // origin and chains back here. All three run 36 s with the same ease, so they stay in
        // step. Each target is a whole vector, so y and z are driven to 0 as well.
        Holoville.HOTween.HOTween.To(HeaderBarsLeft.transform, tweenLength * 2, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(-1000,0,0)).Ease(Holoville.HOTween.EaseType.EaseInOutQuad).OnComplete(TweenHeaderBarsRight));
        Holoville.HOTween.HOTween.To(HeaderBarsRight.transform, tweenLength * 2, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(1000, 0, 0)).Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
        Holoville.HOTween.HOTween.To(HeaderBarsLeft02.transform, tweenLength * 2, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(2500, 0, 0)).Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
    }

    void TweenHeaderBarsRight()
    {
        Holoville.HOTween.HOTween.To(HeaderBarsLeft.transform, tweenLength * 2, new Holoville.HOTween.TweenParms().Prop("localPosition", Vector3.zero).Ease(Holoville.HOTween.EaseType.EaseInOutQuad).OnComplete(TweenHeaderBarsLeft));
        Holoville.HOTween.HOTween.To(HeaderBarsRight.transform, tweenLength * 2, new Holoville.HOTween.TweenParms().Prop("localPosition", Vector3.zero).Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
        Holoville.HOTween.HOTween.To(HeaderBarsLeft02.transform, tweenLength * 2, new Holoville.HOTween.TweenParms().Prop("localPosition", Vector3.zero).Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
    }


    void TweenZoomIn()
    {
        // Runs at the start of every zoom-in leg, so the overlay goes inactive again with alpha
        // 0.4 each cycle.
        OverlayObject.SetActive(false);
        OverlayObject.GetComponent<UIWidget>().alpha = 0.4f;
        Holoville.HOTween.HOTween.To(Character.transform, tweenLength, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one * 1.06f).Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
        Holoville.HOTween.HOTween.To(SmallHashes.transform, tweenLength, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one * 0.85f).Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
        // Character goes to 1.06, small hashes to 0.85 and large hashes to 1.2 over 18 s. Only the
        // large-hash tween chains to TweenZoomOut, which returns them to 1.0, 0.75 and 0.9 and
        // chains back here.
        Holoville.HOTween.HOTween.To(LargeHashes.transform, tweenLength, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one * 1.2f).Ease(Holoville.HOTween.EaseType.EaseInOutQuad).OnComplete(TweenZoomOut));
    }


    void TweenZoomOut()
    {
        Holoville.HOTween.HOTween.To(Character.transform, tweenLength, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one * 1.0f).Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
        Holoville.HOTween.HOTween.To(SmallHashes.transform, tweenLength, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one * 0.75f).Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
        Holoville.HOTween.HOTween.To(LargeHashes.transform, tweenLength, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.one * 0.9f).Ease(Holoville.HOTween.EaseType.EaseInOutQuad).OnComplete(TweenZoomIn));
    }

}
