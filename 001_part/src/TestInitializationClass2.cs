/*
 * Logs its type name on Initialize and Shutdown; it depends on TestInitializationClass3, so it is
 * sorted after that class.
 */
using UnityEngine;

[InitializationDependency(typeof(TestInitializationClass3))]
public class TestInitializationClass2 : UxBehaviour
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
