/*
 * Asset mapping type names to initialization priorities; lower values initialize first.
 */
using UnityEngine;

[UseUxInspector]
public class UxInitializationOrder : ScriptableObject
{
    [SerializeField]
    public SerializableDictionary_string_int OrderDictionary = new SerializableDictionary_string_int();
}
