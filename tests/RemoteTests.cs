/*
 * Drives room discovery with the Remote and Karaoke scenes loaded in one process. The desktop
 * hosts a named room with a four-digit access code and a presence string. The remote searches,
 * lists the room, and connects only with the matching code. The last test covers account creation
 * on the remote: each validation toast, saved files that hold the email but not the password, and
 * a greeting that survives a restart.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class RemoteTests : EngineTest
{
    /// <summary>The remote, then the desktop hosting its room in the same process.</summary>
    private static RemoteNetworkDiscovery HostAndSearch(out RemoteNetworkDiscovery host)
    {
        // The remote's discovery object is kept before Karaoke loads, because loading Karaoke
        // replaces RemoteNetworkDiscovery.current with the host's.
        StandIn.LoadScene("Remote");
        RemoteNetworkDiscovery remote = RemoteNetworkDiscovery.current;
        // The room name and songs folder are stored before Karaoke loads, so the host has them
        // when the scene starts.
        JSONPlayerPrefs.SetString("DesktopRoomName", "Sala de Ana");
        JSONPlayerPrefs.SetString("SongsFolder", SongsFolder);
        StandIn.LoadScene("Karaoke");
        host = RemoteNetworkDiscovery.current;
        Step();
        remote.StartSearchingServers();
        // Waits, with a limit of 300 and also waiting for threads, until exactly one server button
        // is listed for the hosted room.
        Until(() => Object.FindObjectsOfType<RemoteServerButton>().Length == 1, 300, true);
        return remote;
    }

    [Fact]
    public void AHostedRoomIsListedWithItsNameAndPresence()
    {
        HostAndSearch(out RemoteNetworkDiscovery host);
        Assert.Matches("^[0-9]{4}$", Text("Access Code"));
        // While the room is hosted its name field is locked; StopHosting below unlocks it.
        Assert.False(Find<TMP_InputField>("Room Name").interactable);
        Assert.Equal("Sala de Ana", Text("Server Name"));
        Assert.Equal("En el Menú Principal", Text("Server Presence"));
        Assert.False(Shown("Searching"));
        Assert.True(Shown("Refresh"));

        // The new presence reaches the listed button without a second button appearing.
        RemoteNetworkDiscovery.SetPresence("Cantando Ana - Luna");
        Until(() => Text("Server Presence") == "Cantando Ana - Luna", 300, true);
        Assert.Single(Object.FindObjectsOfType<RemoteServerButton>());
        host.StopHosting();
        Assert.True(Find<TMP_InputField>("Room Name").interactable);
    }

    [Fact]
    public void WithoutARoomTheSearchShowsNoRoomsAfterFiveSeconds()
    {
        StandIn.LoadScene("Remote");
        RemoteNetworkDiscovery.current.StartSearchingServers();
        // After 99 steps the search is still running; two more steps pass the five-second limit
        // the test is named for.
        Step(99);
        Assert.True(Shown("Searching"));
        Assert.False(Shown("No Rooms Found"));
        Step(2);
        Assert.False(Shown("Searching"));
        Assert.True(Shown("No Rooms Found"));
        Assert.True(Shown("Refresh"));
    }

    [Fact]
    public void TheRightAccessCodeConnectsToTheDesktopAndAWrongOneIsRefused()
    {
        // current is pointed back at the remote, because loading Karaoke made it the host.
        RemoteNetworkDiscovery.current = HostAndSearch(out RemoteNetworkDiscovery host);
        // The private access code is read so that a surely wrong code can be built: 1111 when the
        // code is 0000, otherwise 0000.
        string code = Get<string>(host, "serverAccessCode");
        Type("RemoteServerButton.SelectServer");
        Assert.Equal("Sala de Ana", Text("Room Name"));
        // Earlier output is discarded so the Contains below sees only the refusal.
        Printed();
        Type("Access Code=" + (code == "0000" ? "1111" : "0000"), "RemoteControl.ConnectToServer");
        Assert.Contains("Toast Text: \"Código Incorrecto\"", Printed());
        Type("Access Code=" + code, "RemoteControl.ConnectToServer");
        UntilPrinted("Host: client connected", true);
    }

    [Fact]
    public void CreatingAnAccountChecksItsDataSavesItAndLaterBootsGreetIt()
    {
        StandIn.LoadScene("Remote");
        Step();
        Assert.False(Shown("Back"));
        Type("RemoteControl.EnterCreateAccount");
        // Each row fills all five fields and then expects its toast; the null row creates the
        // account, so repeating the same data yields the in-use message.
        foreach ((string[] data, string toast) in new[]
        {
            (new[] { "ana", "", "", "clave", "clave" }, "Faltan datos"),
            (new[] { "ana", "ana.correo.com", "ana.correo.com", "clave", "clave" }, "Correo electrónico no válido"),
            (new[] { "ana", "ana@correo.com", "ana@otro.com", "clave", "clave" }, "Los correos electrónicos no coinciden"),
            (new[] { "ana", "ana@correo.com", "ana@correo.com", "clave", "otra" }, "Las contraseñas no coinciden"),
            (new[] { "ana", "ana@correo.com", "ana@correo.com", "clave", "clave" }, null),
            (new[] { "ana", "ana@correo.com", "ana@correo.com", "clave", "clave" }, "Estas credenciales ya están en uso"),
        })
        {
            Type($"Username={data[0]}", $"Email={data[1]}", $"Confirm Email={data[2]}", $"Password={data[3]}", $"Confirm Password={data[4]}");
            Printed();
            Type("RemoteControl.CreateProfile");
            if (toast != null) Assert.Contains($"Toast Text: \"{toast}\"", Printed());
        }
        string greeting = Text("Greeting");
        // The greeting shows the username followed by its four-digit unique ID inside a colour
        // tag.
        Assert.Matches("^¡Hola, ana<color=#AA80FF>#[0-9]{4}</color>!$", greeting);
        Assert.Contains("ana@correo.com", File.ReadAllText(ProfilesManager.profilesSaveDataPath));
        // The password must appear in neither the profiles file nor the prefs file, while the
        // email is stored.
        Assert.DoesNotContain("clave", File.ReadAllText(ProfilesManager.profilesSaveDataPath));
        Assert.DoesNotContain("clave", File.ReadAllText(Application.persistentDataPath + "/PlayerPrefs.json"));

        // After a restart the remote greets the same user and opens the main menu without a new
        // login.
        Restart();
        StandIn.LoadScene("Remote");
        Step();
        Assert.Equal(greeting, Text("Greeting"));
        Assert.True(Shown("Main Menu"));
    }
}
