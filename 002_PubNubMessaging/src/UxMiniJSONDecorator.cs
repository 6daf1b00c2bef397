using System;
using Newtonsoft.Json;

/// <summary>
/// Fills an existing object's fields from JSON text, nested lists included.
/// </summary>
public static class UxMiniJSONDecorator
{
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        NullValueHandling = NullValueHandling.Ignore
    };

    /// <summary>
    /// Returns false, leaving what was already filled, when the text is empty or doesn't decode.
    /// </summary>
    public static bool DecorateObjectFromJSON(string json, object target)
    {
        if (string.IsNullOrEmpty(json) || target == null)
        {
            return false;
        }
        try
        {
            JsonConvert.PopulateObject(json, target, Settings);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
