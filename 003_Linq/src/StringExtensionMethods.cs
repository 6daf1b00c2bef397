/*
 * Lets a format string fill itself through string.Format by calling With.
 */
using UnityEngine;

public static class StringExtensionMethods
{
    public static string With( this string text, params object[] args )
    {
        return string.Format(text, args);
    }
}
