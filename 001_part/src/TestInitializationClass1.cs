/*
 * Test behaviour that logs its type name on Initialize and Shutdown and declares
 * TestInitializationClass4 as a dependency.
 */
using UnityEngine;

[UseUxInspector]
[InitializationDependency(typeof(TestInitializationClass4))]
public class TestInitializationClass1 : UxBehaviour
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
