using BRALABEX.Utils;
using Xunit;

namespace SupportTests
{
    public class BralabexTests
    {
        [Fact]
        public void ParsesACyneVanLinkAndRefusesOneWithoutQueryOrStateDataContext()
        {
            Assert.True(CommandLineParser.ParseCommandLine(new[] { "BRALABEX.exe", "CyneVan://run?LaunchPoint=3&SessionId=s1&OptionalTasks=SearchIndexing/" }));
            Assert.Equal("3", CommandLineParser.LaunchPoint);
            Assert.Equal("s1", CommandLineParser.SessionId);
            Assert.Equal("searchindexing", CommandLineParser.OptionalTasks);

            Assert.False(CommandLineParser.ParseCommandLine(new[] { "BRALABEX.exe", "CyneVan://run" }));
            // State data needs the session, source and context.
            Assert.False(CommandLineParser.ParseCommandLine(new[] { "BRALABEX.exe", "cynevan://run?LaunchPoint=1&EnableStateData=true" }));
            Assert.True(CommandLineParser.ParseCommandLine(new[] { "BRALABEX.exe", "/Register" }));
            Assert.True(CommandLineParser.Register);
        }
    }
}
