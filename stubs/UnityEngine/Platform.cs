// Stand-in for the Unity engine (not rebuilt here): the device and platform side the scripts use.
// Input reads UNITY_LOCATION ("lat,lon") and UNITY_HEADING (degrees), PlayerPrefs persists to the
// file UNITY_PLAYERPREFS names, WWW goes over HttpClient, and AndroidJavaClass reaches the C#
// stand-in of a Java class (stubs/Android) by reflection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum LocationServiceStatus
    {
        Stopped,
        Initializing,
        Running,
        Failed
    }

    public struct LocationInfo
    {
        public float latitude;
        public float longitude;
        public float horizontalAccuracy;
        public double timestamp;
    }

    public class LocationService
    {
        private int startFrame = -1;

        public bool isEnabledByUser
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_LOCATION")); }
        }

        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            if (startFrame < 0) startFrame = Time.frameCount;
        }

        public void Stop()
        {
            startFrame = -1;
        }

        /// <summary>Initializing in the frame the service starts, Running after it.</summary>
        public LocationServiceStatus status
        {
            get
            {
                if (startFrame < 0) return LocationServiceStatus.Stopped;
                if (!isEnabledByUser) return LocationServiceStatus.Failed;
                return Time.frameCount > startFrame ? LocationServiceStatus.Running : LocationServiceStatus.Initializing;
            }
        }

        public LocationInfo lastData
        {
            get
            {
                LocationInfo info = new LocationInfo();
                string[] parts = (Environment.GetEnvironmentVariable("UNITY_LOCATION") ?? string.Empty).Split(',');
                if (parts.Length == 2)
                {
                    info.latitude = float.Parse(parts[0], CultureInfo.InvariantCulture);
                    info.longitude = float.Parse(parts[1], CultureInfo.InvariantCulture);
                    // The accuracy is fixed at 5 metres, where Unity reports the device's own
                    // estimate.
                    info.horizontalAccuracy = 5f;
                    info.timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                }
                return info;
            }
        }
    }

    public class Compass
    {
        public bool enabled;

        public float magneticHeading
        {
            get
            {
                // The heading is read whether or not enabled is set, while Unity's compass needs
                // enabled set to true to give readings.
                float heading;
                float.TryParse(Environment.GetEnvironmentVariable("UNITY_HEADING"), NumberStyles.Float, CultureInfo.InvariantCulture, out heading);
                return heading;
            }
        }

        public double timestamp
        {
            // This counts seconds since startup, where Unity's compass timestamp counts seconds
            // since 1970.
            get { return Time.realtimeSinceStartup; }
        }
    }

    public static class Input
    {
        public static readonly LocationService location = new LocationService();
        public static readonly Compass compass = new Compass();
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    string file = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            int split = line.IndexOf('=');
                            if (split > 0) values[Uri.UnescapeDataString(line.Substring(0, split))] = Uri.UnescapeDataString(line.Substring(split + 1));
                        }
                    }
                }
                return values;
            }
        }

        public static string GetString(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? string.Empty;
        }

        public static void Save()
        {
            string file = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
            if (string.IsNullOrEmpty(file)) return;
            File.WriteAllLines(file, Values.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
        }
    }

    /// <summary>An HTTP request that runs in the background; a coroutine yields it until isDone.</summary>
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
        private volatile bool done;
        private byte[] data;

        public string url { get; private set; }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; }

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            Task.Run(() => Fetch(postData, headers));
        }

        public bool isDone
        {
            get { return done; }
        }

        public string text
        {
            get { return done && data != null ? System.Text.Encoding.UTF8.GetString(data) : null; }
        }

        public Texture2D texture
        {
            // Data that is not PNG gives null here. Unity's texture property also decodes JPEG and
            // returns a small placeholder image when decoding fails.
            get { return done ? Texture2D.FromPng(data) : null; }
        }

        /// <summary>Releases the downloaded data.</summary>
        public void Dispose()
        {
            // Only drops the bytes, and the background request keeps running. Unity's Dispose
            // aborts a download that is still in progress.
            data = null;
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        private async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content != null) request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        else
                        {
                            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    data = await response.Content.ReadAsByteArrayAsync();
                    Dictionary<string, string> received = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
                    {
                        received[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                    }
                    received["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
                    responseHeaders = received;
                    if (!response.IsSuccessStatusCode) error = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                error = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            }
            done = true;
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>A texture sized from the PNG header, or null when the data is not a PNG.</summary>
        internal static Texture2D FromPng(byte[] png)
        {
            if (png == null || png.Length < 24 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G') return null;
            int width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
            int height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
            return new Texture2D(width, height);
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Any name gives a new shader here. Unity's Shader.Find returns null when no shader
            // has that name.
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.length = (float)lengthSamples / frequency;
            return clip;
        }
    }

    /// <summary>Plays nothing aloud: a clip counts as playing for its length.</summary>
    public class AudioSource : MonoBehaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        private float endTime = -1f;

        public void Play()
        {
            endTime = clip != null ? Time.time + clip.length : -1f;
        }

        public bool isPlaying
        {
            get { return Time.time < endTime; }
        }
    }

    public class AndroidJavaObject
    {
        protected Type javaType;
        protected object instance;

        internal AndroidJavaObject(object instance)
        {
            this.instance = instance;
            javaType = instance != null ? instance.GetType() : null;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(instance, methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Wrap<T>(Invoke(instance, methodName, args));
        }

        protected object Invoke(object target, string methodName, object[] args)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo method = javaType.GetMethods(flags).First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            return method.Invoke(target, args);
        }

        protected static T Wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && !(value is AndroidJavaObject)) return (T)(object)new AndroidJavaObject(value);
            return (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(null)
        {
            javaType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(null, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Wrap<T>(Invoke(null, methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            FieldInfo field = javaType.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            object value = field != null ? field.GetValue(null) : javaType.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Static).GetValue(null);
            return Wrap<T>(value);
        }
    }

    public class GUIContent
    {
    }

    public class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        /// <summary>Editor layout only: there is no GUI to space here.</summary>
        public static void Space(float pixels)
        {
        }
    }
}
