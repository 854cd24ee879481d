/*
 * Top-level game phases, from the intro screen through playing to exiting.
 */
using UnityEngine;

public enum GameState
{
    IntroScreen,
    Loading,
    MainMenu,
    LoadingWorld,
    Playing,
    LeavingWorld,
    Exiting
}
