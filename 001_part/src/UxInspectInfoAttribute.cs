using System;

/// <summary>
/// The description the Ux inspector shows beside a field or class.
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
public class UxInspectInfoAttribute : Attribute
{
    public string Description
    {
        get { return description; }
    }
    private string description;

    public UxInspectInfoAttribute(string description)
    {
        this.description = description;
    }
}
