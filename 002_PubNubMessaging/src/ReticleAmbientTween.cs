/*
 * Gives the object random idle motion. Initialize starts a coroutine that waits one second and
 * then, with chances of 60%, 80% and 50%, moves the object, turns the inner reticle and turns the
 * hash lines. Each pass restarts the coroutine by name, so the passes repeat about once a second.
 */
using System;
using UnityEngine;
using System.Collections;
using Random = UnityEngine.Random;

public class ReticleAmbientTween : UxBehaviour
{
    public GameObject InnerReticle;
    public GameObject HashLines;

    public override void Initialize()
    {
        base.Initialize();
        StartCoroutine ("randomize");
    }


    IEnumerator randomize()
    {
        yield return new WaitForSeconds(1.0f);
        if (Random.value < 0.6)
        {
            TweenToNewPosition();
        }

        if (Random.value < 0.8)
        {
            RotateInnerReticle();  
        }

        if (Random.value < 0.5)
        {
            RotateHashLines();
        }

        StartCoroutine ("randomize");
    }

    void TweenToNewPosition()
    {
        // The integer Random.Range excludes its maximum, so x falls in -320..319 and y in
        // -200..499. The duration is 0.3 to 0.8 s.
        Vector3 target = new Vector3(UnityEngine.Random.Range(-320, 320), UnityEngine.Random.Range(-200, 500), 0);
        Holoville.HOTween.HOTween.To(gameObject.transform, Random.value / 2.0f + 0.3f, new Holoville.HOTween.TweenParms().Prop("localPosition", target));
    } 

    void RotateInnerReticle()
    {
        // Range(0,4) gives 0 to 3, so the angle is 0, 90, 180 or 270 degrees.
        Vector3 target = new Vector3(0, 0, 90 * Random.Range(0,4));
        Holoville.HOTween.HOTween.To(InnerReticle.transform, 0.2f + Random.value * 0.5f, new Holoville.HOTween.TweenParms().Prop("eulerAngles", target).Ease(Holoville.HOTween.EaseType.EaseOutQuart));
    }   

    void RotateHashLines()
    {
        Vector3 target = new Vector3(0, 0, 90 * Random.Range(0, 3));
        // Angles are 0, 90 or 180 degrees. The duration is Random.value, anywhere from 0 to 1 s.
        Holoville.HOTween.HOTween.To(HashLines.transform, Random.value , new Holoville.HOTween.TweenParms().Prop("eulerAngles", target).Ease(Holoville.HOTween.EaseType.EaseOutQuart));
    }
}
