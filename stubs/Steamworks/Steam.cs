// Stand-in for the Steam client as Steamworks.NET and its SteamManager script reach it: Steam is
// there only when the environment variable STEAM_PERSONA names the signed-in persona.
using System;

public static class SteamManager
{
    public static bool Initialized => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STEAM_PERSONA"));
}

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() => SteamManager.Initialized
            ? Environment.GetEnvironmentVariable("STEAM_PERSONA")
            : throw new InvalidOperationException("Steamworks is not initialized.");
    }
}
