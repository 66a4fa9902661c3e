/*
 * Wires the mod into MelonLoader's lifecycle. At start it prepares the console, loads preferences
 * and may connect to Voicemod. After late init it looks for BoneLib, and only if BoneLib is found
 * and set up does it turn on the in-game menu, status refreshes and VR controller input. Each
 * frame it first drains MainThreadDispatcher, then polls VR buttons and the F8, F9 and F10 keys,
 * sending mute to DiscordController and voice changes to VoicemodClient. Status refreshes from
 * scene and level events are queued through the dispatcher rather than run inside the event.
 */
using MelonLoader;
using BoneLib;
using BoneLib.Notifications;
using Il2CppSLZ.Marrow;
using System;
using System.Linq;
using UnityEngine;

namespace VoiceMaster
{
    public class MainMod : MelonMod
    {
        /// <summary>
        /// Set only after both the event hooks and BoneMenu setup succeed; while false, VR input
        /// checks and status UI refreshes are skipped.
        /// </summary>
        private static bool _boneLibLoaded = false;
        /// <summary>
        /// Click counter and timestamp for HandleMultiClick; both are cleared whenever a sequence
        /// completes.
        /// </summary>
        private static int _multiClickCount = 0;
        private static float _lastClickTime = 0f;
        /// <summary>
        /// Seconds allowed between one click and the next for both to count toward the same
        /// sequence.
        /// </summary>
        private const float MultiClickWindow = 0.5f;

        public override void OnInitializeMelon()
        {
            // ModConfig.Initialize must run before any ModConfig entry is read, including the
            // auto-connect check below.
            ConsoleSafety.DisableConsoleFreezing();
            ModConfig.Initialize();

            MelonLogger.Msg("VoiceMaster mod initializing...");

            // Start local WebSocket connection to Voicemod
            if (ModConfig.VoicemodAutoConnect.Value)
            {
                VoicemodClient.Instance.ConnectAsync();
            }

            MelonLogger.Msg("VoiceMaster initialized successfully!");
        }

        public override void OnLateInitializeMelon()
        {
            TryInitBoneLib();
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            // Deferred to the next ProcessQueue call in OnUpdate rather than run here.
            if (_boneLibLoaded)
            {
                MainThreadDispatcher.Enqueue(() =>
                {
                    BoneMenuIntegration.UpdateStatusUI();
                });
            }
        }

        /// <summary>
        /// Draining the queue first means work queued by background tasks since the last frame,
        /// such as notifications, runs before this frame's input handling.
        /// </summary>
        public override void OnUpdate()
        {
            // Process actions queued from WebSockets or async tasks to ensure thread safety in IL2CPP
            MainThreadDispatcher.ProcessQueue();

            // Check VR controller inputs for mute toggle
            if (_boneLibLoaded)
            {
                CheckVRControllerInput();
            }

            // Hardcoded Keyboard fallback shortcuts
            if (Input.GetKeyDown(KeyCode.F8))
            {
                // The else-if chain handles at most one of F8, F9 and F10 per frame, with F8
                // first. The status UI refreshes right away, while the toggle's notification waits
                // in the dispatcher queue.
                DiscordController.ToggleMute();

                if (_boneLibLoaded)
                {
                    BoneMenuIntegration.UpdateStatusUI();
                }
            }
            else if (Input.GetKeyDown(KeyCode.F9))
            {
                // Passes fixed strings rather than any configured favorite or last-selected entry.
                VoicemodClient.Instance.SelectVoice("clean", "Clean");
                if (_boneLibLoaded)
                {
                    BoneMenuIntegration.UpdateStatusUI();
                }
            }
            else if (Input.GetKeyDown(KeyCode.F10))
            {
                VoicemodClient.Instance.SelectRandomVoice();
                if (_boneLibLoaded)
                {
                    BoneMenuIntegration.UpdateStatusUI();
                }
            }
        }

        /// <summary>
        /// Returns at once when the trigger is "Disabled" in any letter case. Otherwise the switch
        /// matches names exactly, so an unknown or differently cased value falls to the default
        /// branch, which acts as a left-stick triple click only while TripleClickLeftStickMute is
        /// true. Single and secondary-button triggers fire on the press itself.
        /// </summary>
        private static void CheckVRControllerInput()
        {
            string trigger = ModConfig.VRMuteTrigger.Value;
            if (string.Equals(trigger, "Disabled", StringComparison.OrdinalIgnoreCase))
                return;

            // Any exception while reading controllers is swallowed, so that frame just skips
            // input.
            try
            {
                var leftController = Player.LeftController;
                var rightController = Player.RightController;

                bool triggered = false;

                switch (trigger)
                {
                    case "LeftStickTriple":
                        if (leftController != null && leftController.GetThumbStickDown())
                            triggered = HandleMultiClick(3);
                        break;
                    case "LeftStickDouble":
                        if (leftController != null && leftController.GetThumbStickDown())
                            triggered = HandleMultiClick(2);
                        break;
                    case "LeftStickSingle":
                        if (leftController != null && leftController.GetThumbStickDown())
                            triggered = true;
                        break;
                    case "RightStickTriple":
                        if (rightController != null && rightController.GetThumbStickDown())
                            triggered = HandleMultiClick(3);
                        break;
                    case "RightStickDouble":
                        if (rightController != null && rightController.GetThumbStickDown())
                            triggered = HandleMultiClick(2);
                        break;
                    case "RightStickSingle":
                        if (rightController != null && rightController.GetThumbStickDown())
                            triggered = true;
                        break;
                    case "LeftSecondary":
                        if (leftController != null && leftController.GetSecondaryInteractionButtonDown())
                            triggered = true;
                        break;
                    case "RightSecondary":
                        if (rightController != null && rightController.GetSecondaryInteractionButtonDown())
                            triggered = true;
                        break;
                    default: // "LeftStickTriple" fallback
                        if (ModConfig.TripleClickLeftStickMute.Value && leftController != null)
                        {
                            if (leftController.GetThumbStickDown())
                                triggered = HandleMultiClick(3);
                        }
                        break;
                }

                if (triggered)
                {
                    DiscordController.ToggleMute();
                    // Called without checking _boneLibLoaded because this method only runs while
                    // that flag is set.
                    BoneMenuIntegration.UpdateStatusUI();
                }
            }
            catch
            {
                // Ignore input errors during scene transitions or early Melon load
            }
        }

        /// <summary>
        /// Counts presses that arrive within MultiClickWindow of the previous one and returns true
        /// on the press that reaches targetCount. Clicks at 10.0 s, 10.3 s and 10.7 s give counts
        /// 1, 2 and 3, so a triple trigger fires on the third; a gap over 0.5 s restarts the count
        /// at 1.
        /// </summary>
        private static bool HandleMultiClick(int targetCount)
        {
            float now = UnityEngine.Time.realtimeSinceStartup;

            if (now - _lastClickTime <= MultiClickWindow)
            {
                _multiClickCount++;
            }
            else
            {
                _multiClickCount = 1;
            }

            _lastClickTime = now;

            if (_multiClickCount >= targetCount)
            {
                // Clearing both fields after a success makes the next press start a new sequence
                // instead of continuing the old one.
                _multiClickCount = 0;
                _lastClickTime = 0f;
                return true;
            }

            return false;
        }

        public override void OnApplicationQuit()
        {
            // Gracefully disconnect local WebSocket
            VoicemodClient.Instance.Disconnect();
        }

        private void TryInitBoneLib()
        {
            try
            {
                // The check looks only at the names of loaded assemblies, so BoneLib must already
                // be loaded when late init runs.
                bool boneFound = AppDomain.CurrentDomain.GetAssemblies()
                    .Any(a => a.GetName().Name == "BoneLib");

                if (boneFound)
                {
                    // If hooking or menu setup throws, the catch logs it and _boneLibLoaded stays
                    // false.
                    HookBoneLibEvents();
                    BoneMenuIntegration.SetupMenu();
                    _boneLibLoaded = true;

                    MelonLogger.Msg("BoneLib integration & BoneMenu initialized successfully for VoiceMaster!");
                }
                else
                {
                    MelonLogger.Warning("BoneLib not detected. VoiceMaster will run in background mode without BoneMenu.");
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("BoneLib integration failed to load: " + ex.Message);
            }
        }

        private void HookBoneLibEvents()
        {
            // Each call adds another handler, and TryInitBoneLib calls this once. Together with
            // OnSceneWasLoaded, one level load can queue two status refreshes.
            Hooking.OnLevelLoaded += (BoneLib.LevelInfo levelInfo) =>
            {
                try
                {
                    MainThreadDispatcher.Enqueue(() => BoneMenuIntegration.UpdateStatusUI());
                }
                catch { }
            };
        }
    }
}
