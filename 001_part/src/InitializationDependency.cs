/*
 * Class attribute listing the UxBehaviour types that UxInitializationManager.CreateManager tries
 * to sort ahead of the marked class; the constructor copies its arguments into DependencyList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.AttributeUsage(AttributeTargets.Class)]
public class InitializationDependency : Attribute
{
    public List<System.Type> DependencyList
    {
        get { return dependencyList; }
    }
    private List<System.Type> dependencyList = new List<System.Type>();

    public InitializationDependency(params System.Type[] dependencies)
    {
        foreach (var dependency in dependencies)
        {
            dependencyList.Add(dependency);
        }
    }
}
