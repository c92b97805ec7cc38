/*
 * Connects Mirror's NetworkDiscovery to the UI on both sides. The desktop hosts a room and
 * advertises its name and a four-digit access code, while the remote searches the local network
 * and lists each answering server as a button. discoveredServers, keyed by server id, holds the
 * latest response per server, and Connect reads the address from it. A search shows a no-servers
 * message after five seconds unless a first response cancels that timer.
 */
using System.Collections.Generic;
using Mirror;
using Mirror.Discovery;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponent(typeof(NetworkDiscovery))]
public class RemoteNetworkDiscovery : MonoBehaviour
{
    /// <summary>
    /// Filled from the same GameObject in Awake when it is left unassigned. RequireComponent makes
    /// sure that component exists.
    /// </summary>
    [SerializeField] private NetworkDiscovery networkDiscovery;
    
    [Foldout("Desktop UI", true, false, true)]
    [SerializeField] private TMP_InputField roomNameInputField;
    [SerializeField] private GameObject unableToChangeNameWarn;
    [SerializeField] private TextMeshProUGUI accessCodeDisplay;
    [SerializeField] private Animator networkInstructionsAnimator;
    [SerializeField] private TextMeshProUGUI connectionInstructionDisplay;
    
    [Foldout("Remote UI", true, false, true)]
    [SerializeField] private LayoutGroup serversListDisplay;
    [SerializeField] private RemoteServerButton serverButtonTemplate;
    [Space]
    [SerializeField] private GameObject loadingIcon;
    [SerializeField] private GameObject noServersFoundMessage;
    [SerializeField] private GameObject refreshButton;

    private string serverAccessCode;

    /// <summary>
    /// Set in Awake. RemoteControl and the static SetPresence reach this instance through it.
    /// </summary>
    public static RemoteNetworkDiscovery current;

    /// <summary>
    /// Buttons made during the current search. ClearServerButtons destroys them before each new
    /// search or hosting session.
    /// </summary>
    private List<RemoteServerButton> generatedServerButtons = new List<RemoteServerButton>();

    public NetworkDiscovery NetworkDiscovery => networkDiscovery;

    private void Awake()
    {
        current = this;
        
        if(!networkDiscovery)
            networkDiscovery = GetComponent<NetworkDiscovery>();

        if (roomNameInputField)
        {
            // Restores the room name saved by StartHosting, using the device name when none was
            // saved.
            roomNameInputField.text = JSONPlayerPrefs.GetString("DesktopRoomName", SystemInfo.deviceName);
        }
    }

    /// <summary>
    /// Latest discovery response for each server id. It is emptied at the start of each search and
    /// each hosting session.
    /// </summary>
    private readonly Dictionary<long, ServerResponse> discoveredServers =
        new();

        // Call this on the client to start looking for available servers
        public void StartSearchingServers()
        {
            loadingIcon.SetActive(true);
            noServersFoundMessage.SetActive(false);
            refreshButton.SetActive(false);
            
            // Old buttons and responses are cleared first, so results from an earlier search never
            // appear in the new list.
            ClearServerButtons();
            
            discoveredServers.Clear();
    
            networkDiscovery.StartDiscovery();
            
            // Cancels any timeout still pending from an earlier search. Otherwise an older timer
            // could stop this search early.
            CancelInvoke();
            
            // After five seconds with no server found, showNoServersFoundMessage stops discovery
            // and shows the message.
            Invoke(nameof(showNoServersFoundMessage), 5);
        }

        public void StartHosting()
        {
            ClearServerButtons();
            
            discoveredServers.Clear();
            
            NetworkManager.singleton.StartHost();
    
            serverAccessCode = $"{Random.Range(0, 9)}{Random.Range(0, 9)}{Random.Range(0, 9)}{Random.Range(0, 9)}";

            // Name and code are set before AdvertiseServer so that the advertisement carries them.
            networkDiscovery.ServerName = roomNameInputField.text;
            networkDiscovery.ServerAccessCode = serverAccessCode;
    
            networkDiscovery.AdvertiseServer();

            // accessCodeDisplay is optional. When it is present, connectionInstructionDisplay is
            // written as well, naming the room in purple bold.
            if (accessCodeDisplay)
            {
                accessCodeDisplay.text = serverAccessCode;

                connectionInstructionDisplay.text = $"Ingresa a la sala <color=#AA80FF><b>{roomNameInputField.text}</b></color> e introduce el código que se muestra arriba.";
            }

            roomNameInputField.interactable = false;
            
            if (unableToChangeNameWarn)
            {
                unableToChangeNameWarn.SetActive(true);
            }
            
            networkInstructionsAnimator.SetBool("Show", true);

            // Saved so that Awake can restore the same room name next time.
            JSONPlayerPrefs.SetString("DesktopRoomName", roomNameInputField.text);
            JSONPlayerPrefs.Save();
        }

        public void StopHosting()
        {
            NetworkManager.singleton.StopHost();
            
            networkDiscovery.StopDiscovery();

            roomNameInputField.interactable = true;
            
            if (unableToChangeNameWarn)
            {
                unableToChangeNameWarn.SetActive(false);
            }
            
            networkInstructionsAnimator.SetBool("Show", false);
        }

        public void Connect(long serverID)
        {
            networkDiscovery.StopDiscovery();
    
            // The indexer throws KeyNotFoundException when serverID is not among the responses of
            // the current search.
            NetworkManager.singleton.StartClient(discoveredServers[serverID].uri);
        }

        public void OnDiscoveredServer(ServerResponse info)
        {
            // A repeat response from a known server updates its existing button and replaces the
            // stored response, without creating a second button.
            if (discoveredServers.ContainsKey(info.serverId))
            {
                foreach (RemoteServerButton rsb in generatedServerButtons)
                {
                    if (rsb.ServerID == info.serverId)
                    {
                        rsb.SetData(info.serverId, this, info.serverName, info.richPresence, info.accessCode);
                    }
                }
                
                discoveredServers[info.serverId] = info;
            }
            else
            {
                // The first response from a server creates its button, hides the loading and
                // no-servers states, shows refresh and cancels the timeout.
                discoveredServers[info.serverId] = info;
                
                RemoteServerButton newServerButton = Instantiate(serverButtonTemplate, serversListDisplay.transform);
                newServerButton.SetData(info.serverId, this, info.serverName, info.richPresence, info.accessCode);

                generatedServerButtons.Add(newServerButton);
                
                loadingIcon.SetActive(false);
                noServersFoundMessage.SetActive(false);
                refreshButton.SetActive(true);
                
                // Cancels every Invoke on this component. Here that is only the pending
                // showNoServersFoundMessage.
                CancelInvoke();
            }
        }

        private void ClearServerButtons()
        {
            foreach (RemoteServerButton gsb in generatedServerButtons)
            {
                Destroy(gsb.gameObject);
            }
    
            generatedServerButtons.Clear();
        }

        /// <summary>
        /// Reached only when no server answered within the five seconds. It stops discovery so the
        /// search ends.
        /// </summary>
        private void showNoServersFoundMessage()
        {
            networkDiscovery.StopDiscovery();
            
            loadingIcon.SetActive(false);
            noServersFoundMessage.SetActive(true);
            refreshButton.SetActive(true);
        }

        public static void SetPresence(string presence)
        {
            // Stores the text on the current instance's discovery component. It throws
            // NullReferenceException if no instance has run Awake.
            current.networkDiscovery.RichPresence = presence;
        }
}
