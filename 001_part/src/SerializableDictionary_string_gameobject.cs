/*
 * Concrete string-to-GameObject dictionary whose keys and object references are stored by Unity in
 * two parallel lists, which the base class turns into a map sorted by the default string order.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[UseUxInspector]
[Serializable]
public class SerializableDictionary_string_gameobject : AbstractSerializableDictionary<string, GameObject>
{
    [UxInspectInfo("")]
    [SerializeField]
    private List<string> keysList;
    protected override List<string> keys
    {
        get { return keysList; }
        set { keysList = value; }
    }

    [SerializeField]
    [UxInspectInfo("")]
    private List<GameObject> valuesList;

    protected override List<GameObject> values
    {
        get { return valuesList; }
        set { valuesList = value; }
    }
}
