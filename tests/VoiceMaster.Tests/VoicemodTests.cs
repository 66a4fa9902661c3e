/*
 * Runs the game against the Voicemod stub on a free port and checks both sides: the stub's log of
 * requests and changes, and the menu lines the game printed. RunAgainst points the mod at the
 * stub's port, and the waits in each command string give the connection time to form.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace VoiceMaster.Tests
{
    public class VoicemodTests
    {
        /// <summary>
        /// The stub makes the first id current at start. The first three entries are listed under
        /// YOUR VOICES, while clean and robot are listed under CLASSIC PRESETS.
        /// </summary>
        private const string Voices = """
            [{ "id": "df6454f1-8eb2-4092-9ccc-fb51219f6291", "friendlyName": "Clean Mic" },
             { "id": "372d1db4-9b06-4e48-a3d2-bfd9138fc838", "friendlyName": "Golden Bunny" },
             { "id": "aaaa-1111", "friendlyName": "Space Radio" },
             { "id": "clean", "friendlyName": "Clean" },
             { "id": "robot", "friendlyName": "Robot" }]
            """;
        /// <summary>
        /// Each value is Color.ToString output with three decimals: Green marks the current voice,
        /// Gold a favourite, and White any other voice.
        /// </summary>
        private const string Green = "RGBA(0.000, 1.000, 0.000, 1.000)", Gold = "RGBA(1.000, 0.850, 0.300, 1.000)",
                             White = "RGBA(1.000, 1.000, 1.000, 1.000)";

        private static string RunAgainst(int port, string folder, string commands, string preferences = "")
        {
            // The line is appended under the [VoiceMaster] header that NewFolder wrote, so the mod
            // looks for Voicemod on the stub's port.
            File.AppendAllText(GameRun.PreferencesFile(folder), $"VoicemodPort = {port}\n" + preferences);
            return GameRun.Run(folder, commands);
        }

        [Fact]
        public void ConnectLoadsYourVoicesAndClassicPresetsWithFavouritesMarked()
        {
            string folder = GameRun.NewFolder();
            using var voicemod = new VoicemodRun(folder, Voices);
            string output = RunAgainst(voicemod.Port, folder, "wait 1500\npress 1\nmenu\npress 8\nmenu\nquit\n");

            Assert.Contains("  1. Voicemod: [CONNECTED] ", output);
            Assert.Contains("  2. Current Voice: [Clean Mic] ", output);
            Assert.Contains($"  5. --- YOUR VOICES ---  RGBA(0.350, 0.650, 1.000, 1.000)\n  6. Clean Mic  {Green}\n  7. Golden Bunny  {Gold}\n" +
                            $"  8. Space Radio  {White}\n  9. --- CLASSIC PRESETS ---  RGBA(0.500, 0.500, 0.500, 1.000)\n 10. Clean  {White}\n", output);
            // The run ends with quit, so the stub must log the client leaving, which shows the mod
            // closes its socket.
            Assert.True(voicemod.WaitFor("client gone"));
        }

        [Fact]
        public void ChosenVoiceBecomesCurrentThroughVoicemodsEvent()
        {
            string folder = GameRun.NewFolder();
            using var voicemod = new VoicemodRun(folder, Voices);
            string output = RunAgainst(voicemod.Port, folder, "wait 1500\nkey F9\nwait 300\npress 1\npress 8\npress 7\nwait 500\nmenu\nback\nmenu\n");

            // F9 has the stub load clean first. Choosing item 7 on the voice page must then load
            // Golden Bunny's id, in that order.
            Assert.Matches("current voice: clean\n(.*\n)*.*current voice: 372d1db4-9b06-4e48-a3d2-bfd9138fc838", voicemod.Output);
            // Green moves to Golden Bunny only after the stub's currentUpdated event, and the
            // choice is also saved as LastSelectedVoice.
            Assert.Contains($"  7. Golden Bunny  {Green}", output);
            Assert.Contains("  2. Current Voice: [Golden Bunny] ", output);
            Assert.Contains("LastSelectedVoice = \"372d1db4-9b06-4e48-a3d2-bfd9138fc838\"",
                File.ReadAllText(GameRun.PreferencesFile(folder)));
        }

        [Fact]
        public void TogglesAndDiscordSyncReachVoicemod()
        {
            string folder = GameRun.NewFolder();
            using var voicemod = new VoicemodRun(folder, Voices);
            // The stub starts with the voice changer on, hear-my-voice off and the mic unmuted. So
            // items 11, 12 and 13 must log False, True and True, and F8 with sync on must toggle
            // the mic back to False.
            RunAgainst(voicemod.Port, folder, "wait 1500\npress 1\npress 11\npress 12\npress 13\nwait 400\nkey F8\nwait 300\n",
                "SyncVoicemodMuteWithDiscord = true\n");

            Assert.Matches("voice changer on: False\n(.*\n)*.*hear my voice: True\n(.*\n)*.*mic muted: True\n(.*\n)*.*mic muted: False",
                voicemod.Output);
        }

        [Fact]
        public void SyncShowsAVoiceAddedInVoicemod()
        {
            string folder = GameRun.NewFolder();
            using var voicemod = new VoicemodRun(folder, Voices);
            // The run is started in the background so the voices file can be rewritten while it
            // runs. Waiting for getCurrentVoice shows the mod has connected, and the stub reads
            // the file again at the next getVoices.
            var run = Task.Run(() => RunAgainst(voicemod.Port, folder, "wait 1500\npress 1\npress 8\nmenu\nwait 3000\npress 2\nwait 500\nmenu\n"));
            Assert.True(voicemod.WaitFor("request getCurrentVoice"));
            File.WriteAllText(voicemod.VoicesFile, Voices.Replace("}]", "}, { \"id\": \"bbbb-2222\", \"friendlyName\": \"New Voice\" }]"));

            // Exactly one match, so the sync after 3000 ms adds the new voice once and does not
            // list it twice.
            Assert.Single(Regex.Matches(run.Result, @"\d\. New Voice "));
        }

        [Fact]
        public void FavouriteSlotsLoadAndSaveVoices()
        {
            string folder = GameRun.NewFolder();
            using var voicemod = new VoicemodRun(folder, Voices);
            // Item 3 on the favourites page loads a slot's voice, which the stub must report as
            // current. Item 10 then saves that current voice to Slot 3. Slot 4's id is not among
            // the served voices, so it is shown raw.
            string output = RunAgainst(voicemod.Port, folder, "wait 1500\npress 1\npress 14\nmenu\npress 3\nwait 500\npress 10\nmenu\n");

            Assert.Contains("  5. Slot 4: [6d3b8cf4-6b81-4f12-a4ba-64c8ba52e115] ", output);
            Assert.Contains("current voice: 372d1db4-9b06-4e48-a3d2-bfd9138fc838", voicemod.Output);
            Assert.Contains("[Notification Success] Favorites: Saved to Slot 3: Golden Bunny", output);
            Assert.Contains("  4. Slot 3: [Golden Bunny] ", output);
        }

        [Fact]
        public void StatusConnectsWhenPressedAndGoesOfflineWithVoicemod()
        {
            string folder = GameRun.NewFolder();
            int port = VoicemodRun.FreePort();
            // The port is free but nothing listens on it yet, so the first menu shows OFFLINE. The
            // stub starts about a second later, and the press of item 1 after 3000 ms connects.
            var run = Task.Run(() => RunAgainst(port, folder, "wait 500\npress 1\nmenu\nwait 3000\npress 1\nwait 1000\nmenu\nwait 3000\nmenu\n"));
            Thread.Sleep(1000);
            // Leaving this block kills the stub, and the last menu must then show OFFLINE again.
            using (var voicemod = new VoicemodRun(folder, Voices, port))
            {
                Assert.True(voicemod.WaitFor("client connected"));
                Thread.Sleep(2000);
            }

            Assert.Matches(@"1\. Voicemod: \[OFFLINE - Click to Connect\](.*\n)*.*1\. Voicemod: \[CONNECTED\](.*\n)*.*1\. Voicemod: \[OFFLINE", run.Result);
        }
    }
}
