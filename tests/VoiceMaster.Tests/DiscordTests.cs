/*
 * Tests Discord hotkey handling in two ways: ResolveVirtualKey is called directly, and the other
 * tests start the game process through GameRun with given preferences and typed commands, then
 * compare the key events the user32 layer printed and the menu and notification lines. Voicemod
 * auto-connect is off in these runs, so only Discord behaviour shows.
 */
using System.IO;
using Xunit;

namespace VoiceMaster.Tests
{
    public class DiscordTests
    {
        /// <summary>
        /// The expected values encode the rules: names are trimmed and matched in any case, F1 to
        /// F24 map to 0x70 to 0x87 (F24 is 0x70 + 23), a single letter or digit gives its uppercase
        /// ASCII code, and an empty, unknown or out-of-range name such as F25 gives the fallback
        /// 0x01 passed in.
        /// </summary>
        [Theory]
        [InlineData("pause", 0x13)]
        [InlineData(" Scroll ", 0x91)]
        [InlineData("F1", 0x70)]
        [InlineData("F24", 0x87)]
        [InlineData("F25", 0x01)]
        [InlineData("m", 0x4D)]
        [InlineData("7", 0x37)]
        [InlineData("SPACE", 0x20)]
        [InlineData("", 0x01)]
        [InlineData("NOPE", 0x01)]
        public void ResolveVirtualKeyFollowsItsRules(string key, int expected)
        {
            Assert.Equal(expected, DiscordController.ResolveVirtualKey(key, 0x01));
        }

        [Fact]
        public void F8TogglesTheMuteOnceWithin350Ms()
        {
            // The two F8 presses are 100 ms apart, so only one down and up pair is expected: the
            // second press falls inside the 350 ms window.
            string output = GameRun.Run(GameRun.NewFolder(GameRun.NoVoicemod), "wait 500\nkey F8\nwait 100\nkey F8\nwait 100\npress 1\nmenu\n");

            // 0x13 is the virtual key of PAUSE, the default mute key that ModTests also checks.
            Assert.Equal(new[] { "[user32] key 0x13 scan 0x45 down", "[user32] key 0x13 scan 0x45 up" }, GameRun.KeyEvents(output));
            Assert.Contains("[Notification Warning] Discord: Discord: [MUTED]", output);
            Assert.Contains("  4. [X] Discord Mute: [MUTED] ", output);
        }

        [Fact]
        public void DeafenSendsItsKeyWithinItsModifiers()
        {
            // Menu item 5 toggles deafen. The expected order presses Ctrl, then Shift, then D, and
            // releases them in reverse, so the modifiers surround the key.
            string output = GameRun.Run(GameRun.NewFolder(GameRun.NoVoicemod), "wait 500\npress 1\npress 5\nwait 100\nmenu\n");

            Assert.Equal(new[]
            {
                "[user32] key 0x11 scan 0x1D down", "[user32] key 0x10 scan 0x2A down", "[user32] key 0x44 scan 0x20 down",
                "[user32] key 0x44 scan 0x20 up", "[user32] key 0x10 scan 0x2A up", "[user32] key 0x11 scan 0x1D up"
            }, GameRun.KeyEvents(output));
            Assert.Contains("  5. [X] Discord Deafen: [ON] ", output);
        }

        [Fact]
        public void KeyChosenOnThePcKeyPageIsTheOneSentAndSaved()
        {
            string folder = GameRun.NewFolder(GameRun.NoVoicemod);
            // Item 6 opens the hotkey settings, 2 opens the PC mute key page and 4 picks F14. The
            // later F8 must then send 0x7D (0x70 + 13, F14) instead of PAUSE, and the choice must
            // be written to the preferences file.
            string output = GameRun.Run(folder, "wait 500\npress 1\npress 6\npress 2\npress 4\nback\nmenu\nwait 400\nkey F8\nwait 100\n");

            Assert.Contains("[Notification Success] Discord Key: Discord Mute Key set to: F14", output);
            Assert.Contains("  2. ⌨ PC Mute Key: [F14] > ", output);
            Assert.Contains("[user32] key 0x7D scan 0x65 down", output);
            Assert.Contains("DiscordMuteKey = \"F14\"", File.ReadAllText(GameRun.PreferencesFile(folder)));
        }

        [Fact]
        public void VrDoubleClickCountsOnlyWithinHalfASecondOnItsHand()
        {
            // Left-stick presses never count for a right-hand trigger. The right presses at 0 and
            // 600 ms are more than half a second apart, so they make no double click. The press at
            // 600 ms and the one at 700 ms do, even with a secondary press between them, which
            // gives the single pair of key events.
            string output = GameRun.Run(GameRun.NewFolder(GameRun.NoVoicemod + "VRMuteTrigger = \"RightStickDouble\"\n"),
                "level Hub\nwait 400\nstick left\nstick left\nstick right\nwait 600\nstick right\nwait 100\nsecondary right\nstick right\nwait 100\n");

            Assert.Equal(2, GameRun.KeyEvents(output).Length);
        }

        [Fact]
        public void DisabledVrTriggerIgnoresEveryButton()
        {
            // With the trigger disabled, neither three stick presses nor secondary presses on
            // either hand send a key.
            string output = GameRun.Run(GameRun.NewFolder(GameRun.NoVoicemod + "VRMuteTrigger = \"Disabled\"\n"),
                "level Hub\nwait 400\nstick left\nstick left\nstick left\nsecondary left\nsecondary right\nwait 100\n");

            Assert.Empty(GameRun.KeyEvents(output));
        }
    }
}
