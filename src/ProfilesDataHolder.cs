/*
 * Wraps the profile list in an object so JsonUtility can serialize it as one root.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ProfilesDataHolder
{
    public List<UserProfile> profiles = new List<UserProfile>();
}
