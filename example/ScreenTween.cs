// Part of the scene: each screen prefab's show tween, which tells LS_UIManager when it has finished
// (PushScreenEaseOut hides the screen beneath and focuses this one), as the prefab's tween callback
// does in the Unity scene.
using System.Collections;
using UnityEngine;

public class ScreenTween : MonoBehaviour
{
    public const float Duration = 0.25f;

    public void OnEnable()
    {
        StartCoroutine(Finish());
    }

    private IEnumerator Finish()
    {
        yield return new WaitForSeconds(Duration);
        if (LS_UIManager.HasInstance() && LS_UIManager.Instance.PeekScreen() == GetComponent<LS_UIScreen>())
        {
            LS_UIManager.Instance.PushScreenEaseOut();
        }
    }
}
