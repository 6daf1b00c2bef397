// Builds the game's scene the way Unity would load it (the scene file is not here): one object per
// manager, the UI root with its background and connection status, and the screen and row prefabs
// under an inactive holder, with their serialized fields filled by child objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class SceneBuilder
{
    /// <summary>The screen prefabs, by the name the code pushes them under.</summary>
    public static readonly Dictionary<string, Type> Screens = new Dictionary<string, Type>
    {
        { "Title", typeof(TitleScreen) },
        { "MainMenu", typeof(MainMenuScreen) },
        { "CreateGame", typeof(CreateGameScreen) },
        { "JoinGame", typeof(JoinGameScreen) },
        { "GameQueue", typeof(GameQueueScreen) },
        { "GameInfo", typeof(GameInfoScreen) },
        { "GamesList", typeof(GameList) },
        { "MissionsList", typeof(MissionList) },
        { "TargetDossier", typeof(TargetDossierScreen) },
        { "DeviceList", typeof(DeviceList) },
        { "PopupAlert", typeof(AlertScreen) },
        { "WaitingForConnection", typeof(WaitingForConnectionScreen) },
    };

    /// <summary>The row prefabs, by the field that holds them.</summary>
    private static readonly Dictionary<string, Type> Rows = new Dictionary<string, Type>
    {
        { "PlayerItemPrefab", typeof(PlayerInfoEntry) },
        { "DeviceItemPrefab", typeof(DeviceEntry) },
        { "GameItemPrefab", typeof(GameEntry) },
        { "MissionItemPrefab", typeof(MissionEntry) },
    };

    /// <summary>The top-level objects of the scene built last.</summary>
    public static readonly List<GameObject> Roots = new List<GameObject>();

    /// <summary>
    /// Parent of every screen and row prefab; it is never activated, so prefabs never wake, and it
    /// must exist before any Add, because Fill can create row prefabs under it.
    /// </summary>
    private static GameObject Prefabs;

    /// <summary>Builds the scene; its objects wake as they are activated at the end.</summary>
    public static UIRoot Build(string firstScreen)
    {
        // The type list comes from a manager made only for this and is registered under
        // TypeListFilename before any scene component is added.
        Resources.Register(UxInitializationManager.TypeListFilename, UxInitializationManager.CreateManager(true).InitializationPriorityList);
        // Clearing keeps a second Build from leaving the old roots visible to FindActive.
        Roots.Clear();
        Prefabs = Root("Prefabs");

        GameObject uiRoot = Root("UIRoot");
        UIRoot root = uiRoot.AddComponent<UIRoot>();
        // Each manager is its own inactive root named after its type, which matches the object
        // names the Android stub sends its messages to, such as "MiteNiaManager" and
        // "BluetoothManager".
        Manager<MiteNiaManager>();
        Manager<BluetoothManager>();
        AssassinGameManager gameManager = Manager<AssassinGameManager>();
        // ga points to a GoogleAnalyticsV3 on the manager's own object, which records each screen
        // name logged.
        gameManager.ga = gameManager.gameObject.AddComponent<GoogleAnalyticsV3>();
        Manager<LocationManager>();
        // SetField reaches fields that are not public; the name must match a field of that runtime
        // type exactly.
        SetField(Manager<SoundManager>(), "MaxChannels", 4);

        LS_UIManager uiManager = Manager<LS_UIManager>();
        uiManager.RootUIObject = root;
        SerializableDictionary_string_gameobject screens = new SerializableDictionary_string_gameobject();
        // Screens are added in the dictionary's order, each prefab built and filled before it is
        // stored.
        foreach (KeyValuePair<string, Type> screen in Screens)
        {
            screens.Add(screen.Key, ScreenPrefab(screen.Key, screen.Value));
        }
        screens.PrepareForSerialization();
        SetField(uiManager, "UI_Screens", screens);
        // FirstScreen is the name passed to Build, "Title" unless the host was given an argument.
        SetField(uiManager, "FirstScreen", firstScreen);

        Child<BackgroundAnimationController>(uiRoot, "BackgroundAnimationController");
        LS_UIConnectionStatus status = Child<LS_UIConnectionStatus>(uiRoot, "LS_UIConnectionStatus");
        // The status starts disconnected: the ConnectedObject that Fill created is hidden before
        // anything wakes.
        status.ConnectedObject.SetActive(false);

        // Activation comes last, so every field is filled before any Awake or OnEnable runs;
        // leaving Prefabs inactive keeps the screen prefabs asleep while their clones wake.
        foreach (GameObject top in Roots)
        {
            if (top != Prefabs) top.SetActive(true);
        }
        return root;
    }

    private static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        // Created inactive, so components added afterwards do not wake until Build activates the
        // root.
        go.SetActive(false);
        Roots.Add(go);
        return go;
    }

    private static T Manager<T>() where T : Component
    {
        return (T)Add(Root(typeof(T).Name), typeof(T));
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        // The child itself is active but sits under an inactive root, so it wakes when that root
        // is activated.
        return (T)Add(go, typeof(T));
    }

    private static GameObject ScreenPrefab(string name, Type type)
    {
        GameObject screen = new GameObject(name);
        screen.transform.parent = Prefabs.transform;
        screen.AddComponent<UIWidget>();
        // Every screen except AlertScreen gets a ScreenTween; the screen's own component is always
        // added last, after its UIWidget, tweens and map.
        if (type != typeof(AlertScreen)) screen.AddComponent<ScreenTween>();
        if (type == typeof(MainMenuScreen)) Add(screen, typeof(MainMenuTween));
        if (type == typeof(TargetDossierScreen))
        {
            GoogleMap map = (GoogleMap)Add(screen, typeof(GoogleMap));
            // The map texture is sized to the map's size before the screen component is added.
            map.destinationTex.width = map.size;
            map.destinationTex.height = map.size;
            map.DisplayedSize = 0.5f;
            map.autoLocateCenter = false;
        }
        Add(screen, type);
        if (type == typeof(CreateGameScreen))
        {
            CreateGameScreen create = screen.GetComponent<CreateGameScreen>();
            // Fill has already given these List<string> fields empty lists, because string is not
            // a component, so AddRange works on them.
            create.OperationName1.AddRange(new[] { "Silent", "Crimson", "Midnight", "Iron", "Velvet" });
            create.OperationName2.AddRange(new[] { "Falcon", "Harbor", "Lotus", "Meridian", "Cipher" });
        }
        return screen;
    }

    /// <summary>A row prefab: the entry component with a UIWidget and a UILabel child.</summary>
    private static GameObject RowPrefab(Type entry)
    {
        GameObject row = new GameObject(entry.Name);
        row.transform.parent = Prefabs.transform;
        row.AddComponent<UIWidget>();
        GameObject label = new GameObject("Label");
        label.transform.parent = row.transform;
        label.AddComponent<UILabel>();
        // The entry is added after the Label child exists; Fill still gives the entry's own empty
        // GameObject fields new children.
        Add(row, entry);
        return row;
    }

    private static Component Add(GameObject go, Type type)
    {
        Component component = go.AddComponent(type);
        // Filling happens right after AddComponent, while the object is still inactive, so wake
        // code sees filled fields.
        Fill(component);
        return component;
    }

    /// <summary>
    /// Gives each empty serialized field what Unity's scene would: a child object with the component
    /// the code uses on it, a row prefab, empty lists and arrays, new serializable instances.
    /// </summary>
    private static void Fill(object target)
    {
        Component owner = target as Component;
        // Each class is read with DeclaredOnly, so private fields of base classes are reached too;
        // the walk stops at MonoBehaviour, leaving Unity's own fields alone, or at object for
        // serializable instances.
        for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only fields that are public or marked SerializeField are filled.
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                // Fields that already hold a value, such as those with initializers, are kept, and
                // delegate fields are never filled.
                if (field.GetValue(target) != null || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                object value = Make(field.Name, field.FieldType, owner);
                if (value != null) field.SetValue(target, value);
            }
        }
    }

    private static object Make(string name, Type type, Component owner)
    {
        // String fields become empty rather than null.
        if (type == typeof(string)) return string.Empty;
        if (type == typeof(GameObject))
        {
            // A field ending in "Prefab" gets a row prefab from Rows; canvasPrefab stays null, and
            // any other name missing from Rows throws KeyNotFoundException.
            if (name.EndsWith("Prefab"))
            {
                if (name == "canvasPrefab") return null;
                return RowPrefab(Rows[name]);
            }
            GameObject child = ChildObject(owner, name);
            // "TitleLabel" or "NameText" gets a UILabel, any other name a UIWidget; the match is
            // case-sensitive.
            if (name.Contains("Label") || name.Contains("Text")) child.AddComponent<UILabel>();
            else child.AddComponent<UIWidget>();
            // "PlayerListContainer", for example, gets a UIWidget and a UITable.
            if (name.EndsWith("ListContainer")) child.AddComponent<UITable>();
            if (name.EndsWith("ScrollView")) child.AddComponent<UIScrollView>();
            return child;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            // Screens and lists that rows point back to are set by the code that makes the row.
            if (typeof(LS_UIScreen).IsAssignableFrom(type) || type == typeof(UIRoot)) return null;
            // Other component fields get a new child named after the field, with that component,
            // which is then filled the same way.
            return Add(ChildObject(owner, name), type);
        }
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList list = (IList)Activator.CreateInstance(type);
            Type element = type.GetGenericArguments()[0];
            if (typeof(Component).IsAssignableFrom(element))
            {
                // A list of components gets three filled children named after the field plus an
                // index: "Slots" gives Slots0, Slots1 and Slots2; other lists stay empty.
                for (int i = 0; i < 3; i++) list.Add(Add(ChildObject(owner, name + i), element));
            }
            return list;
        }
        // A reference type marked Serializable is created, even through a non-public constructor,
        // and its fields are filled; value types and any other type stay at their default.
        if (!type.IsValueType && type.GetCustomAttribute<SerializableAttribute>() != null)
        {
            object instance = Activator.CreateInstance(type, true);
            Fill(instance);
            return instance;
        }
        return null;
    }

    private static GameObject ChildObject(Component owner, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = owner.transform;
        return child;
    }

    private static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
