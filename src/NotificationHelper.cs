/*
 * Shows BoneLib pop-up notifications from any thread by queuing the actual send onto the main
 * thread through MainThreadDispatcher. The ShowNotifications preference is checked when the call
 * is queued, but the 0.3 s anti-spam throttle is checked when the queued action runs, so a pop-up
 * within 0.3 s of the last one shown is dropped, not delayed. The three wrappers only fix the type
 * and a default duration.
 */
using BoneLib.Notifications;
using MelonLoader;
using System;
using UnityEngine;

namespace VoiceMaster
{
    public static class NotificationHelper
    {
        /// <summary>
        /// Read and written only inside queued actions, which all run on the main thread.
        /// </summary>
        private static float _lastNotificationTime = 0f;
        private const float MinNotificationInterval = 0.3f;

        public static void Show(string title, string message, NotificationType type = NotificationType.Information, float duration = 2.0f)
        {
            if (!ModConfig.ShowNotifications.Value) return;

            // Run on main thread and enforce anti-spam throttle
            MainThreadDispatcher.Enqueue(() =>
            {
                try
                {
                    float now = Time.realtimeSinceStartup;
                    if (now - _lastNotificationTime < MinNotificationInterval)
                        return;

                    _lastNotificationTime = now;

                    // Information and any other type get the blue title.
                    Color titleColor = type switch
                    {
                        NotificationType.Success => new Color(0.30f, 0.95f, 0.40f),     // Green
                        NotificationType.Warning => new Color(1.00f, 0.75f, 0.20f),     // Orange / Gold
                        NotificationType.Error => new Color(1.00f, 0.30f, 0.30f),       // Red
                        _ => new Color(0.45f, 0.60f, 1.00f)                             // Blue
                    };

                    BoneLib.Notifications.Notifier.Send(new BoneLib.Notifications.Notification
                    {
                        Title = new NotificationText(title, titleColor),
                        Message = new NotificationText(message, Color.white),
                        Type = type,
                        PopupLength = duration,
                        ShowTitleOnPopup = true
                    });
                }
                catch
                {
                    // Silently skip notifications during loading screens
                }
            });
        }

        public static void ShowSuccess(string title, string message, float duration = 2f)
            => Show(title, message, NotificationType.Success, duration);

        public static void ShowWarning(string title, string message, float duration = 2.5f)
            => Show(title, message, NotificationType.Warning, duration);

        public static void ShowError(string title, string message, float duration = 3f)
            => Show(title, message, NotificationType.Error, duration);
    }
}
