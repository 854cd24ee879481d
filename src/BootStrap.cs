using System;
using UnityEngine;

/// <summary>
/// This script handles setup functions that we require for program. Currently, it
/// loads the main menu.
/// </summary>
public class BootStrap : MonoBehaviour
{
    public static string CommandLine;

    public static string[] CommandLineArgs;

    void Start()
    {
        // Runs first, before the menu load starts, so later scenes can read the arguments.
        StoreCommandLineArgs();
        // A low priority keeps the background load from taking frame time away during loading.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        Application.LoadLevelAsync("MainMenu");
    }

    /// <summary>
    /// Since we can't store the command line/arguments or even get
    /// the command line/arguments after the game is run, we need to
    /// be very very careful about when to save and store it. This function
    /// is the only place to do that.
    /// </summary>
    public static void StoreCommandLineArgs()
    {
        try
        {
            CommandLine = Environment.CommandLine;
            CommandLineArgs = Environment.GetCommandLineArgs();
        } catch (System.NotSupportedException)
        {
            // Worried about exceptions here.
            CommandLine = string.Empty;
            // On failure both fields are empty rather than null, so readers can use them without a
            // null check.
            CommandLineArgs = new string[0];
        }
    }
}
