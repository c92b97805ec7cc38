/*
 * Drives the remote's menu flow. Each Enter method slides the current panel out to the left
 * through its animator, slides the next panel in from the right, and records the new panel's name
 * in currentMenu, which CurrentMenuToLeft reads on the next change. On start it loads local
 * profiles, then either shows the log-in options on first boot or opens the main menu for the
 * last-used profile, found by credentials kept in JSONPlayerPrefs. Server access compares the
 * typed code with the code the chosen server advertised before RemoteNetworkDiscovery connects.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class RemoteControl : MonoBehaviour
{
    [SerializeField] private RectTransform rootTransform;
    
    [Foldout("Main Menu", true, false, true)]
    [SerializeField] private Animator mainMenuAnimator;
    [Space]
    [SerializeField] private TextMeshProUGUI mainMenuHeader;

    [Foldout("Servers List Menu", true, false, true)]
    [SerializeField] private Animator serversListAnimator;

    [Foldout("Server Access Menu", true, false, true)]
    [SerializeField] private Animator serverAccessAnimator;
    [SerializeField] private TextMeshProUGUI serverAccessHeader;
    [SerializeField] private TMP_InputField serverAccessCodeInputField;
    
    [Foldout("Log In Menu", true, false, true)]
    [SerializeField] private Animator logInMenuAnimator;
    [SerializeField] private GameObject logInBackButton;
    [SerializeField] private GameObject logInLocalProfilesButton;

    [Foldout("Create Account Menu", true, false, true)]
    [SerializeField] private Animator createAccountAnimator;
    [Space]
    [SerializeField] private TMP_InputField createAccountUsernameField;
    [SerializeField] private TMP_InputField createAccountEmailField;
    [SerializeField] private TMP_InputField createAccountConfirmEmailField;
    [SerializeField] private TMP_InputField createAccountPasswordField;
    [SerializeField] private TMP_InputField createAccountConfirmPasswordField;

    /// <summary>
    /// Stays true until CreateProfile sets the "RemoteInit" flag, so the log-in options stay the
    /// entry point until an account is made.
    /// </summary>
    private bool firstBoot;

    private string currentMenu;

    private long currentSelectedServerID;
    private string currentSelectedServerAccessCode;
    /// <summary>
    /// Index into ProfilesManager's list. It is -1 when the saved latest credentials no longer
    /// match any profile.
    /// </summary>
    private int currentActiveProfile;

    /// <summary>
    /// Set in Awake. RemoteServerButton reaches the menus through this field.
    /// </summary>
    public static RemoteControl current;

    private void Awake()
    {
        current = this;
    }

    void Start()
    {
        firstBoot = !JSONPlayerPrefs.GetBool("RemoteInit");

        // When loading fails, the in-memory holder is written out so that a Profiles.json file
        // exists on later starts.
        if (!ProfilesManager.LoadProfiles())
        {
            ProfilesManager.SaveProfiles();
        }

        if (firstBoot)
        {
            EnterLogInOptions();
        }
        else
        {
            // If the saved credentials match no profile, this is -1 and EnterMainMenu throws when
            // it looks up the profile.
            currentActiveProfile = GetLatestProfileIndex();

            EnterMainMenu();
        }
    }

    public void EnterMainMenu()
    {
        // Must run before currentMenu is overwritten, because it slides out the panel named there.
        CurrentMenuToLeft();

        UserProfile userProfile = ProfilesManager.GetUserProfile(currentActiveProfile);
        // Shows the username followed by the profile's # tag in a purple colour tag.
        mainMenuHeader.text = $"¡Hola, {userProfile.username}<color=#AA80FF>{userProfile.uniqueID}</color>!";

        mainMenuAnimator.SetTrigger("FromRight");

        currentMenu = "MainMenu";
    }

    public void EnterLogInOptions()
    {
        CurrentMenuToLeft();

        logInMenuAnimator.SetTrigger("FromRight");

        // On first boot there is no profile yet, so the back and local-profiles buttons are
        // hidden.
        logInBackButton.SetActive(!firstBoot);
        logInLocalProfilesButton.SetActive(!firstBoot);

        // Turns the local-profiles button off for one frame and then sets it back.
        StartCoroutine(_refreshLocalProfilesButton());

        currentMenu = "LogIn";
    }

    public void EnterCreateAccount()
    {
        CurrentMenuToLeft();

        createAccountAnimator.SetTrigger("FromRight");

        currentMenu = "CreateProfile";
    }

    public void EnterServersList()
    {
        CurrentMenuToLeft();

        serversListAnimator.SetTrigger("FromRight");

        currentMenu = "ServersList";
    }

    public void EnterServerAccess(string serverName, long serverID, string serverAccessCode)
    {
        CurrentMenuToLeft();

        // Kept for ConnectToServer, which checks the typed code against this access code.
        currentSelectedServerID = serverID;
        currentSelectedServerAccessCode = serverAccessCode;

        serverAccessHeader.text = serverName;

        serverAccessAnimator.SetTrigger("FromRight");

        currentMenu = "ServerAccess";
    }

    public void CreateProfile()
    {
        // All five fields must be non-empty before any other check runs.
        if (createAccountUsernameField.text.Length <= 0 || createAccountEmailField.text.Length <= 0 || createAccountConfirmEmailField.text.Length <= 0 ||
            createAccountPasswordField.text.Length <= 0 || createAccountConfirmPasswordField.text.Length <= 0)
        {
            ToastNotification.Show("Faltan datos", ToastNotification.NotificationType.Error);
            
            return;
        }

        if (!createAccountEmailField.text.Contains("@") || !createAccountEmailField.text.Contains("."))
        {
            ToastNotification.Show("Correo electrónico no válido", ToastNotification.NotificationType.Error);
            
            return;
        }

        if (createAccountEmailField.text != createAccountConfirmEmailField.text)
        {
            ToastNotification.Show("Los correos electrónicos no coinciden", ToastNotification.NotificationType.Error);
            
            return;
        }
        
        if (createAccountPasswordField.text != createAccountConfirmPasswordField.text)
        {
            ToastNotification.Show("Las contraseñas no coinciden", ToastNotification.NotificationType.Error);

            return;
        }

        // The salt combines username and email, so the same password stores a different string for
        // each account.
        string password = UserProfile.HashPassword(createAccountUsernameField.text, createAccountPasswordField.text, createAccountEmailField.text);
        // Every new profile gets picture 0. The plain password is never passed on, only its hash.
        bool profileCreated = ProfilesManager.CreateProfile(0, createAccountUsernameField.text, password, createAccountEmailField.text);

        if (profileCreated)
        {
            // Looked up with the hashed password, because that is the value stored in the profile.
            currentActiveProfile = ProfilesManager.GetUserProfileIndex(createAccountUsernameField.text, password, createAccountEmailField.text);
            
            ProfilesManager.SaveProfiles();

            // Makes the next Start skip the log-in options and open the main menu.
            JSONPlayerPrefs.SetBool("RemoteInit", true);

            // Stores the same three values, including the hash, so that GetLatestProfileIndex can
            // find this profile on the next start.
            SetLatestProfile(createAccountUsernameField.text, password, createAccountEmailField.text);
            
            EnterMainMenu();
        }
        else
        {
            ToastNotification.Show("Estas credenciales ya están en uso", ToastNotification.NotificationType.Error);
        }
    }

    public void ConnectToServer()
    {
        // Exact string comparison of the typed code with the code from the selected server's
        // discovery response.
        if (serverAccessCodeInputField.text == currentSelectedServerAccessCode)
        {
            RemoteNetworkDiscovery.current.Connect(currentSelectedServerID);
        }
        else
        {
            ToastNotification.Show("Código Incorrecto", ToastNotification.NotificationType.Error);
        }
    }
    
    private void SetLatestProfile(string username, string password, string email)
    {
        JSONPlayerPrefs.SetString("RemoteLatestProfileUsername", username);
        JSONPlayerPrefs.SetString("RemoteLatestProfilePassword", password);
        JSONPlayerPrefs.SetString("RemoteLatestProfileEmail", email);
        JSONPlayerPrefs.Save();
    }
    
    private int GetLatestProfileIndex() => ProfilesManager.GetUserProfileIndex(
        JSONPlayerPrefs.GetString("RemoteLatestProfileUsername"),
        JSONPlayerPrefs.GetString("RemoteLatestProfilePassword"),
        JSONPlayerPrefs.GetString("RemoteLatestProfileEmail"));

    /// <summary>
    /// On the first call currentMenu is null, so no case matches and nothing slides out.
    /// </summary>
    private void CurrentMenuToLeft()
    {
        switch (currentMenu)
        {
            case "MainMenu":
                mainMenuAnimator.SetTrigger("ToLeft");
                break;
            
            case "LogIn":
                logInMenuAnimator.SetTrigger("ToLeft");
                break;
            
            case "CreateProfile":
                createAccountAnimator.SetTrigger("ToLeft");
                break;
            
            case "ServersList":
                serversListAnimator.SetTrigger("ToLeft");
                break;
            
            case "ServerAccess":
                serverAccessAnimator.SetTrigger("ToLeft");
                break;
        }
    }

    private void DisableAllCanvasGroups()
    {
        CanvasGroup mainMenuCanvasGroup = mainMenuAnimator.GetComponent<CanvasGroup>();
        CanvasGroup serversListCanvasGroup = serversListAnimator.GetComponent<CanvasGroup>();
        CanvasGroup serverAccessCanvasGroup = serverAccessAnimator.GetComponent<CanvasGroup>();
            
        mainMenuCanvasGroup.alpha = 0;
        mainMenuCanvasGroup.interactable = false;
        mainMenuCanvasGroup.blocksRaycasts = false;
                        
        serversListCanvasGroup.alpha = 0;
        serversListCanvasGroup.interactable = false;
        serversListCanvasGroup.blocksRaycasts = false;
        
        serverAccessCanvasGroup.alpha = 0;
        serverAccessCanvasGroup.interactable = false;
        serverAccessCanvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Runs across two frames: the button is off for one frame, then shown only when this is not
    /// the first boot.
    /// </summary>
    private IEnumerator _refreshLocalProfilesButton()
    {
        logInLocalProfilesButton.SetActive(false);
        yield return null;
        logInLocalProfilesButton.SetActive(!firstBoot);
    }
}
