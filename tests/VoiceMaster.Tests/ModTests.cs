using System.IO;
using System.Linq;
using BoneLib.BoneMenu;
using VoiceMaster;
using Xunit;

namespace VoiceMaster.Tests
{
    // The mod keeps its state in statics: these tests run one at a time, each in a folder of its own.
    [CollectionDefinition("Mod statics", DisableParallelization = true)]
    public class ModStatics { }

    [Collection("Mod statics")]
    public class ModTests
    {
        public ModTests()
        {
            string folder = Path.Combine(Path.GetTempPath(), "voicemaster-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        [Fact]
        public void SavedPreferenceIsReadAtNextInitialize()
        {
            ModConfig.Initialize();
            Assert.Equal("PAUSE", ModConfig.DiscordMuteKey.Value);
            ModConfig.DiscordMuteKey.Value = "F14";
            ModConfig.VoicemodPort.Value = 60000;
            ModConfig.PrefCategory.SaveToFile(false);

            ModConfig.Initialize();

            Assert.Equal("F14", ModConfig.DiscordMuteKey.Value);
            Assert.Equal(60000, ModConfig.VoicemodPort.Value);
            Assert.True(ModConfig.DiscordDeafenCtrl.Value);
        }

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
        public void LateInitializeBuildsTheVoiceMasterPage()
        {
            ModConfig.Initialize();
            new MainMod().OnLateInitializeMelon();

            var link = Page.Root.Elements.OfType<PageLinkElement>().Single(e => e.ElementName == "Voice Master");
            var subPages = link.Page.Elements.OfType<PageLinkElement>().Select(e => e.ElementName).ToArray();
            Assert.Equal(new[] { "Discord & Hotkey Settings >", "★ Choose Voice >", "Quick Voice Favorites >" }, subPages);
            Assert.Equal("Voicemod: [OFFLINE - Click to Connect]", link.Page.Elements[0].ElementName);
        }
    }
}
