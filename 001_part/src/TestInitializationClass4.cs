/*
 * The root of the test chain: it has no dependency, so it can be sorted first; it logs its name in
 * each phase.
 */
using UnityEngine;

public class TestInitializationClass4 : UxBehaviour
{
    public override void Initialize()
    {
        Debug.Log("Initialize " + GetType().Name);
    }
    public override void Shutdown()
    {
        Debug.Log("Shutdown " + GetType().Name);
    }
}
