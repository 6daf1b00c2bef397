/*
 * Concrete string-to-string dictionary; its two serialized lists are the stored form that the base
 * class reads on first access and rewrites in PrepareForSerialization.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
[UseUxInspector]
[Serializable]
public class SerializableDictionary_string_string : AbstractSerializableDictionary<string, string>
{
    [SerializeField]
    [UxInspectInfo("")]
    private List<string> keysList;


    protected override List<string> keys
    {
        get { return keysList; }
        set { keysList = value; }
    }


    [UxInspectInfo("")]
    [SerializeField]
    private List<string> valuesList;



    protected override List<string> values
    {
        get { return valuesList; }
        set { valuesList = value; }
    }
}
