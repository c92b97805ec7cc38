using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the desktop karaoke, or with "remote" the phone's remote control; "manual" shows the lyrics with Space.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        bool remote = args.Contains("remote");
        Scenes.manualControl = args.Contains("manual");
        StandIn.ProductName = remote ? "Karaoke Remote" : "Karaoke";
        Scenes.Register();
        StandIn.Run(remote ? "Remote" : "Splash");
    }
}
