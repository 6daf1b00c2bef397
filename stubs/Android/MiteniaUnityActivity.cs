// Stand-in for the Java side of the Android app (not rebuilt here), reached by AndroidJavaClass:
// the server address (MITENIA_SERVER), the sign-in service (signs in as MITENIA_USER at the device
// location), the QR scanner (sees MITENIA_QR), the device orientation (UNITY_HEADING) and the HUD's
// Bluetooth socket, a TCP socket on 127.0.0.1:MITENIA_HUD_PORT. Answers go back the way Android's
// do, as UnitySendMessage calls that the next frame runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using com.unity3d.player;

namespace com.mitenia.assassin
{
    public class MiteniaUnityActivity
    {
        public static MiteniaUnityActivity thisActivity = new MiteniaUnityActivity();

        private TcpListener listener;
        private int nextSocket = 1;
        private readonly Dictionary<string, TcpClient> sockets = new Dictionary<string, TcpClient>();
        private readonly ConcurrentDictionary<string, ConcurrentQueue<byte[]>> received = new ConcurrentDictionary<string, ConcurrentQueue<byte[]>>();

        public static string GetMiteniaServerAddress()
        {
            return Environment.GetEnvironmentVariable("MITENIA_SERVER");
        }

        public static void ResetCookies()
        {
            // The sign-in stand-in keeps no cookies of its own.
        }

        /// <summary>Signs in as MITENIA_USER, then hands the session token to MiteNiaManager.</summary>
        public void MiteNia_Login(string url)
        {
            Task.Run(async () =>
            {
                string user = Environment.GetEnvironmentVariable("MITENIA_USER");
                if (string.IsNullOrEmpty(user))
                {
                    UnityPlayer.UnitySendMessage("MiteNiaManager", "FailedSetSessionToken", "No user to sign in as (MITENIA_USER)");
                    return;
                }
                string[] location = (Environment.GetEnvironmentVariable("UNITY_LOCATION") ?? string.Empty).Split(',');
                Dictionary<string, string> form = new Dictionary<string, string> { { "alias", user } };
                if (location.Length == 2)
                {
                    form["lat"] = location[0].Trim();
                    form["lon"] = location[1].Trim();
                }
                try
                {
                    using (HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }))
                    using (HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form)))
                    {
                        IEnumerable<string> cookies;
                        string token = null;
                        if (response.Headers.TryGetValues("Set-Cookie", out cookies))
                        {
                            string cookie = cookies.FirstOrDefault(c => c.StartsWith("_MiteNiaAssassin_session="));
                            if (cookie != null) token = cookie.Substring("_MiteNiaAssassin_session=".Length).Split(';')[0];
                        }
                        if (response.IsSuccessStatusCode && !string.IsNullOrEmpty(token))
                        {
                            UnityPlayer.UnitySendMessage("MiteNiaManager", "SetSessionToken", token);
                        }
                        else
                        {
                            UnityPlayer.UnitySendMessage("MiteNiaManager", "FailedSetSessionToken", (int)response.StatusCode + " " + response.ReasonPhrase);
                        }
                    }
                }
                catch (Exception ex)
                {
                    UnityPlayer.UnitySendMessage("MiteNiaManager", "FailedSetSessionToken", ex.Message);
                }
            });
        }

        public void MiteNia_ScanQRCode()
        {
            UnityPlayer.UnitySendMessage("MiteNiaManager", "ScannedQRCode", Environment.GetEnvironmentVariable("MITENIA_QR") ?? string.Empty);
        }

        /// <summary>The compass heading in radians; the device lies level, so pitch and roll are 0.</summary>
        public float GetYaw()
        {
            float heading;
            float.TryParse(Environment.GetEnvironmentVariable("UNITY_HEADING"), NumberStyles.Float, CultureInfo.InvariantCulture, out heading);
            return heading * (float)Math.PI / 180f;
        }

        public float GetPitch()
        {
            return 0f;
        }

        public float GetRoll()
        {
            return 0f;
        }

        /// <summary>
        /// Listens for the phone that feeds this HUD, when this device is one (MITENIA_HUD_PORT set).
        /// </summary>
        public void EnableBluetoothListenSocket(string name, string uuid)
        {
            string port = Environment.GetEnvironmentVariable("MITENIA_HUD_PORT");
            if (string.IsNullOrEmpty(port) || listener != null) return;
            listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
            listener.Start();
            TcpListener listening = listener;
            Thread thread = new Thread(() => AcceptLoop(listening));
            thread.IsBackground = true;
            thread.Start();
            UnityPlayer.UnitySendMessage("BluetoothManager", "BluetoothListenSocketEnabled", name);
        }

        public void DisableBluetoothListenSocket()
        {
            if (listener == null) return;
            listener.Stop();
            listener = null;
            UnityPlayer.UnitySendMessage("BluetoothManager", "BluetoothListenSocketDisabled", string.Empty);
        }

        private void AcceptLoop(TcpListener listening)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listening.AcceptTcpClient();
                    string socketId;
                    lock (sockets)
                    {
                        socketId = "socket" + nextSocket++;
                        sockets[socketId] = client;
                    }
                    received[socketId] = new ConcurrentQueue<byte[]>();
                    UnityPlayer.UnitySendMessage("BluetoothManager", "BluetoothSocketConnected", socketId);
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        /// <summary>Reads the socket on a background thread; each block read is one data message.</summary>
        public void EnableSocketRead(string socketId)
        {
            TcpClient client;
            lock (sockets)
            {
                if (!sockets.TryGetValue(socketId, out client)) return;
            }
            Thread thread = new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                try
                {
                    int count;
                    while ((count = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received[socketId].Enqueue(buffer.Take(count).ToArray());
                        UnityPlayer.UnitySendMessage("BluetoothManager", "BluetoothSocketData", socketId);
                    }
                }
                catch (Exception)
                {
                    // A reset connection counts as closed.
                }
                client.Close();
                lock (sockets)
                {
                    sockets.Remove(socketId);
                }
                UnityPlayer.UnitySendMessage("BluetoothManager", "BluetoothSocketClosed", socketId);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public byte[] ReadSocketData(string socketId)
        {
            ConcurrentQueue<byte[]> queue;
            byte[] data;
            if (received.TryGetValue(socketId, out queue) && queue.TryDequeue(out data)) return data;
            return new byte[0];
        }
    }
}

namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        /// <summary>Queues a SendMessage for the main thread, as Android's UnityPlayer does.</summary>
        public static void UnitySendMessage(string objectName, string methodName, string argument)
        {
            UnityEngine.PlayerLoop.QueueMessage(objectName, methodName, argument);
        }
    }
}
