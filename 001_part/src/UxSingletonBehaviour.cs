/*
 * Keeps one live instance per subclass in a static field: the first instance to wake claims it,
 * and later ones destroy their own component.
 */
using UnityEngine;
using System;

public class UxSingletonBehaviour<SubBehaviour> : UxBehaviour, UxISingleton where SubBehaviour : UxSingletonBehaviour<SubBehaviour>
{
    private static SubBehaviour _instance = null;

    public static bool HasInstance()
    {
        if (_instance != null)
        {
            return true;
        }
        return false;
    }

    public static SubBehaviour Instance
    {
        get
        {
            if (HasInstance() == false)
            {
                // The exception is only logged; callers still receive null.
                Debug.LogException(new Exception("Singleton hasn't been created yet!"));
            }

            return _instance;
        }
    }

    protected bool Awake()
    {
        if (HasInstance() == false)
        {
            _instance = this as SubBehaviour;
        }
        else if (_instance.GetInstanceID() != this.GetInstanceID())
        {
            Debug.Log("Destroying addition instance of " + typeof(SubBehaviour).FullName);
            // Returning before base.Awake means a discarded duplicate never sets IsAwake or fires
            // AwakeCallback.
            DestroyImmediate(this);
            return false;
        }

        base.Awake();
        return true;
    }

    protected virtual void OnDestroy()
    {
        if(_instance != null)
        {
            // Only the stored instance clears the slot, so destroying a duplicate leaves the
            // singleton in place.
            if(_instance.GetInstanceID() == this.GetInstanceID())
            {
                _instance = null;
            }
        }
    }
}
