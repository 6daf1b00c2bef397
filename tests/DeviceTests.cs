/*
 * Drives the app's scenes frame by frame through the World helper to check its Bluetooth LE units
 * and its HUD. Each test starts a fresh scene with World.NewScene and sends UI events as send
 * commands that name an object and a method. It then waits with World.Until, which takes a
 * condition and a description, or steps a fixed number of frames with World.Frames. Unit state is
 * read back through BluetoothManager connection IDs, characteristic values and the text World.Show
 * renders. The HUD test instead feeds binary status packets over a local TCP socket whose port it
 * passes to the scene through an environment variable.
 */
using System;
using System.IO;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>Bluetooth LE units on the simulated radio, and the HUD fed over its socket.</summary>
public class DeviceTests
{
    /// <summary>
    /// The device tests start here and it returns only once the list holds the Unit 9 label, so
    /// callers can assume the device list has been filled.
    /// </summary>
    private static void ToSettings()
    {
        World.Command("send Title StartPressed");
        World.Until(() => World.Screen<MainMenuScreen>() != null, "the main menu");
        World.Frames(2);
        World.Command("send MainMenu SettingsPressed");
        World.Until(() => World.Show().Contains("Label: \"Unit 9\""), "the devices in range");
    }

    /// <summary>
    /// Looks the connection ID up from the address on every call, so it reads whichever connection
    /// currently belongs to that address.
    /// </summary>
    private static int Characteristic(string address, string characteristic)
    {
        return BluetoothManager.GetCharacteristicAsShort(BluetoothManager.GetConnectionIDFromAddress(address), MiteNiaManager.MiteNiaServiceID, characteristic);
    }

    [Fact]
    public void SettingsListsUnitsInRangeAndIdentifyFlashesOne()
    {
        World.NewScene("mallory");
        ToSettings();
        // The list names the Lyter and the LyteStrip but not the proximity unit, and AutoScan is
        // off at this point.
        string screen = World.Show();
        Assert.Contains("Label: \"Lyter 7\"", screen);
        Assert.Contains("Label: \"LyteStrip 3\"", screen);
        Assert.DoesNotContain("Proximity 1", screen);
        Assert.False(AssassinGameManager.Instance.AutoScan);

        // Identify connects the unit at AA:04, and two frames later its activation characteristic
        // reads 1 and its feedback characteristic 7. The unit is then let go without a command,
        // and LyterConnectionID stays -1, so identifying does not make it the Lyter.
        World.Command("send DeviceEntry#3 IdentifyDevice");
        World.Until(() => BluetoothManager.GetConnectionIDFromAddress("AA:04") > 0, "the unit to connect");
        World.Frames(2);
        Assert.Equal(1, Characteristic("AA:04", MiteNiaManager.MiteNiaActivationID));
        Assert.Equal(7, Characteristic("AA:04", MiteNiaManager.MiteNiaFeedbackID));
        World.Until(() => BluetoothManager.GetConnectionIDFromAddress("AA:04") < 0, "the unit to be let go after its flash");
        Assert.Equal(-1, MiteNiaManager.LyterConnectionID);
        World.Command("send DeviceList BackButtonPressed");
    }

    [Fact]
    public void ConnectingGivesEachUnitItsRoleAndDisconnectClearsIt()
    {
        World.NewScene("niaj");
        // The connection-status component is fetched before navigating. It shows ConnectedObject
        // once a Lyter is connected and hides it again after the Lyter is disconnected.
        LS_UIConnectionStatus status = World.Root.GetComponentInChildren<LS_UIConnectionStatus>();
        ToSettings();
        // Connecting the first entry makes AA:01 the Lyter, which moves it out of the available
        // list into the Lyter slot with a disconnect button.
        World.Command("send DeviceEntry ConnectDevice");
        World.Until(() => World.Show().Contains("LyterNameLabel: \"Lyter: Lyter 7\""), "the Lyter's name");
        Assert.Equal("AA:01", MiteNiaManager.LyterAddress);
        Assert.Contains("LyterDisconnectButton", World.Show());
        Assert.DoesNotContain("Label: \"Lyter 7\"", World.Show());
        Assert.True(status.ConnectedObject.activeSelf);
        Assert.False(status.NotConnectedObject.activeSelf);

        // Capabilities 0: the role comes from the name.
        World.Command("send DeviceEntry#1 ConnectDevice");
        World.Until(() => World.Show().Contains("LyteStripNameLabel: \"LyteStrip: LyteStrip 3\""), "the LyteStrip's name");
        Assert.True(MiteNiaManager.LyteStripConnectionID > 0);

        // With a LyteStrip connected, a popup alert sets that strip's feedback characteristic to
        // 2. The popup is dismissed before the disconnect steps.
        LS_UIManager.Instance.PopupAlert("Incoming", null);
        World.Frames(2);
        Assert.Equal(2, Characteristic("AA:02", MiteNiaManager.MiteNiaFeedbackID));
        World.Command("send PopupAlert DismissButtonPressed");
        World.Frames(2);

        // Disconnecting the Lyter puts it back in the list and empties LyterAddress, and the
        // status display turns off over the following frames. The LyteStrip is then dropped
        // directly through BluetoothManager, so no unit stays connected.
        World.Command("send DeviceList DisconnectLyter");
        World.Until(() => World.Show().Contains("Label: \"Lyter 7\""), "the Lyter back in the list");
        Assert.Equal(string.Empty, MiteNiaManager.LyterAddress);
        World.Until(() => !status.ConnectedObject.activeSelf, "the connection status to drop");
        BluetoothManager.DisconnectFromDevice(MiteNiaManager.LyteStripConnectionID);
        World.Frames(3);
        World.Command("send DeviceList BackButtonPressed");
    }

    [Fact]
    public void AScannedUnitCodeConnectsItAndARememberedUnitReconnectsByItself()
    {
        World.NewScene("olivia");
        ToSettings();
        // The code is set in MITENIA_QR before the scan command, and scanning it connects the unit
        // at AA:01 as the Lyter.
        Environment.SetEnvironmentVariable("MITENIA_QR", "http://mitenia.com/LyterCode/7");
        World.Command("send DeviceList ScanQRCode");
        World.Until(() => MiteNiaManager.LyterConnectionID > 0, "the scanned Lyter");
        Assert.Equal("AA:01", MiteNiaManager.LyterAddress);

        // After the connection drops, leaving settings is enough for the remembered Lyter address
        // to be connected again without any further command.
        BluetoothManager.DisconnectFromDevice(MiteNiaManager.LyterConnectionID);
        World.Until(() => MiteNiaManager.LyterConnectionID < 0, "the Lyter to drop");
        World.Command("send DeviceList BackButtonPressed");
        World.Until(() => MiteNiaManager.LyterConnectionID > 0, "the remembered Lyter to reconnect");
        MiteNiaManager.LyterAddress = string.Empty;
        BluetoothManager.DisconnectFromDevice(MiteNiaManager.LyterConnectionID);
        World.Frames(3);
    }

    /// <summary>
    /// Writes the fields with BinaryWriter in little-endian order. Bools take one byte; ints and
    /// floats take 4 bytes and doubles 8; strings carry a length prefix. The reader must take the
    /// fields in exactly this order. Only the shield flag and energy, gameStatus, the two
    /// countdowns, the target string and the eliminated flag come from arguments or are checked;
    /// the rest are fixed.
    /// </summary>
    private static byte[] Status(int gameStatus, double gameCountdown, double missionCountdown, string target, bool eliminated)
    {
        MemoryStream packet = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(packet);
        writer.Write(4097u);
        writer.Write(true);
        writer.Write(0.75f);
        writer.Write("ABC123");
        writer.Write(gameStatus);
        writer.Write(gameCountdown);
        writer.Write(missionCountdown);
        writer.Write(2);
        writer.Write(1);
        writer.Write(target);
        writer.Write(12);
        writer.Write(3);
        writer.Write(65.0);
        writer.Write(target);
        writer.Write(string.Empty);
        writer.Write(eliminated);
        return packet.ToArray();
    }

    [Fact]
    public void AHudShowsWhatItsPhoneSends()
    {
        // Binding port 0 lets the OS pick a free loopback port. The listener is stopped at once so
        // the HUD scene can bind that port, which it receives through MITENIA_HUD_PORT.
        TcpListener free = new TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Environment.SetEnvironmentVariable("MITENIA_HUD_PORT", port.ToString());
        try
        {
            // The HUD must reach an initialized waiting screen, with no main menu built, before
            // the phone connects.
            World.NewScene("hud", "MainMenu");
            World.Until(() => World.Screen<WaitingForConnectionScreen>() != null && World.Screen<WaitingForConnectionScreen>().HasBeenInitialized, "the waiting screen");
            Assert.DoesNotContain("MainMenu(Clone)", World.Show());

            TcpClient phone = new TcpClient("127.0.0.1", port);
            World.Until(() => World.Show().Contains("CONNECTION ESTABLISHED"), "the phone's connection");
            NetworkStream stream = phone.GetStream();
            // Until five seconds after startup every packet counts as just after a stamp.
            World.Until(() => Time.realtimeSinceStartup > 5f, "five seconds after startup");
            // A game countdown of 3725 seconds shows as 01:02:05 (3600 + 120 + 5). The true and
            // 0.75 written after the leading value become UsingShield and ShieldEnergy.
            byte[] packet = Status(551, 3725, 0, "Zed", false);
            stream.Write(packet, 0, packet.Length);
            World.Until(() => World.Show().Contains("MissionInfoText: \"OPERATION STARTS IN\""), "the countdown");
            Assert.Contains("HoursText: \"01\"", World.Show());
            Assert.Contains("MinutesText: \"02\"", World.Show());
            Assert.Contains("SecondsText: \"05\"", World.Show());
            Assert.Contains("TargetAliasLabel: \"Zed\"", World.Show());
            Assert.True(AssassinGameManager.Instance.UsingShield);
            Assert.Equal(0.75f, AssassinGameManager.Instance.ShieldEnergy);

            // The four bytes of 4098 are sent on their own, ahead of the next full packet.
            stream.Write(BitConverter.GetBytes(4098u), 0, 4);
            World.Settle(0.3f);
            // With both countdowns at 0, the eliminated banner appears even though the eliminated
            // flag is false, and the seconds field keeps the 05 from the earlier packet.
            packet = Status(551, 0, 0, "Zed", false);
            stream.Write(packet, 0, packet.Length);
            World.Until(() => World.Show().Contains("TargetEliminatedText: \"TARGET\""), "the eliminated banner");
            Assert.Contains("SecondsText: \"05\"", World.Show());
            // The next packet within five seconds of the stamp leaves the banner up.
            stream.Write(packet, 0, packet.Length);
            World.Settle(0.5f);
            Assert.Contains("TargetEliminatedObject", World.Show());
            // After one phone has connected the HUD closes its listening socket, which
            // BluetoothManager.IsInitialized reports as false. The phone's own connection is
            // closed only after that.
            World.Until(() => !BluetoothManager.IsInitialized(), "the listen socket to close after the first phone");
            phone.Close();
        }
        finally
        {
            // Environment variables are process-wide, so clearing this one keeps later scenes in
            // the same run from seeing this port.
            Environment.SetEnvironmentVariable("MITENIA_HUD_PORT", null);
        }
    }
}
