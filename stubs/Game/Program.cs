// Stand-in for BONELAB with MelonLoader: loads BoneLib, then starts the mod as MelonLoader does
// (OnInitializeMelon, OnLateInitializeMelon, OnUpdate about 60 times a second, OnApplicationQuit), and takes
// commands on standard input, one a line: key K, stick left|right, secondary left|right, level NAME, menu,
// press N, back, wait MS, quit (also at the end of input).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using MelonLoader;
using UnityEngine;

Assembly.Load("BoneLib");
var modType = Assembly.Load("VoiceMaster").GetTypes().Single(t => t.IsSubclassOf(typeof(MelonMod)));
var mod = (MelonMod)Activator.CreateInstance(modType);
mod.OnInitializeMelon();
mod.OnLateInitializeMelon();

var commands = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) commands.Add(line);
    commands.Add("quit");
}) { IsBackground = true }.Start();

Page openPage = Page.Root;
var clock = Stopwatch.StartNew();
long resumeAt = 0;
while (true)
{
    if (clock.ElapsedMilliseconds >= resumeAt && commands.TryTake(out string command))
    {
        string[] words = command.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        BaseController hand = arg == "left" ? Player.LeftController : arg == "right" ? Player.RightController : null;
        switch (words[0])
        {
            case "key" when Enum.TryParse(arg, true, out KeyCode key):
                Input.PressForFrame(key);
                break;
            case "stick" when hand != null:
                hand.ThumbStickPressed = true;
                break;
            case "secondary" when hand != null:
                hand.SecondaryPressed = true;
                break;
            case "level":
                // The build index is always 0 here. MelonLoader passes the loaded scene's real
                // build index.
                mod.OnSceneWasLoaded(0, arg);
                Hooking.LevelLoaded(arg);
                break;
            case "menu":
                Console.WriteLine($"== {openPage.Name} ==");
                for (int i = 0; i < openPage.Elements.Count; i++)
                {
                    var element = openPage.Elements[i];
                    string value = element is BoolElement boolElement ? $" = {boolElement.Value}" : "";
                    Console.WriteLine($"{i + 1,3}. {element.ElementName}{value}  {element.ElementColor}");
                }
                break;
            case "press" when int.TryParse(arg, out int n) && n >= 1 && n <= openPage.Elements.Count:
                switch (openPage.Elements[n - 1])
                {
                    case PageLinkElement link: openPage = link.Page; break;
                    case FunctionElement function: function.Action(); break;
                    case BoolElement toggle: toggle.Value = !toggle.Value; toggle.Callback(toggle.Value); break;
                }
                break;
            case "back":
                openPage = openPage.Parent ?? openPage;
                break;
            case "wait" when int.TryParse(arg, out int ms):
                resumeAt = clock.ElapsedMilliseconds + ms;
                break;
            case "quit":
                mod.OnApplicationQuit();
                return;
            case "":
                break;
            default:
                Console.WriteLine($"[Game] cannot do: {command}");
                break;
        }
    }

    mod.OnUpdate();
    Input.EndFrame();
    // Stick and secondary presses are cleared after a single OnUpdate, so each command acts as a
    // one-update press. A real controller keeps the button down for as long as it is held.
    foreach (var controller in new[] { Player.LeftController, Player.RightController }.Where(c => c != null))
    {
        controller.ThumbStickPressed = controller.SecondaryPressed = false;
    }
    Thread.Sleep(16);
}
