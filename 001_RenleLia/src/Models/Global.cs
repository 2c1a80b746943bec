/*
 * Holds process-wide configuration and session state as static fields: the API base address, ad
 * unit ids, the Pusher key, the local database path, the auth token and the chat room currently
 * open.
 */
using System.Resources;
using System;
using Xamarin.Essentials;
using System.IO;

namespace RenleLia.Models
{
    public class Global
    {
        public static string localDomain = "http://192.168.1.178:82/v2.4/";
        public static string stagingDomain = "https://api-staging.example/v2.4/";
        public static string liveDomain = "https://api.example/v2.4/";

        /// <summary>
        /// Read once, when the class is first used. A saved env_url overrides the live domain, and
        /// later preference changes are not picked up unless this field is reassigned.
        /// </summary>
        public static string baseDomain = Preferences.ContainsKey("env_url") ? Preferences.Get("env_url", liveDomain) : liveDomain;

        public static string iosAdId = "YOUR_IOS_AD_UNIT_ID";
        public static string androidAdId = "YOUR_ANDROID_AD_UNIT_ID";

        public static string pusherAppKeyProduction = "YOUR_PUSHER_APP_KEY_PRODUCTION";
        public static string pusherAppKeyStaging = "YOUR_PUSHER_APP_KEY_STAGING";

        public static string pusherAppKey = Preferences.ContainsKey("env_pusher_app_key") ? Preferences.Get("env_pusher_app_key", pusherAppKeyProduction) : pusherAppKeyProduction;


        public static string localDBPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenleLiaLocalDB.db");
        public static string token { get; set; } = "";

        public static ChatRoom chatRoomInFocus { get; set; }
    }
}
