/*
 * Tests ModConfig preferences directly, and checks menu text and notification throttling through
 * full game runs from GameRun.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace VoiceMaster.Tests
{
    public class ModTests
    {
        /// <summary>
        /// Regex.Escape makes the brackets in texts such as "[Notification" match literally.
        /// </summary>
        private static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        [Fact]
        public void SavedPreferenceIsReadAtNextInitialize()
        {
            // ModConfig reads and writes UserData under the current directory. An empty
            // [VoiceMaster] section gives the defaults, such as PAUSE.
            Directory.SetCurrentDirectory(GameRun.NewFolder());
            ModConfig.Initialize();
            Assert.Equal("PAUSE", ModConfig.DiscordMuteKey.Value);
            ModConfig.DiscordMuteKey.Value = "F14";
            ModConfig.VoicemodPort.Value = 60000;
            ModConfig.PrefCategory.SaveToFile(false);

            // The second Initialize must read back the values just saved, and it must keep the
            // unchanged DiscordDeafenCtrl at its default true.
            ModConfig.Initialize();

            Assert.Equal("F14", ModConfig.DiscordMuteKey.Value);
            Assert.Equal(60000, ModConfig.VoicemodPort.Value);
            Assert.True(ModConfig.DiscordDeafenCtrl.Value);
        }

        [Fact]
        public void StartWithoutVoicemodShowsTheMenuOffline()
        {
            // Port 1 makes the connection fail, so the menu must still build with Voicemod shown
            // offline and no voices.
            string folder = GameRun.NewFolder("VoicemodPort = 1\n");
            string output = GameRun.Run(folder, "wait 300\nkey F10\nmenu\npress 1\nmenu\n");

            Assert.Contains("Could not connect to Voicemod on any standard port!", output);
            Assert.Contains("No voices loaded to select randomly.", output);
            Assert.Contains("  1. Voice Master ", output);
            Assert.Contains("  1. Voicemod: [OFFLINE - Click to Connect] ", output);
            Assert.Contains("  6. Discord & Hotkey Settings > ", output);
            Assert.Contains("  8. ★ Choose Voice > ", output);
            Assert.Contains(" 14. Quick Voice Favorites > ", output);
            // Defaults are written to the file even though the run never changed them.
            Assert.Contains("DiscordMuteKey = \"PAUSE\"", File.ReadAllText(GameRun.PreferencesFile(folder)));
        }

        [Fact]
        public void NotificationsComeAtMostOncePerThirdOfASecondAndNotWhenOff()
        {
            string output = GameRun.Run(GameRun.NewFolder(GameRun.NoVoicemod),
                "wait 500\nkey F8\npress 1\npress 5\nwait 400\npress 5\nwait 400\npress 6\npress 7\nback\nwait 400\npress 5\nwait 400\nquit\n");

            Assert.Contains("[Notification Warning] Discord: Discord: [MUTED]", output);
            Assert.DoesNotContain("Discord: Discord: [DEAFENED]", output);
            Assert.Contains("[Notification Success] Discord: Discord: [NORMAL]", output);
            // Mute at start notifies. The deafen right after it is within a third of a second, so
            // it does not. The deafen 400 ms later notifies [NORMAL]. The deafen after the
            // settings page (items 6 then 7) does not, which leaves two notifications.
            Assert.Equal(2, Count(output, "[Notification"));
            // A mute sends 2 events, and each deafen sends 6 (Ctrl, Shift and D, each down and
            // up), so a throttled notification still lets its key through.
            Assert.Equal(2 + 3 * 6, GameRun.KeyEvents(output).Length); // one mute, three deafens: each went out
        }
    }
}
