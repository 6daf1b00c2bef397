using System;

/// <summary>
/// Marks a class whose fields the Ux inspector draws in the editor; it has no effect at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public class UseUxInspectorAttribute : Attribute
{
}
