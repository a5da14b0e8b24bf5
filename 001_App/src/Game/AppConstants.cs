/*
 * Holds app-wide constants, here the Steam application id.
 */
namespace App.Game {
    public static class AppConstants {
        public static readonly int STEAM_APPID = 0;
    }
}
