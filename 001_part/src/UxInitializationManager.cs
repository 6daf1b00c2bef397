using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/*
    This object tries to be as lightweight as possible in terms of dependencies, 
    so it should be easy to drop into any project.
    */
[UseUxInspector]

public class UxInitializationManager
{
    private static UxInitializationManager instance;
    
    List<UxBehaviour>[] InitializationLists;
    int CurrentInitializationIndex;
    private List<UxBehaviour>[] ShutdownLists;
    private List<UnityEngine.Object>[] ShutdownObjectLists;
    int CurrentShutdownIndex;

    [UxInspectInfo("These are all the types and their order in which they should be initialized")]
    public UxInitializationOrder InitializationPriorityList;
    List<UxBehaviour> CurrentInitializationList
    {
        get
        {
            if (InitializationLists == null) return null;
            return InitializationLists[CurrentInitializationIndex];
        }
    }
    List<UxBehaviour> CurrentShutdownList
    {
        get
        {
            if (ShutdownLists == null) return null;
            return ShutdownLists[CurrentShutdownIndex];
        }
    }
    List<UnityEngine.Object> CurrentShutdownObjectList
    {
        get
        {
            if (ShutdownObjectLists == null) return null;
         return ShutdownObjectLists[CurrentShutdownIndex];
        }
    }
    private bool IsInImmediateMode = false;
    private bool IsInitializing = false;
    private bool IsShuttingDown = false;

    /// <summary>
    /// Always false, so exceptions during initialization are never rethrown through this switch.
    /// </summary>
    private static bool RethrowInitExceptions
    {
        get { return false; }
    }
    public static string TypeListFilename = "InitializationManager"; 

    public UxInitializationManager()
    {
        InitializationLists = new List<UxBehaviour>[2];
        InitializationLists[0] = new List<UxBehaviour>();
        InitializationLists[1] = new List<UxBehaviour>();
        ShutdownLists = new List<UxBehaviour>[2];
        ShutdownLists[0] = new List<UxBehaviour>();
        ShutdownLists[1] = new List<UxBehaviour>();
        
        ShutdownObjectLists = new List<UnityEngine.Object>[2];
        ShutdownObjectLists[0] = new List<UnityEngine.Object>();
        ShutdownObjectLists[1] = new List<UnityEngine.Object>();
        InitializationPriorityList = ScriptableObject.CreateInstance<UxInitializationOrder>();

    }

    /// <summary>
    /// Reloads the manager whenever its priority list is gone, which also discards any pending
    /// lists held by the previous instance.
    /// </summary>
    public static UxInitializationManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = LoadManager(TypeListFilename);
            }
            else if (instance.InitializationPriorityList == null)
            {
                instance = LoadManager(TypeListFilename);
            }

            return instance;
        }
    }

    /// <summary>
    /// When no resource of that name exists, the manager keeps its own empty list, so every type
    /// gets the default priority.
    /// </summary>
    public static UxInitializationManager LoadManager(string InitializationTypeList)
    {        
        UxInitializationManager Loaded = new UxInitializationManager();
        Loaded.InitializationPriorityList = (UxInitializationOrder)Resources.Load(InitializationTypeList) ?? Loaded.InitializationPriorityList;
        return Loaded;
    }

    private static Type GetTypeFromList(Type TypeToCheck, List<Type> TypeList)
    {        
        for (int i = 0; i < TypeList.Count; i++)
        {
            if (TypeList[i].Equals(TypeToCheck))
            {
                // We found the right type we were looking for
                return TypeList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a strict base type of TypeToCheck still in the list, so a base class is always
    /// sorted before its subclasses.
    /// </summary>
    private static Type GetTypeAncestorFromList(Type TypeToCheck, List<Type> TypeList)
    {
        for (int i = 0; i < TypeList.Count; i++)
        {
            // We found a better match
            if (TypeList[i].IsAssignableFrom(TypeToCheck) && TypeList[i].Equals(TypeToCheck) == false)
            {
                return TypeList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the order by repeatedly taking types whose dependencies and base classes are already
    /// sorted. ReverseIteration false reverses the discovered type order, which changes only ties.
    /// A dependency cycle, or a dependency that is not itself a UxBehaviour, leaves nothing
    /// addable; then the first type whose base classes are sorted is added anyway.
    /// </summary>
    public static UxInitializationManager CreateManager(bool ReverseIteration)
    {
        // We're going to build one on the fly
        UxInitializationManager toReturn = new UxInitializationManager();
     
        
        var typeList = AppDomain.CurrentDomain.GetAssemblies().SelectMany(i => i.GetTypes()).Where(j => typeof(UxBehaviour).IsAssignableFrom(j)).ToList();
        if (!ReverseIteration)
        {
            typeList.Reverse();
        }

        int typeIndex = 0;

        // We'll remove items from this list, starting with the ones that don't have dependencies
        List<Type> itemsToSort = new List<Type>(typeList);

        /* We will add them to this list in a priority based fashion.  We need to keep
        track of all of them immediately (and not just check the last one added) to make sure that
        the parent class is included as a dependencies or vice versa */
        List<Type> itemsAlreadySorted = new List<Type>();

        while (itemsToSort.Count > 0)
        {
            Type currentType = null;
            bool wasSortedAddedThisIteration = false;
            for (int i=0; i<itemsToSort.Count; i++)
            {
                currentType = itemsToSort[i];

                // Is it okay to add this item?
                Type ancestor = GetTypeAncestorFromList(currentType, itemsToSort);

                // Example: with Class4 then Class1 in one pass, Class4 gets index 0 and Class1
                // gets 1 in the same pass, because itemsAlreadySorted grows during the loop.
                if (ancestor == null)
                {
                    // Make sure that all of the dependencies are met, and if they are not, add them
                    bool AreDependenciesMet = true;
                    // Inherited attributes are ignored here, though the runtime exception handlers
                    // read them with inherit true.
                    InitializationDependency[] customAttributes = currentType.GetCustomAttributes(typeof(InitializationDependency), false) as InitializationDependency[];
                    for (int ca = 0; ca < customAttributes.Length; ca++)
                    {
                        InitializationDependency currentAttribute = customAttributes[ca];
                        for (int d = 0; d < currentAttribute.DependencyList.Count; d++)
                        {
                            Type currentDependency = currentAttribute.DependencyList[d];

                            // If the type's dependencies are not in the list of already sorted, then don't add it
                            if (GetTypeFromList(currentDependency, itemsAlreadySorted) == null)
                            {
                                AreDependenciesMet = false;
                                break;
                            }
                        }
                    }

                    // We'll check if we're able to meet the dependencies and match the priority
                    if (AreDependenciesMet)
                    {
                        itemsAlreadySorted.Add(currentType);
                        // Keys are the type's ToString, which is its full name; the runtime lookup
                        // must use the same form.
                        toReturn.InitializationPriorityList.OrderDictionary[currentType.ToString()] = typeIndex++;
                        wasSortedAddedThisIteration = true;
                    }
                }                
            }
            
            // It's possible we added something but we didn't meet the requirements for the item's dependencies, so we need to make sure to add at least one item each iteration
            if (wasSortedAddedThisIteration)
            {
                for (int i = 0; i < itemsAlreadySorted.Count; i++)
                {
                    itemsToSort.Remove(itemsAlreadySorted[i]);
                }
            }
            else
            {
                currentType = itemsToSort.First(t => GetTypeAncestorFromList(t, itemsToSort) == null);
                itemsAlreadySorted.Add(currentType);
                toReturn.InitializationPriorityList.OrderDictionary[currentType.ToString()] = typeIndex++;
                itemsToSort.Remove(currentType);
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Unlisted types get 0, so they sort with or before the first listed type.
    /// </summary>
    protected int InitializationPriority(Type CurrentType)
    {
        if (InitializationPriorityList.OrderDictionary.ContainsKey(CurrentType.ToString()))
        {
            return InitializationPriorityList.OrderDictionary[CurrentType.ToString()];            
        }
        else
        {
            // this is the default behaviour if the object isn't registered
            return 0;
        }
    }

    /// <summary>
    /// The flag is set only after Initialize returns normally, so an object whose Initialize throws
    /// stays uninitialized and can be retried.
    /// </summary>
    protected void InitializeBehaviour(UxBehaviour objectToInitialize)
    {        
        try
        {
            if (objectToInitialize != null && objectToInitialize.HasBeenInitialized == false)
            {
                /* There is a bug where Shutdown is called an additional time when we get a null reference exception on the undestructed object.
                It should be perfectly safe to mark as initialized here. */
                objectToInitialize.Initialize();
                objectToInitialize.HasBeenInitialized = true;
            }
        }
        catch (NullReferenceException ex) 
        {
            // This is a hard check because someone overrode the initialize method
            for (int a = 0; a < objectToInitialize.GetType().GetCustomAttributes(typeof(InitializationDependency), true).Length; a++)
            {
                InitializationDependency currentAttribute = (InitializationDependency)objectToInitialize.GetType().GetCustomAttributes(typeof(InitializationDependency), true)[a];

                for (int d = 0; d < currentAttribute.DependencyList.Count; d++)
                {
                    // If this is the object that caused the error due to a nullreference within it, then we are doing too much during Initialize
                    if (currentAttribute.DependencyList[d].FullName.Contains(ex.Source))
                    {
                        int dependencyPriority = InitializationPriority(currentAttribute.DependencyList[d]);
                        int currentPriority = InitializationPriority(objectToInitialize.GetType());
                    }
                }
            }
            Debug.Log("Please fix this null exception in init: " + ex.StackTrace);
        }
    }

    /// <summary>
    /// The game object is deactivated and destroyed as soon as its behaviour shuts down, inside the
    /// priority loop, so destruction follows reverse dependency order.
    /// </summary>
    protected void ShutdownBehaviour(UxBehaviour objectToShutdown)
    {                
        try
        {
            if (objectToShutdown != null && objectToShutdown.HasBeenShutdown == false)
            {
                objectToShutdown.Shutdown();
                objectToShutdown.HasBeenShutdown = true;

                objectToShutdown.gameObject.SetActive(false);

                // Must destroy those objects here always in order to be consistent in ordering
                UnityEngine.Object.Destroy(objectToShutdown.gameObject);
            }
        }
        catch (NullReferenceException ex) 
        {
            // This is a hard check because someone overrode the shutdown method
            for (int a = 0; a < objectToShutdown.GetType().GetCustomAttributes(typeof(InitializationDependency), true).Length; a++)
            {
                InitializationDependency currentAttribute = (InitializationDependency)objectToShutdown.GetType().GetCustomAttributes(typeof(InitializationDependency), true)[a];

                for (int d = 0; d < currentAttribute.DependencyList.Count; d++)
                {
                    // If this is the object that caused the error due to a nullreference within it, report it
                    if (currentAttribute.DependencyList[d].FullName.Contains(ex.Source) && InitializationPriority(currentAttribute.DependencyList[d]) > InitializationPriority(objectToShutdown.GetType()))
                    {
                        Debug.Log("Null Reference exception in " + ex.Source + ", which should be higher priority than " + objectToShutdown + "; have dependencies been rebuilt?");
                    }
                }
            }
            Debug.Log("Please fix this null exception in init: " + ex.StackTrace);
        }
    }

    /// <summary>
    /// Flips between buffers 0 and 1.
    /// </summary>
    protected void SwapInitializationList()
    {
        CurrentInitializationIndex = ++CurrentInitializationIndex % 2;
    }

    /// <summary>
    /// Swaps before iterating so registrations triggered by Initialize calls go into the other
    /// buffer and do not modify the list being enumerated. The IsInitializing flag stops reentrant
    /// triggers.
    /// </summary>
    protected void ProcessInitializationList()
    {
        if (IsInitializing || CurrentInitializationList.Count == 0) return;
        IsInitializing = true;
        try
        {
            List<UxBehaviour> CurrentList = CurrentInitializationList;
            SwapInitializationList();

            foreach (UxBehaviour objectToInitialize in CurrentList.OrderBy(x => InitializationPriority(x.GetType())))
            {
                InitializeBehaviour(objectToInitialize);
            }

            CurrentList.Clear();            
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            IsInitializing = false;
        }

    }

    protected void SwapShutdownList()
    {
        CurrentShutdownIndex = ++CurrentShutdownIndex % 2;        
    }

    protected void ProcessShutdownList()
    {
        if (IsShuttingDown || (CurrentShutdownList.Count == 0 && CurrentShutdownObjectList.Count == 0)) return;
        IsShuttingDown = true;
        try
        {
            List<UxBehaviour> CurrentList = CurrentShutdownList;
            List<UnityEngine.Object> CurrentObjectList = CurrentShutdownObjectList;
            SwapShutdownList();

            // Descending priority shuts dependents down before the things they depend on, the
            // reverse of initialization.
            foreach (UxBehaviour objectToShutdown in CurrentList.OrderByDescending(x => InitializationPriority(x.GetType())))
            {
                ShutdownBehaviour(objectToShutdown);
            }

            // Whole game objects queued by ShutdownObject are destroyed only after all their
            // behaviours have shut down.
            foreach (UnityEngine.Object objectToDestroy in CurrentObjectList)
            {
                UnityEngine.Object.Destroy(objectToDestroy);
            }
            CurrentObjectList.Clear(); 

            CurrentList.Clear();
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            IsShuttingDown = false;
        }
    }

    /// <summary>
    /// In immediate mode the object is initialized at once rather than queued.
    /// </summary>
    protected void RegisterBehaviourForInitialization(UxBehaviour objectToRegister)
    {
        if (objectToRegister == null) return;
        if (objectToRegister.HasBeenInitialized) return;
        if (IsInImmediateMode == false)
        {
            if (objectToRegister.HasBeenRegistered == false)
            {
                CurrentInitializationList.Add(objectToRegister);
                objectToRegister.RegisterInitializationObject();
            }
        }
        else
        {            
            InitializeBehaviour(objectToRegister);
        }
    }

    public static void TriggerInitialization()
    {
        if (Instance.IsInImmediateMode == false)
        {
            Instance.ProcessInitializationList();
        }
    }

    public static void TriggerShutdown()
    {
        if (Instance.IsInImmediateMode == false)
        {
            Instance.ProcessShutdownList();
        }
    }

    public static void RegisterForInitialization(UxBehaviour objectToRegister)
    {
        Instance.RegisterBehaviourForInitialization(objectToRegister);
    }

    /// <summary>
    /// Immediate mode makes the OnEnable registration during AddComponent initialize directly; the
    /// explicit call afterward is a no-op if that already happened.
    /// </summary>
    public static BehaviourType AddComponentImmediate<BehaviourType>(GameObject ParentObject) where BehaviourType : Component
    {
        Instance.IsInImmediateMode = true;

        BehaviourType ret = ParentObject.AddComponent<BehaviourType>();
        UxBehaviour uxBehaviour = ret as UxBehaviour;
        if (uxBehaviour != null && uxBehaviour.HasBeenInitialized == false)
        {
            Instance.InitializeBehaviour(uxBehaviour);
        }

        Instance.IsInImmediateMode = false;
        return ret;
    }

    /// <summary>
    /// For a game object, all child behaviours are initialized here in priority order.
    /// InstancePosition and InstanceRotation are not used.
    /// </summary>
    public static void InitializeImmediate(UnityEngine.Object ObjectToInitialize, Vector3? InstancePosition = null, Quaternion? InstanceRotation = null)
    {
        Instance.IsInImmediateMode = true;

        var t = ObjectToInitialize as Transform;
        GameObject ObjectAsGameObject;
        if (t != null)
        {
            ObjectAsGameObject = t.gameObject;
        }
        else
        {
            ObjectAsGameObject = ObjectToInitialize as GameObject;
        }

        if (ObjectAsGameObject == null)
        {
            var ObjectAsBehaviour = ObjectToInitialize as UxBehaviour;
            if (ObjectAsBehaviour != null)
            {                
                Instance.InitializeBehaviour(ObjectAsBehaviour);
            }
        }
        else
        {
            UxBehaviour[] UxBehavioursInChildren = ObjectAsGameObject.GetComponentsInChildren<UxBehaviour>();
            List<UxBehaviour> UxBehavioursSorted = UxBehavioursInChildren.OrderBy(x => Instance.InitializationPriority(x.GetType())).ToList();
            foreach (UxBehaviour ubi in UxBehavioursSorted)
            {
                Instance.InitializeBehaviour(ubi);
            }
        }

        Instance.IsInImmediateMode = false;
    }

    public static UnityEngine.Object InstantiateImmediate(UnityEngine.Object ObjectToCopy, Vector3? InstancePosition = null, Quaternion? InstanceRotation = null)
    {
        UnityEngine.Object ret;
        if (InstancePosition != null && InstanceRotation != null)
        {
            ret = UnityEngine.Object.Instantiate(ObjectToCopy, (Vector3)InstancePosition, (Quaternion)InstanceRotation);
        }
        else
        {
            ret = UnityEngine.Object.Instantiate(ObjectToCopy);
        }

        InitializeImmediate(ret);

        return ret;
    }

    /// <summary>
    /// Only queues; nothing is shut down until TriggerShutdown runs.
    /// </summary>
    public static void ShutdownObject(UnityEngine.Object ObjectToShutdown)
    {        
        var t = ObjectToShutdown as Transform;
        GameObject ObjectAsGameObject;
        if (t != null)
        {
            ObjectAsGameObject = t.gameObject;
        }
        else
        {
            ObjectAsGameObject = ObjectToShutdown as GameObject;
        }

        if (ObjectAsGameObject == null)
        {
            var ObjectAsBehaviour = ObjectToShutdown as UxBehaviour;
            if (ObjectAsBehaviour != null)
            {                                
                Instance.CurrentShutdownList.Add(ObjectAsBehaviour);                
            }
        }
        else
        {
            UxBehaviour[] UxBehavioursInChildren = ObjectAsGameObject.GetComponentsInChildren<UxBehaviour>();            
            for (int i =0; i < UxBehavioursInChildren.Length; i++)
            {
                Instance.CurrentShutdownList.Add(UxBehavioursInChildren[i]);
            }

            Instance.CurrentShutdownObjectList.Add(ObjectAsGameObject);
        }
    }

    /// <summary>
    /// Shutdown runs before initialization, so objects removed this frame are gone before new ones
    /// initialize.
    /// </summary>
    public void UpdateInitialization()
    {
        TriggerShutdown();
        TriggerInitialization();
        // Destroys and such occur in the ProcessShutdownList
    }
}
