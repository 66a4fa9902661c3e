/*
 * Declares every preference of the mod under one MelonPreferences category and creates each with a
 * default in Initialize. The properties stay null until Initialize runs, so it must be called
 * before anything reads them; MainMod does this first in OnInitializeMelon. The other classes read
 * an entry's Value at the moment they act, so most changes apply on the next toggle, notification
 * or frame.
 */
using MelonLoader;

namespace VoiceMaster
{
    public static class ModConfig
    {
        public static MelonPreferences_Category PrefCategory { get; private set; }

        public static MelonPreferences_Entry<bool> Enabled { get; private set; }
        public static MelonPreferences_Entry<bool> ShowNotifications { get; private set; }

        // Voicemod settings
        public static MelonPreferences_Entry<int> VoicemodPort { get; private set; }
        public static MelonPreferences_Entry<bool> VoicemodAutoConnect { get; private set; }
        public static MelonPreferences_Entry<string> LastSelectedVoice { get; private set; }

        // Discord / Mute settings
        public static MelonPreferences_Entry<string> DiscordMuteKey { get; private set; }
        /// <summary>
        /// The mute key string is resolved by DiscordController.ResolveVirtualKey, which falls back
        /// to F14 when it is not recognized; these three flags choose which modifiers are held
        /// around it.
        /// </summary>
        public static MelonPreferences_Entry<bool> DiscordMuteCtrl { get; private set; }
        public static MelonPreferences_Entry<bool> DiscordMuteShift { get; private set; }
        public static MelonPreferences_Entry<bool> DiscordMuteAlt { get; private set; }

        public static MelonPreferences_Entry<string> DiscordDeafenKey { get; private set; }
        public static MelonPreferences_Entry<bool> DiscordDeafenCtrl { get; private set; }
        public static MelonPreferences_Entry<bool> DiscordDeafenShift { get; private set; }
        public static MelonPreferences_Entry<bool> DiscordDeafenAlt { get; private set; }
        /// <summary>
        /// When true, every accepted Discord mute toggle also toggles Voicemod mute.
        /// </summary>
        public static MelonPreferences_Entry<bool> SyncVoicemodMuteWithDiscord { get; private set; }

        // VR Controller settings
        public static MelonPreferences_Entry<string> VRMuteTrigger { get; private set; }
        /// <summary>
        /// Used only when VRMuteTrigger matches none of the named cases in
        /// MainMod.CheckVRControllerInput.
        /// </summary>
        public static MelonPreferences_Entry<bool> TripleClickLeftStickMute { get; private set; }

        // Favorites
        public static MelonPreferences_Entry<string> FavoriteVoice1 { get; private set; }
        public static MelonPreferences_Entry<string> FavoriteVoice2 { get; private set; }
        public static MelonPreferences_Entry<string> FavoriteVoice3 { get; private set; }
        public static MelonPreferences_Entry<string> FavoriteVoice4 { get; private set; }
        public static MelonPreferences_Entry<string> FavoriteVoice5 { get; private set; }

        /// <summary>
        /// Each CreateEntry default applies only when the preferences file holds no stored value
        /// for that identifier; a stored value takes precedence.
        /// </summary>
        public static void Initialize()
        {
            PrefCategory = MelonPreferences.CreateCategory("VoiceMaster", "VoiceMaster (Voicemod & Discord)");

            Enabled = PrefCategory.CreateEntry("Enabled", true, "Master Mod Enabled");
            ShowNotifications = PrefCategory.CreateEntry("ShowNotifications", true, "Show BoneLib In-Game Notifications");

            // Voicemod
            VoicemodPort = PrefCategory.CreateEntry("VoicemodPort", 59125, "Voicemod WebSocket Port");
            VoicemodAutoConnect = PrefCategory.CreateEntry("VoicemodAutoConnect", true, "Auto-connect to Voicemod on start");
            LastSelectedVoice = PrefCategory.CreateEntry("LastSelectedVoice", "df6454f1-8eb2-4092-9ccc-fb51219f6291", "Last Selected Voice ID"); // Default is "Clean"

            // Discord / Mute
            DiscordMuteKey = PrefCategory.CreateEntry("DiscordMuteKey", "PAUSE", "Discord Mute Key (e.g. PAUSE, F14, F13, F15, INSERT, M)");
            // The default "PAUSE" resolves to VK_PAUSE, the only key after which DiscordController
            // calls ConsoleSafety.EnsureConsoleNotPaused.
            DiscordMuteCtrl = PrefCategory.CreateEntry("DiscordMuteCtrl", false, "Discord Mute: Require Ctrl");
            DiscordMuteShift = PrefCategory.CreateEntry("DiscordMuteShift", false, "Discord Mute: Require Shift");
            DiscordMuteAlt = PrefCategory.CreateEntry("DiscordMuteAlt", false, "Discord Mute: Require Alt");

            DiscordDeafenKey = PrefCategory.CreateEntry("DiscordDeafenKey", "D", "Discord Deafen Key (e.g. D, F15)");
            // With these defaults the deafen combo is Ctrl+Shift+D.
            DiscordDeafenCtrl = PrefCategory.CreateEntry("DiscordDeafenCtrl", true, "Discord Deafen: Require Ctrl");
            DiscordDeafenShift = PrefCategory.CreateEntry("DiscordDeafenShift", true, "Discord Deafen: Require Shift");
            DiscordDeafenAlt = PrefCategory.CreateEntry("DiscordDeafenAlt", false, "Discord Deafen: Require Alt");

            SyncVoicemodMuteWithDiscord = PrefCategory.CreateEntry("SyncVoicemodMuteWithDiscord", false, "Mute Voicemod when Muting Discord");

            // VR Controller
            VRMuteTrigger = PrefCategory.CreateEntry("VRMuteTrigger", "LeftStickTriple", "VR Controller Mute Trigger (LeftStickTriple, LeftStickDouble, LeftStickSingle, RightStickTriple, RightStickDouble, RightStickSingle, LeftSecondary, RightSecondary, Disabled)");
            TripleClickLeftStickMute = PrefCategory.CreateEntry("TripleClickLeftStickMute", true, "Legacy toggle for Left Stick Triple Click");

            // Favorites
            FavoriteVoice1 = PrefCategory.CreateEntry("FavoriteVoice1", "df6454f1-8eb2-4092-9ccc-fb51219f6291", "Favorite Voice Slot 1 (Clean Mic)");
            // The slots store voice identifier strings; the voice names appear only in the
            // descriptions.
            FavoriteVoice2 = PrefCategory.CreateEntry("FavoriteVoice2", "372d1db4-9b06-4e48-a3d2-bfd9138fc838", "Favorite Voice Slot 2 (Golden Bunny)");
            FavoriteVoice3 = PrefCategory.CreateEntry("FavoriteVoice3", "63db9115-a6c0-4de3-9494-827022d481ed", "Favorite Voice Slot 3 (Scary Teddy)");
            FavoriteVoice4 = PrefCategory.CreateEntry("FavoriteVoice4", "6d3b8cf4-6b81-4f12-a4ba-64c8ba52e115", "Favorite Voice Slot 4 (Rockstar Wolf)");
            FavoriteVoice5 = PrefCategory.CreateEntry("FavoriteVoice5", "f604c108-6348-44df-91cb-48cfce3ec8a3", "Favorite Voice Slot 5 (Better Mic 4K)");

            // Writes the category back to the file, so entries the file did not yet have appear
            // there with their defaults.
            PrefCategory.SaveToFile();
        }
    }
}
