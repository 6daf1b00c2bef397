// Stand-in for the Ux inspector of the Unity editor (the editor is not here). IInspectableExtension
// finds it by name ("UxInspector, Assembly-CSharp-Editor"); there is no GUI to draw, so the inspect
// calls draw nothing and GetField reads the field's value.
using System.Reflection;
using UnityEngine;

public static class UxInspector
{
    public static void InspectProperty(object property, object parentObject, IInspectable inspector, string title, string toolTip, GUILayoutOption[] options)
    {
    }

    public static void InspectObject(object obj)
    {
    }

    /// <summary>The value of a field of parentObject, given as its FieldInfo or its name.</summary>
    public static object GetField(object property, object parentObject)
    {
        FieldInfo field = property as FieldInfo;
        if (field == null)
        {
            field = parentObject.GetType().GetField((string)property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
        return field.GetValue(parentObject);
    }
}
