/*
 * Turns mute and deafen requests into synthesized Windows keystrokes that Discord should pick up
 * as global hotkeys, keeping only a locally flipped guess of the resulting state. Each public
 * toggle throttles itself with its own stopwatch, flips its estimate, queues a notification, then
 * hands the key press to a thread-pool task so the 30 ms key hold never stalls the caller. Keys
 * come from ModConfig strings through ResolveVirtualKey, and SendKeyWithModifiers wraps the main
 * key in the chosen Ctrl, Shift and Alt presses. Mute can also be mirrored to VoicemodClient.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MelonLoader;

namespace VoiceMaster
{
    public static class DiscordController
    {
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, nuint dwExtraInfo);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        /// <summary>
        /// Values for keybd_event's dwFlags: zero means press, 0x0002 means release.
        /// </summary>
        private const uint KEYEVENTF_KEYDOWN = 0x0000;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        // Virtual key codes
        private const byte VK_PAUSE = 0x13;
        /// <summary>
        /// Pause gets this fixed scan code in SendKeyWithModifiers; every other key gets its scan
        /// code from MapVirtualKey.
        /// </summary>
        private const byte SCAN_PAUSE = 0x45;
        private const byte VK_F14 = 0x7D; // F14 key (125)

        /// <summary>
        /// Each stopwatch starts when the class is first initialized and restarts on every accepted
        /// toggle, so the interval counts from whichever happened last.
        /// </summary>
        private static readonly Stopwatch _muteStopwatch = Stopwatch.StartNew();
        private static readonly Stopwatch _deafenStopwatch = Stopwatch.StartNew();
        /// <summary>
        /// A toggle that arrives sooner than this after the last accepted one is dropped, so two
        /// presses 200 ms apart give one toggle.
        /// </summary>
        private const long MinToggleIntervalMs = 350;

        /// <summary>
        /// Only the toggles here flip these values, and nothing reads Discord's state back, so they
        /// drift if Discord changes state some other way.
        /// </summary>
        public static bool IsDiscordMutedEstimate { get; private set; } = false;
        public static bool IsDiscordDeafenedEstimate { get; private set; } = false;

        public static void ToggleMute()
        {
            // A rejected call returns before anything changes, so the estimate, the notification,
            // the key press and the Voicemod sync either all happen or none do.
            if (_muteStopwatch.ElapsedMilliseconds < MinToggleIntervalMs)
                return;

            _muteStopwatch.Restart();
            // Flipped before the key is sent, so the notification and any immediate UI refresh
            // already show the new state while the keystroke is still pending.
            IsDiscordMutedEstimate = !IsDiscordMutedEstimate;

            string statusMsg = IsDiscordMutedEstimate ? "Discord: [MUTED]" : "Discord: [UNMUTED]";
            NotificationHelper.Show("Discord", statusMsg, IsDiscordMutedEstimate ? BoneLib.Notifications.NotificationType.Warning : BoneLib.Notifications.NotificationType.Success, 2f);

            // Config is read inside the task, at send time, and any exception is logged here
            // because the caller has already returned.
            Task.Run(() =>
            {
                try
                {
                    byte mainKeyCode = ResolveVirtualKey(ModConfig.DiscordMuteKey.Value, VK_F14);
                    bool requireCtrl = ModConfig.DiscordMuteCtrl.Value;
                    bool requireShift = ModConfig.DiscordMuteShift.Value;
                    bool requireAlt = ModConfig.DiscordMuteAlt.Value;

                    SendKeyWithModifiers(mainKeyCode, requireCtrl, requireShift, requireAlt);

                    // Pause is the only key that gets this follow-up call through ConsoleSafety.
                    if (mainKeyCode == VK_PAUSE)
                    {
                        ConsoleSafety.EnsureConsoleNotPaused();
                    }

                    MelonLogger.Msg(statusMsg);
                }
                catch (Exception ex)
                {
                    MelonLogger.Warning("Failed to trigger Discord mute key: " + ex.Message);
                }
            });

            // Runs synchronously on the caller's thread, so Voicemod may be toggled before the
            // background key press goes out.
            if (ModConfig.SyncVoicemodMuteWithDiscord.Value)
            {
                VoicemodClient.Instance.ToggleMute();
            }
        }

        public static void ToggleDeafen()
        {
            if (_deafenStopwatch.ElapsedMilliseconds < MinToggleIntervalMs)
                return;

            _deafenStopwatch.Restart();
            // Same flow as ToggleMute, with its own stopwatch and estimate, but with no Voicemod
            // sync and no Pause follow-up.
            IsDiscordDeafenedEstimate = !IsDiscordDeafenedEstimate;

            string statusMsg = IsDiscordDeafenedEstimate ? "Discord: [DEAFENED]" : "Discord: [NORMAL]";
            NotificationHelper.Show("Discord", statusMsg, IsDiscordDeafenedEstimate ? BoneLib.Notifications.NotificationType.Warning : BoneLib.Notifications.NotificationType.Success, 2f);

            Task.Run(() =>
            {
                try
                {
                    // Falls back to 0x44, the virtual key for D, when the configured string is
                    // blank or not recognized.
                    byte mainKeyCode = ResolveVirtualKey(ModConfig.DiscordDeafenKey.Value, 0x44); // 'D' key fallback
                    bool requireCtrl = ModConfig.DiscordDeafenCtrl.Value;
                    bool requireShift = ModConfig.DiscordDeafenShift.Value;
                    bool requireAlt = ModConfig.DiscordDeafenAlt.Value;

                    SendKeyWithModifiers(mainKeyCode, requireCtrl, requireShift, requireAlt);

                    MelonLogger.Msg(statusMsg);
                }
                catch (Exception ex)
                {
                    MelonLogger.Warning("Failed to trigger Discord deafen key: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// After a countdown, sends the configured mute combo once so Discord can record it as a
        /// keybind; it does not flip the estimate or touch the throttle. A delay of 0 sends at
        /// once; a negative delay makes Task.Delay throw, and the catch logs that as a failed
        /// simulation.
        /// </summary>
        public static void TriggerBindingSimulation(int delaySeconds = 3)
        {
            Task.Run(async () =>
            {
                try
                {
                    NotificationHelper.ShowWarning("Discord Bind", $"Press Discord 'Record Keybind' now! Sending in {delaySeconds}s...", delaySeconds);
                    await Task.Delay(delaySeconds * 1000);

                    byte mainKeyCode = ResolveVirtualKey(ModConfig.DiscordMuteKey.Value, VK_F14);
                    bool requireCtrl = ModConfig.DiscordMuteCtrl.Value;
                    bool requireShift = ModConfig.DiscordMuteShift.Value;
                    bool requireAlt = ModConfig.DiscordMuteAlt.Value;

                    SendKeyWithModifiers(mainKeyCode, requireCtrl, requireShift, requireAlt);

                    if (mainKeyCode == VK_PAUSE)
                    {
                        ConsoleSafety.EnsureConsoleNotPaused();
                    }

                    NotificationHelper.ShowSuccess("Discord Bind", "Key [" + ModConfig.DiscordMuteKey.Value + "] sent to Discord!", 2f);
                }
                catch (Exception ex)
                {
                    MelonLogger.Warning("Simulation failed: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Modifiers go down in the order Ctrl, Shift, Alt and come up in reverse, so the main key
        /// is pressed and released while every chosen modifier is held. Thread.Sleep blocks its
        /// thread for 30 ms, which is why every caller runs this inside Task.Run.
        /// </summary>
        private static void SendKeyWithModifiers(byte vkCode, bool ctrl, bool shift, bool alt)
        {
            // A uMapType of 0 makes MapVirtualKey translate a virtual-key code into its scan code.
            byte scanCode = vkCode == VK_PAUSE ? SCAN_PAUSE : (byte)MapVirtualKey(vkCode, 0);

            // Hold down active modifiers
            if (ctrl) keybd_event(0x11, 0x1D, KEYEVENTF_KEYDOWN, 0); // Ctrl Down
            if (shift) keybd_event(0x10, 0x2A, KEYEVENTF_KEYDOWN, 0); // Shift Down
            if (alt) keybd_event(0x12, 0x38, KEYEVENTF_KEYDOWN, 0); // Alt Down

            // Press main key
            keybd_event(vkCode, scanCode, KEYEVENTF_KEYDOWN, 0);
            Thread.Sleep(30);
            keybd_event(vkCode, scanCode, KEYEVENTF_KEYUP, 0);

            // Release modifiers
            if (alt) keybd_event(0x12, 0x38, KEYEVENTF_KEYUP, 0); // Alt Up
            if (shift) keybd_event(0x10, 0x2A, KEYEVENTF_KEYUP, 0); // Shift Up
            if (ctrl) keybd_event(0x11, 0x1D, KEYEVENTF_KEYUP, 0); // Ctrl Up
        }

        /// <summary>
        /// Normalizes with Trim and ToUpperInvariant, then tries named keys, then F1 to F24, then a
        /// single letter or digit, in that order; blank or unmatched input returns fallback. For
        /// example " f13 " becomes "F13", parses as 13 and gives 0x70 + 12 = 0x7C, while "F25"
        /// fails the range check and ends at fallback.
        /// </summary>
        public static byte ResolveVirtualKey(string keyStr, byte fallback)
        {
            if (string.IsNullOrWhiteSpace(keyStr)) return fallback;

            string key = keyStr.Trim().ToUpperInvariant();

            if (key == "PAUSE" || key == "BREAK") return VK_PAUSE;
            if (key == "SCROLLLOCK" || key == "SCROLL_LOCK" || key == "SCROLL") return 0x91; // VK_SCROLL
            if (key == "INSERT" || key == "INS") return 0x2D; // VK_INSERT
            if (key == "DELETE" || key == "DEL") return 0x2E; // VK_DELETE
            if (key == "HOME") return 0x24; // VK_HOME
            if (key == "END") return 0x23; // VK_END
            if (key == "NUMPAD*" || key == "MULTIPLY") return 0x6A; // VK_MULTIPLY
            if (key == "NUMPAD+" || key == "ADD") return 0x6B; // VK_ADD
            if (key == "NUMPAD-" || key == "SUBTRACT") return 0x6D; // VK_SUBTRACT
            if (key == "NUMPAD/" || key == "DIVIDE") return 0x6F; // VK_DIVIDE

            // A bare "F" fails the number parse here and is then resolved as the letter F by the
            // single-character branch.
            if (key.StartsWith("F") && int.TryParse(key.Substring(1), out int fnum) && fnum >= 1 && fnum <= 24)
            {
                return (byte)(0x70 + (fnum - 1)); // VK_F1 is 0x70, VK_F14 is 0x7D
            }

            if (key.Length == 1)
            {
                char c = key[0];
                // The virtual-key codes for A to Z and 0 to 9 equal the characters' uppercase
                // ASCII codes, so the char is cast directly.
                if (c >= 'A' && c <= 'Z') return (byte)c;
                if (c >= '0' && c <= '9') return (byte)c;
            }

            return key switch
            {
                "M" => 0x4D, // 'M' is 77
                "D" => 0x44, // 'D' is 68
                "SPACE" => 0x20, // VK_SPACE
                _ => fallback
            };
        }
    }
}
