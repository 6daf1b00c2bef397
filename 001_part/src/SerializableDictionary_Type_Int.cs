using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Concrete Type-to-int dictionary built on parallel key and value lists, with keys kept in sorted
/// order of their assembly-qualified names.
/// </summary>
[UseUxInspector]
[Serializable]
public class SerializableDictionary_type_int : AbstractSerializableDictionary<Type, int>
{
    [UxInspectInfo("")]
    [SerializeField]
    private List<Type> keysList;
    protected override List<Type> keys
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

    protected override IComparer<Type> KeyComparer
    {
        get { return Comparer<Type>.Create((a, b) => string.CompareOrdinal(a.AssemblyQualifiedName, b.AssemblyQualifiedName)); }
    }
}
