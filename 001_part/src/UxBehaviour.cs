/*
 * Base behaviour that joins the UxInitializationManager cycle: each enable assigns an id if needed
 * and queues the component, and each Start asks the manager to run every queued Initialize in
 * priority order. The manager sets the initialized, shutdown and registered flags, so each
 * instance is initialized and shut down at most once.
 */
using UnityEngine;
using System;

[UseUxInspector]
[Serializable]
public abstract class UxBehaviour : MonoBehaviour
{
    [SerializeField]
    private string uxId;
    private bool hasBeenInitialized = false;
    private bool hasBeenShutdown = false;

    public String UxId
    {
        get
        {
            CreateUxId();
            return uxId;
        }
    }

    private void CreateUxId() { 
        // A stored id shorter than five characters, including an empty one, is replaced by a new
        // GUID string.
        if (uxId == null || uxId.Length < 5)
        {
            uxId = Guid.NewGuid().ToString();
        }
    }

    public bool HasBeenInitialized
    {
        get { return hasBeenInitialized; }
        set { hasBeenInitialized = value; }
    }

    public bool HasBeenShutdown
    {
        get { return hasBeenShutdown; }
        set { hasBeenShutdown = value; }
    }

    public Action<MonoBehaviour> AwakeCallback;
    private bool isAwake = false;
    public bool IsAwake
    {
        get { return isAwake; }
    }

    private bool hasBeenRegistered = false;
    public bool HasBeenRegistered
    {
        get { return hasBeenRegistered; }
    }

    public void RegisterInitializationObject()
    {
        hasBeenRegistered = true;
    }

    protected void Awake()
    {
        isAwake = true;
        if (AwakeCallback != null)
        {
            AwakeCallback(this);
        }
    }

    protected void OnEnable()
    {
        CreateUxId();
        UxInitializationManager.RegisterForInitialization(this);
    }

    protected void Start()
    {         
        UxInitializationManager.TriggerInitialization();
    }
    
    public virtual void Initialize() { }
    public virtual void Shutdown() { }
}
