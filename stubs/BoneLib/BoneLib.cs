// Stand-in for BoneLib: the player's controllers, the level-loaded hook, BoneMenu's pages and elements,
// and notifications, which it prints.
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
    public struct LevelInfo
    {
        public string title;
    }

    public static class Player
    {
        public static BaseController LeftController { get; private set; }
        public static BaseController RightController { get; private set; }

        // Called by the game stand-in when a level is loaded: the rig and its controllers are there from then on.
        public static void SpawnRig()
        {
            LeftController ??= new BaseController();
            RightController ??= new BaseController();
        }
    }

    public static class Hooking
    {
        public static event Action<LevelInfo> OnLevelLoaded;

        // Called by the game stand-in when a level has loaded.
        public static void LevelLoaded(string title)
        {
            Player.SpawnRig();
            OnLevelLoaded?.Invoke(new LevelInfo { title = title });
        }
    }
}

namespace BoneLib.BoneMenu
{
    public abstract class Element
    {
        public string ElementName { get; set; }
        public Color ElementColor { get; set; }
    }

    public class FunctionElement : Element
    {
        public Action Action;
    }

    public class BoolElement : Element
    {
        public bool Value;
        public Action<bool> Callback;
    }

    public class PageLinkElement : Element
    {
        public Page Page;
    }

    public class Page
    {
        public static Page Root { get; } = new Page { Name = "BoneMenu" };

        public string Name { get; private set; }
        public Page? Parent { get; private set; }
        public List<Element> Elements { get; } = new List<Element>();

        public Page CreatePage(string name, Color color)
        {
            var page = new Page { Name = name, Parent = this };
            Elements.Add(new PageLinkElement { ElementName = name, ElementColor = color, Page = page });
            return page;
        }

        public FunctionElement CreateFunction(string name, Color color, Action callback) =>
            Add(new FunctionElement { ElementName = name, ElementColor = color, Action = callback });

        public BoolElement CreateBool(string name, Color color, bool startValue, Action<bool> callback) =>
            Add(new BoolElement { ElementName = name, ElementColor = color, Value = startValue, Callback = callback });

        public void RemoveAll() => Elements.Clear();

        private T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }
    }
}

namespace BoneLib.Notifications
{
    public enum NotificationType { Information, Warning, Error, Success }

    public class NotificationText
    {
        public string Text;
        public Color Color;

        public NotificationText(string text, Color color)
        {
            Text = text;
            Color = color;
        }
    }

    public class Notification
    {
        public NotificationText Title;
        public NotificationText Message;
        public NotificationType Type;
        public float PopupLength;
        public bool ShowTitleOnPopup;
    }

    public static class Notifier
    {
        /// <summary>
        /// Only prints the notification to the console, with its type, title, message and title
        /// colour. BoneLib shows it as a popup in the headset. PopupLength and ShowTitleOnPopup are
        /// ignored here.
        /// </summary>
        public static void Send(Notification notification) =>
            Console.WriteLine($"[Notification {notification.Type}] {notification.Title.Text}: {notification.Message.Text} " +
                              $"(title {notification.Title.Color})");
    }
}
