/*
 * One entry in the remote's server list. SetData fills both the monochrome and the coloured copies
 * of the name and presence text, and keeps the server id and access code. SelectServer opens
 * RemoteControl's access-code screen with those values, while ConnectToServer connects directly
 * without checking a code.
 */
using TMPro;
using UnityEngine;

public class RemoteServerButton : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI monochromeServerNameDisplay;
    [SerializeField] private TextMeshProUGUI coloredServerNameDisplay;
    [Space]
    [SerializeField] private TextMeshProUGUI monochromeServerPresenceDisplay;
    [SerializeField] private TextMeshProUGUI coloredServerPresenceDisplay;

    private long serverID;
    private string accessCode;
    private RemoteNetworkDiscovery networkDiscovery;

    public long ServerID => serverID;

    public void ConnectToServer()
    {
        networkDiscovery.Connect(serverID);
    }

    public void SelectServer()
    {
        // The server name is read back from the monochrome label, so SetData must have run first.
        RemoteControl.current.EnterServerAccess(monochromeServerNameDisplay.text, serverID, accessCode);
    }

    public void SetData(long serverID, RemoteNetworkDiscovery networkDiscovery, string serverName, string presence, string accessCode)
    {
        this.serverID = serverID;
        this.networkDiscovery = networkDiscovery;
        this.accessCode = accessCode;
        
        monochromeServerNameDisplay.text = serverName;
        coloredServerNameDisplay.text = serverName;
        
        monochromeServerPresenceDisplay.text = presence;
        coloredServerPresenceDisplay.text = presence;
    }
}
