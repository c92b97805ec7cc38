/*
 * Keeps every local user profile in one static in-memory holder, which is loaded from and saved to
 * Profiles.json in Unity's persistent data folder through JsonUtility. Lookup, creation, deletion
 * and score updates all match a profile on username, password and email together. Changes reach
 * disk only when SaveProfiles is called. LoadProfiles replaces the whole holder, so it must run
 * before lookups can see saved data.
 */
using System.IO;
using System.Linq;
using UnityEngine;

public static class ProfilesManager
{
    public static string profilesSaveDataPath => Application.persistentDataPath + "/Profiles.json";

    /// <summary>
    /// False only while LoadProfiles runs. It becomes true afterwards whether or not loading
    /// succeeded.
    /// </summary>
    public static bool isReady { get; private set; }
    private static ProfilesDataHolder profilesData = new ProfilesDataHolder();

    public static bool LoadProfiles()
    {
        isReady = false;

        ProfilesDataHolder tempProfilesData = new ProfilesDataHolder();
        
        bool loadFailed = false;

        try
        {
            // A missing or unreadable file throws here and is caught below. In that case the
            // current holder is left as it was.
            tempProfilesData = JsonUtility.FromJson<ProfilesDataHolder>(File.ReadAllText(profilesSaveDataPath));
        }
        catch
        {
            loadFailed = true;
            
            Debug.LogError("Failed to read 'Profiles.json'. Content may not be parsed correctly, or the file does not exist");
        }

        if (!loadFailed)
        {
            try
            {
                profilesData = tempProfilesData;
            }
            catch
            {
                loadFailed = true;
                
                Debug.LogError("Failed to apply 'ProfilesData'");
            }
        }
        
        isReady = true;

        // A false result means the in-memory data was kept. RemoteControl reacts by saving it,
        // which creates the file.
        return !loadFailed;
    }

    public static void SaveProfiles()
    {
        try
        {
            // Rewrites the whole file from the in-memory holder, replacing any earlier content.
            File.WriteAllText(profilesSaveDataPath, JsonUtility.ToJson(profilesData));
        }
        catch
        {
            Debug.LogError("Failed to save 'Profiles.json'");
        }
    }

    public static bool CreateProfile(int picture, string username, string password, string email)
    {
        // A duplicate is refused only when all three fields match an existing profile. The same
        // username with another email is accepted.
        if (GetUserProfile(username, password, email) == null)
        {
            try
            {
                profilesData.profiles.Add(new UserProfile(picture, username, password, email));
                
                return true;
            }
            catch
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public static bool DeleteProfile(string username, string password, string email)
    {
        for (int p = 0; p < profilesData.profiles.Count; p++)
        {
            if (profilesData.profiles[p].username == username && profilesData.profiles[p].password == password && profilesData.profiles[p].email == email)
            {
                // Only the first matching profile is removed. The loop then stops.
                profilesData.profiles.Remove(profilesData.profiles[p]);
                
                return true;
            }
        }

        return false;
    }

    public static UserProfile GetUserProfile(string username, string password, string email)
    {
        // Returns null when no profile matches all three fields.
        return (from profile in profilesData.profiles where profile.username == username && profile.password == password && profile.email == email select profile).FirstOrDefault();
    }
    
    /// <summary>
    /// An index outside the list, including the -1 that GetUserProfileIndex returns on no match,
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static UserProfile GetUserProfile(int profileIndex) => profilesData.profiles[profileIndex];

    public static int GetUserProfileIndex(string username, string password, string email)
    {
        for (int i = 0; i < profilesData.profiles.Count; i++)
        {
            if (profilesData.profiles[i].username == username && profilesData.profiles[i].password == password && profilesData.profiles[i].email == email)
            {
                return i;
            }
        }
        
        // -1 means that no profile matches all three fields.
        return -1;
    }

    public static bool UserProfileExists(string username, string password, string email)
    {
        foreach (UserProfile profile in profilesData.profiles)
        {
            if (profile.username == username && profile.password == password && profile.email == email)
            {
                return true;
            }
        }
        return false;
    }
    
    public static void AddUserScore(string username, string password, string email, int score)
    {
        // When no profile matches, GetUserProfile returns null and this line throws
        // NullReferenceException.
        GetUserProfile(username, password, email).score += score;
    }
    
    public static void AddUserScore(int profileIndex, int score)
    {
        GetUserProfile(profileIndex).score += score;
    }
}
