/*
 * Concrete string-to-int dictionary whose keys and values live in two Unity-serialized lists,
 * giving the abstract base the storage it rebuilds its sorted map from; UxInitializationOrder uses
 * it for type priorities.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[UseUxInspector]
[Serializable]
public class SerializableDictionary_string_int : AbstractSerializableDictionary<string, int>
{
    [SerializeField]
    [UxInspectInfo("")]
    private List<string> keysList;
    protected override List<string> keys
    {
        get { return keysList; }
        set { keysList = value; }
    }

    [SerializeField]
    [UxInspectInfo("")]
    private List<int> valuesList;

    protected override List<int> values
    {
        get { return valuesList; }
        set { valuesList = value; }
    }
}
