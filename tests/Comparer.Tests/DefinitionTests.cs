/*
 * Checks that Definition finds the definition matching an image's ID bytes and takes fields from
 * its base. It also checks that images no definition matches get null Maps.
 */
using System.IO;
using Xunit;

namespace Comparer.Tests
{
    public class DefinitionTests
    {
        [Fact]
        public void LoadsTheMatchingDefinitionMergedWithItsBase()
        {
            // The image carries IdB at 0x100, so only the definition whose ID is 22220002 can
            // match.
            Definition definition = new Definition(Images.Write(Images.IdB, 128));

            Assert.Equal("22220002", definition.RomId);
            Assert.Equal("100", definition.RomIdAddress);
            Assert.Equal("SH7058", definition.MemoryModel);
            MapDescription idle = definition.Maps.Find(x => x.Name == "Idle Speed");
            Assert.Equal("220", idle.Address);
            Assert.Equal("Idle RPM", idle.Scale.Name);
            Assert.Equal("1a0", idle.Axis[0].Address);
            Assert.True(idle.IsValid());
        }

        [Fact]
        public void AnImageThatNoDefinitionMatchesHasNoMaps()
        {
            string unknown = Path.GetTempFileName();
            File.WriteAllBytes(unknown, new byte[0x300]);
            // This image is too short to hold ID bytes at 0x100, so matching has to fail and
            // return null Maps rather than throw.
            string tooShort = Path.GetTempFileName();
            File.WriteAllBytes(tooShort, new byte[0x10]);

            Assert.Null(new Definition(unknown).Maps);
            Assert.Null(new Definition(tooShort).Maps);
        }
    }
}
