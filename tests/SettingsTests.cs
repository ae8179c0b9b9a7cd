using System.Xml.Linq;
using Atmel.Studio.Extensibility.Toolchain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ToolchainTests
{
    public class SettingsTests
    {
        [Fact]
        public void ProjectSettingsRoundTrip()
        {
            const string xml = "<CV><CVProjectPath>\"a.prj\"</CVProjectPath></CV>";
            ProjectToolchainOptions options = new ToolchainProvider.CCompilerToolchain().CreateProjectToolchainOptions(xml, "ATmega8");
            Assert.Equal("\"a.prj\"", options.CCompiler.MiscellaneousSettings);
            Assert.Equal("\"a.prj\"", options.CCompiler.CommandLine);
            Assert.True(XNode.DeepEquals(XElement.Parse(xml), XElement.Parse(options.ToString())));
        }
    }
}
