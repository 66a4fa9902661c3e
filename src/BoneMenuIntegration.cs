/*
 * Builds a "Voice Master" page in the game's BoneMenu and keeps its labels and colours in step
 * with the Voicemod client, the Discord controller and the saved preferences. SetupMenu creates
 * the root page, builds the main page once, and hooks the client's status and voice-list events so
 * UpdateStatusUI and RebuildVoicesPage run again as that state changes. Sub pages for voices,
 * favourites and settings are cleared and rebuilt whenever what they show changes, while
 * UpdateStatusUI only renames and recolours elements already held in static fields. Those fields
 * are shared by every method here and stay null until their page is built, which is why each
 * method checks them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BoneLib;
using BoneLib.BoneMenu;
using MelonLoader;
using UnityEngine;

namespace VoiceMaster
{
    /// <summary>
    /// All state is static; the build methods fill the element fields and UpdateStatusUI reads
    /// them, so a refresh before SetupMenu finds them null and skips them.
    /// </summary>
    internal static class BoneMenuIntegration
    {
        /// <summary>
        /// Pages are kept so their contents can be cleared with RemoveAll and rebuilt in place;
        /// _pcKeyPage and _vrTriggerPage are replaced by new pages each time BuildSettingsPage
        /// runs.
        /// </summary>
        private static Page? _mainPage;
        private static Page? _voicesPage;
        private static Page? _favoritesPage;
        private static Page? _discordSettingsPage;
        private static Page? _pcKeyPage;
        private static Page? _vrTriggerPage;

        /// <summary>
        /// UpdateStatusUI rewrites the name and colour of these function elements after each state
        /// change.
        /// </summary>
        private static FunctionElement? _voicemodStatusBtn;
        private static FunctionElement? _currentVoiceBtn;
        private static FunctionElement? _discordMuteBtn;
        private static FunctionElement? _discordDeafenBtn;
        private static BoolElement? _voiceChangerBool;
        private static BoolElement? _hearMyselfBool;
        private static BoolElement? _voicemodMuteBool;

        /// <summary>
        /// One entry per voice button on the voices page, pairing the button with its voice id so
        /// UpdateStatusUI can recolour the selection without rebuilding the page; RebuildVoicesPage
        /// clears and refills it.
        /// </summary>
        private static readonly List<(FunctionElement Btn, string Id)> _voiceElements = new List<(FunctionElement, string)>();

        /// <summary>
        /// Keys offered on the PC key page; the first item of each pair is what is stored in
        /// DiscordMuteKey and compared case-insensitively, and the second is only the button text.
        /// </summary>
        private static readonly (string Key, string Label)[] _pcKeys = new[]
        {
            ("PAUSE", "PAUSE / BREAK"),
            ("F14", "F14 (Recommended - No Conflict)"),
            ("F13", "F13"),
            ("F15", "F15"),
            ("F16", "F16"),
            ("F24", "F24"),
            ("SCROLLLOCK", "SCROLL LOCK"),
            ("INSERT", "INSERT"),
            ("M", "M"),
            ("SPACE", "SPACE")
        };

        /// <summary>
        /// Choices on the VR trigger page; the first item is stored in VRMuteTrigger and the second
        /// is shown, and BuildSettingsPage also uses this table to turn the stored value back into
        /// a label.
        /// </summary>
        private static readonly (string Trigger, string Label)[] _vrTriggers = new[]
        {
            ("LeftStickTriple", "Left Stick: Triple-Click (3x) [Default]"),
            ("LeftStickDouble", "Left Stick: Double-Click (2x)"),
            ("LeftStickSingle", "Left Stick: Single-Click (1x)"),
            ("RightStickTriple", "Right Stick: Triple-Click (3x)"),
            ("RightStickDouble", "Right Stick: Double-Click (2x)"),
            ("RightStickSingle", "Right Stick: Single-Click (1x)"),
            ("LeftSecondary", "Left Controller: Y Button (Secondary)"),
            ("RightSecondary", "Right Controller: B Button (Secondary)"),
            ("Disabled", "Disabled (BoneMenu Only)")
        };

        /// <summary>
        /// Call once at startup: a second call would create another root page and subscribe both
        /// handlers again, so each event would refresh the UI twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetupMenu()
        {
            // _mainPage must be assigned before BuildMainPageOnce, which returns without building
            // anything while it is null.
            _mainPage = Page.Root.CreatePage("Voice Master", new Color(0.35f, 0.45f, 0.95f));
            BuildMainPageOnce();

            // Subscribed after the build, so the handlers find the elements they update already
            // created.
            VoicemodClient.Instance.OnStatusChanged += UpdateStatusUI;
            VoicemodClient.Instance.OnVoicesUpdated += RebuildVoicesPage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BuildMainPageOnce()
        {
            if (_mainPage == null) return;

            // 1. Connection State & Manual Connect button
            _voicemodStatusBtn = _mainPage.CreateFunction("Voicemod: [OFFLINE - Click to Connect]", new Color(1f, 0.35f, 0.35f), () =>
            {
                // Only starts a connection when not connected; the click does not wait for it, so
                // the following UpdateStatusUI shows the state at that moment, and later changes
                // reach the UI through the OnStatusChanged handler.
                if (!VoicemodClient.Instance.IsConnected)
                {
                    VoicemodClient.Instance.ConnectAsync();
                }
                UpdateStatusUI();
            });

            // 2. Current Voice Display
            _currentVoiceBtn = _mainPage.CreateFunction("Current Voice: [Clean]", Color.cyan, () => { });

            // 3. Discord Mute & Deafen Dashboard
            _mainPage.CreateFunction("--- DISCORD CONTROLS ---", Color.gray, () => { });
            // The starting label matches UpdateStatusUI's unmuted text; the UpdateStatusUI call at
            // the end of the build replaces it with the controller's current estimate.
            _discordMuteBtn = _mainPage.CreateFunction("[ ] Discord Mute: [ACTIVE]", new Color(0.25f, 0.95f, 0.4f), () =>
            {
                DiscordController.ToggleMute();
                UpdateStatusUI();
            });
            _discordDeafenBtn = _mainPage.CreateFunction("[ ] Discord Deafen: [OFF]", Color.white, () =>
            {
                DiscordController.ToggleDeafen();
                UpdateStatusUI();
            });

            // Discord Settings & Hotkey Submenu
            _discordSettingsPage = _mainPage.CreatePage("Discord & Hotkey Settings >", new Color(0.4f, 0.6f, 1f));
            // The settings page must exist first, since BuildSettingsPage returns early while
            // _discordSettingsPage is null and creates the PC key and VR trigger sub pages inside
            // it.
            BuildSettingsPage();

            // 4. Voice Panel & Voicemod DSP Toggles
            _mainPage.CreateFunction("--- VOICEMOD CONTROLS ---", Color.gray, () => { });
            _voicesPage = _mainPage.CreatePage("★ Choose Voice >", Color.cyan);
            // Fills the voices page with the voices the client lists right now; later lists
            // rebuild it through OnVoicesUpdated.
            RebuildVoicesPage();

            // Direct shortcuts
            _mainPage.CreateFunction("✦ Clean Mic (Normal)", Color.green, () =>
            {
                // The fixed id is selected with the name "Clean Mic", the same call the voices
                // page makes for its own Clean Mic button.
                VoicemodClient.Instance.SelectVoice("df6454f1-8eb2-4092-9ccc-fb51219f6291", "Clean Mic");
                UpdateStatusUI();
            });
            _mainPage.CreateFunction("🎲 Random Voice", new Color(1f, 0.85f, 0.2f), () =>
            {
                VoicemodClient.Instance.SelectRandomVoice();
                UpdateStatusUI();
            });

            // The initial state is read from the client, and the click handler ignores the new
            // value and calls the client's toggle instead.
            _voiceChangerBool = _mainPage.CreateBool("Voice Changer Active", Color.white, VoicemodClient.Instance.IsVoiceChangerActive, (val) =>
            {
                VoicemodClient.Instance.ToggleVoiceChanger();
            });

            _hearMyselfBool = _mainPage.CreateBool("Hear Myself (Monitor)", Color.white, VoicemodClient.Instance.IsHearMyselfActive, (val) =>
            {
                VoicemodClient.Instance.ToggleHearMyself();
            });

            _voicemodMuteBool = _mainPage.CreateBool("Voicemod Mic Mute", new Color(1f, 0.4f, 0.4f), VoicemodClient.Instance.IsMuted, (val) =>
            {
                VoicemodClient.Instance.ToggleMute();
            });

            // 5. Quick Voice Favorites Submenu
            _favoritesPage = _mainPage.CreatePage("Quick Voice Favorites >", new Color(0.9f, 0.5f, 1f));
            BuildFavoritesPage();

            // Runs once every element exists so each tracked element gets its real text and colour
            // in place of the placeholder labels above.
            UpdateStatusUI();
        }

        /// <summary>
        /// Rewrites names and colours of existing elements only and creates nothing, so it is cheap
        /// to call after every click. Any exception stops the rest of the refresh and is swallowed
        /// here, leaving later elements with their previous look.
        /// </summary>
        public static void UpdateStatusUI()
        {
            try
            {
                if (_voicemodStatusBtn != null)
                {
                    bool isConn = VoicemodClient.Instance.IsConnected;
                    bool isConning = VoicemodClient.Instance.IsConnecting;
                    // Connected takes precedence over connecting: with IsConnected false and
                    // IsConnecting true the button reads CONNECTING... in yellow, and with both
                    // false it falls back to the red offline text that invites a click.
                    string status = isConn ? "Voicemod: [CONNECTED]" : (isConning ? "Voicemod: [CONNECTING...]" : "Voicemod: [OFFLINE - Click to Connect]");
                    Color color = isConn ? new Color(0.2f, 0.9f, 0.3f) : (isConning ? Color.yellow : new Color(1f, 0.35f, 0.35f));

                    _voicemodStatusBtn.ElementName = status;
                    _voicemodStatusBtn.ElementColor = color;
                }

                if (_currentVoiceBtn != null)
                {
                    _currentVoiceBtn.ElementName = $"Current Voice: [{VoicemodClient.Instance.CurrentVoiceName}]";
                }

                if (_discordMuteBtn != null)
                {
                    bool isMuted = DiscordController.IsDiscordMutedEstimate;
                    _discordMuteBtn.ElementName = isMuted ? "[X] Discord Mute: [MUTED]" : "[ ] Discord Mute: [ACTIVE]";
                    _discordMuteBtn.ElementColor = isMuted ? new Color(1f, 0.25f, 0.25f) : new Color(0.25f, 0.95f, 0.4f);
                }

                if (_discordDeafenBtn != null)
                {
                    bool isDeaf = DiscordController.IsDiscordDeafenedEstimate;
                    _discordDeafenBtn.ElementName = isDeaf ? "[X] Discord Deafen: [ON]" : "[ ] Discord Deafen: [OFF]";
                    _discordDeafenBtn.ElementColor = isDeaf ? new Color(1f, 0.55f, 0.15f) : Color.white;
                }

                // These colour rules match RebuildVoicesPage: the selected voice is green whatever
                // else holds, a favourite is gold, anything else is white.
                string currentId = VoicemodClient.Instance.CurrentVoiceId;
                foreach (var (btn, vId) in _voiceElements)
                {
                    if (btn != null)
                    {
                        bool isSel = vId.Equals(currentId, StringComparison.OrdinalIgnoreCase);
                        // The '-' test limits the favourite colour to the group RebuildVoicesPage
                        // gives it to, so a classic preset flagged as favourite stays white here
                        // too. This id match is exact, while the selection test above ignores
                        // case.
                        bool isFav = vId.Contains("-") && VoicemodClient.Instance.AvailableVoices.Any(v => v.Id == vId && v.IsFavorite);
                        btn.ElementColor = isSel ? Color.green : (isFav ? new Color(1f, 0.85f, 0.3f) : Color.white);
                    }
                }
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RebuildVoicesPage()
        {
            if (_voicesPage == null) return;
            // Clearing the page and the tracking list together keeps _voiceElements pointing only
            // at buttons that are on the page.
            _voicesPage.RemoveAll();
            _voiceElements.Clear();

            _voicesPage.CreateFunction("--- VOICEMOD COLLECTION ---", Color.gray, () => { });
            _voicesPage.CreateFunction("⟳ Sync Collection from Voicemod", Color.green, () =>
            {
                // Reloads the list through the client and, if already connected, connects again;
                // with no connection only the disk sync runs.
                VoicemodClient.Instance.SyncVoicesFromDisk();
                if (VoicemodClient.Instance.IsConnected)
                {
                    VoicemodClient.Instance.ConnectAsync();
                }
            });

            _voicesPage.CreateFunction("✦ Clean Mic (Normal)", new Color(0.3f, 1f, 0.5f), () =>
            {
                VoicemodClient.Instance.SelectVoice("df6454f1-8eb2-4092-9ccc-fb51219f6291", "Clean Mic");
                UpdateStatusUI();
            });
            _voicesPage.CreateFunction("🎲 Random Voice", new Color(1f, 0.85f, 0.2f), () =>
            {
                VoicemodClient.Instance.SelectRandomVoice();
                UpdateStatusUI();
            });

            // Split lists: Custom UUID-based collection vs Classic Presets
            string currentId = VoicemodClient.Instance.CurrentVoiceId;
            // Voices split on whether the id contains '-', so each voice lands in exactly one
            // list, and an empty list skips its heading as well as its buttons.
            var customVoices = VoicemodClient.Instance.AvailableVoices.Where(v => v.Id.Contains("-")).ToList();
            var classicVoices = VoicemodClient.Instance.AvailableVoices.Where(v => !v.Id.Contains("-")).ToList();

            if (customVoices.Count > 0)
            {
                _voicesPage.CreateFunction("--- YOUR VOICES ---", new Color(0.35f, 0.65f, 1f), () => { });
                foreach (var voice in customVoices)
                {
                    // The initial colour uses the same rules UpdateStatusUI reapplies later, so a
                    // fresh build and a refresh agree.
                    Color btnColor = voice.Id.Equals(currentId, StringComparison.OrdinalIgnoreCase) ? Color.green :
                                     (voice.IsFavorite ? new Color(1f, 0.85f, 0.3f) : Color.white);

                    // Copying id and name fixes the values the click handler uses to those listed
                    // at build time.
                    string vId = voice.Id;
                    string vName = voice.Name;

                    var elem = _voicesPage.CreateFunction(vName, btnColor, () =>
                    {
                        VoicemodClient.Instance.SelectVoice(vId, vName);
                        UpdateStatusUI();
                    });
                    _voiceElements.Add((elem, vId));
                }
            }

            if (classicVoices.Count > 0)
            {
                _voicesPage.CreateFunction("--- CLASSIC PRESETS ---", Color.gray, () => { });
                foreach (var voice in classicVoices)
                {
                    // Classic presets get only green or white; the favourite colour is never used
                    // in this group.
                    Color btnColor = voice.Id.Equals(currentId, StringComparison.OrdinalIgnoreCase) ? Color.green : Color.white;

                    string vId = voice.Id;
                    string vName = voice.Name;

                    var elem = _voicesPage.CreateFunction(vName, btnColor, () =>
                    {
                        VoicemodClient.Instance.SelectVoice(vId, vName);
                        UpdateStatusUI();
                    });
                    _voiceElements.Add((elem, vId));
                }
            }
        }

        // The voices page is rebuilt by OnVoicesUpdated; the other pages that show voices follow here
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RefreshAvailableVoicesUI()
        {
            // Both pages show voice names or counts read from the client when built, so they are
            // rebuilt to pick up a new list.
            BuildFavoritesPage();
            BuildSettingsPage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BuildFavoritesPage()
        {
            if (_favoritesPage == null) return;
            _favoritesPage.RemoveAll();

            _favoritesPage.CreateFunction("--- QUICK FAVORITE SLOTS ---", Color.gray, () => { });

            // Each slot pairs a label with its stored preference entry; the entry's value is read
            // on every rebuild, so saving a slot and rebuilding shows the new voice.
            var slots = new[]
            {
                ("Slot 1", ModConfig.FavoriteVoice1),
                ("Slot 2", ModConfig.FavoriteVoice2),
                ("Slot 3", ModConfig.FavoriteVoice3),
                ("Slot 4", ModConfig.FavoriteVoice4),
                ("Slot 5", ModConfig.FavoriteVoice5)
            };

            foreach (var (slotName, configEntry) in slots)
            {
                string voiceId = configEntry.Value;
                var voiceMatch = VoicemodClient.Instance.AvailableVoices.FirstOrDefault(v => v.Id.Equals(voiceId, StringComparison.OrdinalIgnoreCase));
                // If the stored id is not among the loaded voices the label shows the id itself,
                // and clicking the slot passes that id as both id and name to SelectVoice.
                string voiceName = voiceMatch != null ? voiceMatch.Name : voiceId;

                _favoritesPage.CreateFunction($"{slotName}: [{voiceName}]", new Color(0.9f, 0.6f, 1f), () =>
                {
                    VoicemodClient.Instance.SelectVoice(voiceId, voiceName);
                    UpdateStatusUI();
                });
            }

            _favoritesPage.CreateFunction("--- SAVE CURRENT TO SLOT ---", Color.gray, () => { });
            // Each save button writes the current id into its slot, saves the preference file,
            // rebuilds this page so the slot label updates, then shows a notification.
            _favoritesPage.CreateFunction("Save Current Voice to Slot 1", Color.yellow, () =>
            {
                ModConfig.FavoriteVoice1.Value = VoicemodClient.Instance.CurrentVoiceId;
                // Saved to file at once so the new value is on disk without waiting for another
                // save.
                ModConfig.PrefCategory.SaveToFile(true);
                // Rebuilding this page from inside one of its own button handlers is how the slot
                // labels pick up the new value.
                BuildFavoritesPage();
                NotificationHelper.ShowSuccess("Favorites", $"Saved to Slot 1: {VoicemodClient.Instance.CurrentVoiceName}", 2f);
            });
            _favoritesPage.CreateFunction("Save Current Voice to Slot 2", Color.yellow, () =>
            {
                ModConfig.FavoriteVoice2.Value = VoicemodClient.Instance.CurrentVoiceId;
                ModConfig.PrefCategory.SaveToFile(true);
                BuildFavoritesPage();
                NotificationHelper.ShowSuccess("Favorites", $"Saved to Slot 2: {VoicemodClient.Instance.CurrentVoiceName}", 2f);
            });
            _favoritesPage.CreateFunction("Save Current Voice to Slot 3", Color.yellow, () =>
            {
                ModConfig.FavoriteVoice3.Value = VoicemodClient.Instance.CurrentVoiceId;
                ModConfig.PrefCategory.SaveToFile(true);
                BuildFavoritesPage();
                NotificationHelper.ShowSuccess("Favorites", $"Saved to Slot 3: {VoicemodClient.Instance.CurrentVoiceName}", 2f);
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BuildSettingsPage()
        {
            // Rebuilt whenever the key, trigger or voice list changes, because the sub page titles
            // and diagnostic lines are fixed into element names at build time.
            if (_discordSettingsPage == null) return;
            _discordSettingsPage.RemoveAll();

            _discordSettingsPage.CreateFunction("--- DISCORD MUTE CONFIGURATION ---", Color.gray, () => { });

            string curKey = ModConfig.DiscordMuteKey.Value;
            string curTrigger = ModConfig.VRMuteTrigger.Value;
            // FirstOrDefault on a tuple array yields a tuple of nulls when nothing matches, so
            // Label is null and the stored value is shown as is; a stored "RightStickSingle" shows
            // "Right Stick: Single-Click (1x)", while an unknown "Foo" shows "Foo".
            string trigLabel = _vrTriggers.FirstOrDefault(t => t.Trigger.Equals(curTrigger, StringComparison.OrdinalIgnoreCase)).Label ?? curTrigger;

            // 1. PC Key Sub-menu
            _pcKeyPage = _discordSettingsPage.CreatePage($"⌨ PC Mute Key: [{curKey}] >", Color.cyan);
            // New sub pages replace the previous ones in _pcKeyPage and _vrTriggerPage and are
            // filled straight away.
            BuildPcKeyPage();

            // 2. VR Button Sub-menu
            _vrTriggerPage = _discordSettingsPage.CreatePage($"🎮 VR Button: [{trigLabel}] >", new Color(1f, 0.85f, 0.3f));
            BuildVrTriggerPage();

            // 3. Manual Auto-Bind Button
            _discordSettingsPage.CreateFunction("⚡ Auto-bind in Discord (sends key in 3s)", new Color(0.3f, 0.9f, 1f), () =>
            {
                // The 3 passed here is the delay the label announces.
                DiscordController.TriggerBindingSimulation(3);
            });

            // 4. Options & Notifications
            _discordSettingsPage.CreateFunction("--- PREFERENCES ---", Color.gray, () => { });

            // Unlike the main page toggles, these write the new value straight to the preference
            // and save it, so the element and the stored setting agree.
            _discordSettingsPage.CreateBool("Sync Voicemod Mic with Discord", Color.white, ModConfig.SyncVoicemodMuteWithDiscord.Value, (val) =>
            {
                ModConfig.SyncVoicemodMuteWithDiscord.Value = val;
                ModConfig.PrefCategory.SaveToFile(true);
            });

            _discordSettingsPage.CreateBool("Show BoneLib Notifications", Color.white, ModConfig.ShowNotifications.Value, (val) =>
            {
                ModConfig.ShowNotifications.Value = val;
                ModConfig.PrefCategory.SaveToFile(true);
            });

            _discordSettingsPage.CreateFunction("--- DIAGNOSTICS ---", Color.gray, () => { });
            // Diagnostic lines are plain labels with empty handlers; their text is fixed when the
            // page is built and changes only on the next BuildSettingsPage.
            _discordSettingsPage.CreateFunction($"Configured Port: {ModConfig.VoicemodPort.Value}", Color.gray, () => { });
            _discordSettingsPage.CreateFunction($"Loaded Voices: {VoicemodClient.Instance.AvailableVoices.Count}", Color.white, () => { });

            _discordSettingsPage.CreateFunction("⟳ Reconnect Voicemod", Color.green, () =>
            {
                VoicemodClient.Instance.ConnectAsync();
                UpdateStatusUI();
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BuildPcKeyPage()
        {
            if (_pcKeyPage == null) return;
            _pcKeyPage.RemoveAll();

            _pcKeyPage.CreateFunction("--- SELECT KEYBOARD KEY FOR DISCORD ---", Color.gray, () => { });

            _pcKeyPage.CreateFunction("⚡ Send Selected Key in 3s (Bind in Discord)", new Color(0.3f, 0.9f, 1f), () =>
            {
                DiscordController.TriggerBindingSimulation(3);
            });

            string currentKey = ModConfig.DiscordMuteKey.Value;
            foreach (var (key, label) in _pcKeys)
            {
                bool isSel = key.Equals(currentKey, StringComparison.OrdinalIgnoreCase);
                // At most one key gets the tick and green colour; if the stored key is not in
                // _pcKeys, none is marked.
                string prefix = isSel ? "[✓] " : "     ";
                Color btnColor = isSel ? Color.green : Color.white;

                string selectedKey = key;
                _pcKeyPage.CreateFunction($"{prefix}{label}", btnColor, () =>
                {
                    // The value is stored and saved before the rebuilds so both pages read the new
                    // key; BuildSettingsPage then replaces _pcKeyPage with a fresh, already marked
                    // page.
                    ModConfig.DiscordMuteKey.Value = selectedKey;
                    ModConfig.PrefCategory.SaveToFile(true);
                    BuildPcKeyPage(); // Refresh selection prefix
                    BuildSettingsPage(); // Update parent page title
                    NotificationHelper.ShowSuccess("Discord Key", $"Discord Mute Key set to: {selectedKey}", 2f);
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BuildVrTriggerPage()
        {
            if (_vrTriggerPage == null) return;
            _vrTriggerPage.RemoveAll();

            _vrTriggerPage.CreateFunction("--- SELECT VR CONTROLLER BUTTON / GESTURE ---", Color.gray, () => { });

            string currentTrigger = ModConfig.VRMuteTrigger.Value;
            foreach (var (trig, label) in _vrTriggers)
            {
                // Matching ignores case, so a stored "leftsticktriple" still marks the default
                // entry.
                bool isSel = trig.Equals(currentTrigger, StringComparison.OrdinalIgnoreCase);
                string prefix = isSel ? "[✓] " : "     ";
                Color btnColor = isSel ? Color.green : Color.white;

                string selectedTrigger = trig;
                string selectedLabel = label;
                _vrTriggerPage.CreateFunction($"{prefix}{label}", btnColor, () =>
                {
                    // Same order as the PC key page: store, save, rebuild this list and the parent
                    // title, then confirm; the label copied above is what the notification shows.
                    ModConfig.VRMuteTrigger.Value = selectedTrigger;
                    ModConfig.PrefCategory.SaveToFile(true);
                    BuildVrTriggerPage(); // Refresh selection prefix
                    BuildSettingsPage(); // Update parent page title
                    NotificationHelper.ShowSuccess("VR Trigger", $"Mute Button set to:\n{selectedLabel}", 2f);
                });
            }
        }
    }
}
