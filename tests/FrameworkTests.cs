/*
 * Exercises the Ux framework pieces and the game's small value types one at a time. It covers how
 * UxInitializationManager orders types by InitializationDependency and runs Initialize and
 * Shutdown through its queued and immediate paths, and how the serializable dictionaries survive
 * Unity cloning and XML. It also covers the singleton base, two extension helpers, angle wrapping,
 * and the equality and update rules of MiteNiaGame and PubNubEvent. Scene tests start with
 * World.NewScene, advance time with World.Frames and read what happened from the text World.Log
 * captures, which Order turns into a sequence of class digits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UxCore.DotNet.System.Linq;
using Xunit;

/// <summary>The Ux framework of 001_part and 003_Linq, and the game's small value classes.</summary>
public class FrameworkTests
{
    /// <summary>
    /// An empty subclass gives the generic singleton base a closed type of its own, so the
    /// singleton test works with an Instance that no game object shares.
    /// </summary>
    public class TestSingleton : UxSingletonBehaviour<TestSingleton>
    {
    }

    public class DictionaryHolder : MonoBehaviour
    {
        [SerializeField]
        public SerializableDictionary_string_int Scores = new SerializableDictionary_string_int();
    }

    /// <summary>
    /// CycleA and CycleB each name the other as a dependency, so no order can satisfy both; the
    /// ordering test checks that both still get a place in the priority list.
    /// </summary>
    [InitializationDependency(typeof(CycleB))]
    public class CycleA : UxBehaviour
    {
    }

    [InitializationDependency(typeof(CycleA))]
    public class CycleB : UxBehaviour
    {
    }

    /// <summary>
    /// Throws from Initialize so the queued test can check that the manager logs its message and
    /// still initializes the other components of the same frame.
    /// </summary>
    public class NullOnInitialize : UxBehaviour
    {
        public override void Initialize()
        {
            throw new NullReferenceException();
        }
    }

    /// <summary>
    /// Each OnInspect overload leaves its own trace: the two-argument one stores the content it was
    /// handed, and the three-argument one throws with the property in its message.
    /// </summary>
    public class InspectableThing : IInspectable
    {
        public GUIContent Seen;

        public void OnInspect(GUIContent content, object parent)
        {
            Seen = content;
        }

        public void OnInspect(object property, GUIContent content, object parent)
        {
            throw new InvalidOperationException("cannot inspect " + property);
        }
    }

    /// <summary>
    /// Collects, in log order, the digit after "&lt;verb&gt; TestInitializationClass" from every
    /// match; a log reading "Initialize TestInitializationClass4" then "Initialize
    /// TestInitializationClass1" gives ["4", "1"]. The group is a single \d, so only one-digit
    /// class numbers are read, and verb becomes part of the pattern as written.
    /// </summary>
    private static List<string> Order(string log, string verb)
    {
        return Regex.Matches(log, verb + " TestInitializationClass(\\d)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
    }

    [Fact]
    public void CreateManagerOrdersTypesByTheirDependencies()
    {
        // OrderDictionary maps a type name to its place in the priority list, where a lower value
        // means earlier, the same order the queued test then sees in the Initialize log.
        SerializableDictionary_string_int order = UxInitializationManager.CreateManager(true).InitializationPriorityList.OrderDictionary;
        Assert.True(order["TestInitializationClass4"] < order["TestInitializationClass1"]);
        Assert.True(order["TestInitializationClass1"] < order["TestInitializationClass3"]);
        Assert.True(order["TestInitializationClass3"] < order["TestInitializationClass2"]);
        Assert.True(order["BluetoothManager"] < order["MiteNiaManager"]);
        // Keys are type names; the cycle types are looked up through Type.ToString, which for
        // these nested classes gives names such as "FrameworkTests+CycleA".
        Assert.True(order["UxBehaviour"] < order["LS_UIScreen"] && order["LS_UIManager"] < order["LS_UIScreen"]);
        // Two types that wait for each other are still ordered, after everything else.
        Assert.True(order[typeof(CycleA).ToString()] > order["TestInitializationClass2"] && order.ContainsKey(typeof(CycleB).ToString()));
        // A resource name that does not exist must still leave LoadManager with a priority list
        // object rather than null.
        Assert.NotNull(UxInitializationManager.LoadManager("NoSuchResource").InitializationPriorityList);
    }

    [Fact]
    public void QueuedInitializationRunsAtStartInOrderAndShutdownInReverse()
    {
        World.NewScene("framework");
        GameObject[] objects = new GameObject[4];
        // Components are added as 2, 3, 1, 4, unlike the dependency order, so a 4, 1, 3, 2 log can
        // only come from the manager's sorting.
        string log = World.Log(() =>
        {
            objects[0] = new GameObject("two");
            objects[0].AddComponent<TestInitializationClass2>();
            objects[1] = new GameObject("three");
            objects[1].AddComponent<TestInitializationClass3>();
            objects[2] = new GameObject("one");
            objects[2].AddComponent<TestInitializationClass1>();
            objects[3] = new GameObject("four");
            objects[3].AddComponent<TestInitializationClass4>();
            new GameObject("broken").AddComponent<NullOnInitialize>();
            World.Frames(1);
        });
        Assert.Equal(new[] { "4", "1", "3", "2" }, Order(log, "Initialize"));
        Assert.Contains("Please fix this null exception in init", log);

        log = World.Log(() =>
        {
            // ShutdownObject only queues each object; TriggerShutdown and the following frame run
            // the Shutdown calls, which must come in the reverse of the initialization order.
            foreach (GameObject go in objects) UxInitializationManager.ShutdownObject(go);
            UxInitializationManager.TriggerShutdown();
            World.Frames(1);
        });
        Assert.Equal(new[] { "2", "3", "1", "4" }, Order(log, "Shutdown"));
        // Unity's overloaded == reports a destroyed object as null while the C# reference stays
        // set, so Assert.Null would fail here; every == null check on engine objects in these
        // tests relies on this.
        Assert.All(objects, go => Assert.True(go == null));

        GameObject plain = new GameObject("plain");
        UxInitializationManager.ShutdownObject(plain);
        UxInitializationManager.TriggerShutdown();
        World.Frames(1);
        Assert.True(plain == null);
    }

    [Fact]
    public void ImmediateInitializationDoesNotWaitForStart()
    {
        World.NewScene("framework");
        GameObject holder = new GameObject("holder");
        // An inactive parent keeps the prefab and its child from running Awake or Start as scene
        // objects, so every Initialize in the log comes from the two immediate calls.
        holder.SetActive(false);
        GameObject prefab = new GameObject("prefab");
        prefab.transform.parent = holder.transform;
        prefab.AddComponent<TestInitializationClass2>();
        GameObject child = new GameObject("child");
        child.transform.parent = prefab.transform;
        child.AddComponent<TestInitializationClass4>();

        TestInitializationClass1 added = null;
        GameObject clone = null;
        string log = World.Log(() =>
        {
            // AddComponentImmediate initializes class 1 before returning, then
            // InstantiateImmediate initializes the clone's components in dependency order, child
            // class 4 before root class 2, giving the logged 1, 4, 2.
            added = UxInitializationManager.AddComponentImmediate<TestInitializationClass1>(new GameObject("immediate"));
            clone = (GameObject)UxInitializationManager.InstantiateImmediate(prefab);
        });
        Assert.True(added.HasBeenInitialized);
        Assert.Equal(new[] { "1", "4", "2" }, Order(log, "Initialize"));
        Assert.Equal(2, clone.GetComponentsInChildren<UxBehaviour>().Count(b => b.HasBeenInitialized));
        // A later frame must log no Initialize, so immediately initialized components are not run
        // again at Start.
        Assert.Empty(Order(World.Log(() => World.Frames(1)), "Initialize"));
    }

    [Fact]
    public void SerializableDictionaryKeepsWhatWasSetThroughSerialization()
    {
        World.NewScene("framework");
        GameObject holder = new GameObject("holder");
        holder.SetActive(false);
        DictionaryHolder original = holder.AddComponent<DictionaryHolder>();
        // The indexer replaces a value, so "b" ends at 3; Add of an existing key throws
        // ArgumentException as Dictionary does.
        original.Scores["b"] = 2;
        original.Scores.Add("a", 1);
        original.Scores["b"] = 3;
        Assert.Throws<ArgumentException>(() => original.Scores.Add("a", 5));
        // The copy is taken only after PrepareForSerialization, and the entries read back below
        // depend on that order.
        original.Scores.PrepareForSerialization();

        DictionaryHolder copy = ((GameObject)UnityEngine.Object.Instantiate(holder)).GetComponent<DictionaryHolder>();
        // The copy keeps both entries with the last value of "b", and enumerates "a" before "b"
        // although "b" was inserted first.
        Assert.Equal(2, copy.Scores.Count);
        Assert.Equal(3, copy.Scores["b"]);
        Assert.Equal(new[] { "a", "b" }, copy.Scores.Select(pair => pair.Key));
        Assert.Throws<KeyNotFoundException>(() => copy.Scores["c"]);

        SerializableDictionary_type_int byType = new SerializableDictionary_type_int();
        byType[typeof(string)] = 1;
        byType[typeof(int)] = 2;
        Assert.Equal(2, byType[typeof(int)]);
    }

    [Fact]
    public void XmlSerializableDictionaryIsWrittenAndReadBack()
    {
        XmlSerializableDictionary<string, int> written = new XmlSerializableDictionary<string, int> { { "north", 1 }, { "south", 2 } };
        XmlSerializer serializer = new XmlSerializer(typeof(XmlSerializableDictionary<string, int>));
        StringWriter text = new StringWriter();
        // Each pair is written as an entry element, and a string key as a string element,
        // XmlSerializer's element name for System.String.
        serializer.Serialize(text, written);
        Assert.Contains("<entry>", text.ToString());
        Assert.Contains("<string>north</string>", text.ToString());

        XmlSerializableDictionary<string, int> read = (XmlSerializableDictionary<string, int>)serializer.Deserialize(new StringReader(text.ToString()));
        Assert.Equal(written, read);
        // The root name is the one XmlSerializer derives for this closed generic type; with no
        // children it reads back as an empty dictionary.
        XmlSerializableDictionary<string, int> empty = (XmlSerializableDictionary<string, int>)serializer.Deserialize(new StringReader("<XmlSerializableDictionaryOfStringInt32 />"));
        Assert.Empty(empty);
    }

    [Fact]
    public void ASecondSingletonDestroysItself()
    {
        World.NewScene("framework");
        TestSingleton first = new GameObject("first").AddComponent<TestSingleton>();
        // No frame passes here, so the second component has destroyed itself before AddComponent
        // returns, while the first keeps Instance; after the first is destroyed and a frame
        // passes, HasInstance is false.
        TestSingleton second = new GameObject("second").AddComponent<TestSingleton>();
        Assert.True(second == null);
        Assert.Same(first, TestSingleton.Instance);
        Assert.True(first.IsAwake);
        UnityEngine.Object.Destroy(first.gameObject);
        World.Frames(1);
        Assert.False(TestSingleton.HasInstance());
    }

    [Fact]
    public void AppendAndWith()
    {
        // Append adds its arguments after the existing elements, and With fills placeholders as
        // string.Format would: "{0}-{1}" with 3 and 4 gives "3-4".
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { 1, 2 }.Append(3, 4));
        Assert.Equal("3-4", "{0}-{1}".With(3, 4));
    }

    [Fact]
    public void InspectableReachesItsOwnOnInspectOverloadsAndPassesTheirExceptionThrough()
    {
        InspectableThing thing = new InspectableThing();
        GUIContent content = new GUIContent();
        // Called in static form; Seen holding the same GUIContent shows the two-argument overload
        // was reached, and the three-argument call's exception arrives with its type and message
        // unchanged.
        IInspectableExtension.OnInspect(thing, content, null);
        Assert.Same(content, thing.Seen);
        Exception thrown = Assert.Throws<InvalidOperationException>(() => IInspectableExtension.OnInspect(thing, "Score", content, null));
        Assert.Equal("cannot inspect Score", thrown.Message);
    }

    [Fact]
    public void WrapValueKeepsAValueInItsRange()
    {
        // 370 wraps to 10 in 0 to 360; -30 becomes 330 with the bounds given as 360 and 0, so
        // their order does not matter; 190 becomes 190 - 360 = -170, compared to three decimals.
        Assert.Equal(10f, LS_Utility.WrapValue(370f, 0f, 360f));
        Assert.Equal(330f, LS_Utility.WrapValue(-30f, 360f, 0f));
        Assert.Equal(-170f, LS_Utility.WrapValue(190f, -180f, 180f), 3);
    }

    [Fact]
    public void GamePlayerListUpdatesInPlace()
    {
        MiteNiaGame game = new MiteNiaGame();
        // AddPlayer returns true for a new id; a second call with id 7 updates that player in
        // place, so the count stays 2 and the sixth argument, 3, becomes its Score.
        Assert.True(game.AddPlayer(7, 70, "ann", "", 751, 0, -1, 0));
        game.AddPlayer(8, 80, "bob", "", 751, 0, -1, 0);
        game.AddPlayer(7, 70, "ann", "", 752, 3, 12.5f, 1f);
        Assert.Equal(2, game.Players.Count);
        Assert.Equal(3, game.GetPlayer(7).Score);
        Assert.True(game.RemovePlayer(8));
        Assert.False(game.RemovePlayer(8));
        Assert.Null(game.GetPlayer(8));
        Assert.False(game.HasPlayer(8));
    }

    [Fact]
    public void PubNubEventsAreEqualByTheirFields()
    {
        PubNubEvent a = new PubNubEvent { event_type = 400, src_id = 3, value1 = "ann", value2 = "9" };
        PubNubEvent b = new PubNubEvent { event_type = 400, src_id = 3, value1 = "ann", value2 = "9" };
        // Events with the same four fields are equal and hash alike, so the HashSet keeps one; a
        // different value2 makes them unequal, and Equals(null) returns false rather than
        // throwing.
        Assert.Equal(a, b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.Single(new HashSet<PubNubEvent> { a, b });
        Assert.NotEqual(a, new PubNubEvent { event_type = 400, src_id = 3, value1 = "ann", value2 = "" });
        Assert.False(a.Equals(null));
    }
}
