/*
 * Logs its type name on Initialize and Shutdown; its dependency on TestInitializationClass1
 * completes the chain 4, 1, 3, 2.
 */
using UnityEngine;

[InitializationDependency(typeof(TestInitializationClass1))]
public class TestInitializationClass3 : UxBehaviour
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
