/*
 * Runs MSBuild builds of the fixture's blink project through HostTests.Build and checks the
 * compiler command line echoed in the log, the programmer settings written back into the .prj, and
 * the failure of a build whose source holds an #error line. A theory calls the task's non-public
 * LogEventsFromTextOutput on single compiler output lines. MessageEngine stands in for the build
 * engine and collects every error, warning and plain message in one list in arrival order, so one
 * list shows all that the task logged.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Build.Framework;
using Xunit;

namespace ToolchainTests
{
    public class BuildTests : HostTests
    {
        [Fact]
        public void EachTargetAndConfigurationGivesItsSwitches()
        {
            // Debug gives -dbg and Release gives -rel; Build maps to -b, Rebuild to -ba, Clean to
            // -cl, and Compile puts -s in front of the named file.
            Assert.Contains("\"blink.prj\" -b -rw -dbg", Build("Debug", "Build"));
            Assert.Contains("\"blink.prj\" -ba -rw -rel", Build("Release", "Rebuild"));
            Assert.Contains("\"blink.prj\" -cl", Build("Debug", "Clean"));
            Assert.Contains("\"blink.prj\" -s main.c", Build("Debug", "Compile", "main.c"));
        }

        [Fact]
        public void ProgrammerSwitchesComeFromTheToolAndAreWrittenToThePrj()
        {
            // Programming after make is switched on in the .prj before building, and the asserts
            // below expect programmer switches after the build switches.
            AddToPrj("[AfterMake]\nProgrammChip=1\n");
            Project.SetProperty("avrtool", "com.atmel.avrdbg.tool.stk500", null);
            Project.SetProperty("InterfaceName", "ISP", null);
            Project.SetProperty("COMPort", "COM3", null);
            // With an STK500 over ISP, the log must carry the COM port, ISP_PDI as interface and
            // an SCK of 125000, and the .prj must then hold the matching ComPort, SCKFrequency and
            // ProgrammerType with JTAGProgMode=0.
            Assert.Contains("-b -rw -dbg -p STK500 -com COM3 -pi ISP_PDI -sck 125000", Build("Debug", "Build"));
            Assert.Contains("ComPort=COM3", PrjText);
            Assert.Contains("ProgrammerType=1", PrjText);
            Assert.Contains("JTAGProgMode=0", PrjText);
            Assert.Contains("SCKFrequency=125000", PrjText);

            Project.SetProperty("avrtool", "com.atmel.avrdbg.tool.jtagice3", null);
            Project.SetProperty("InterfaceName", "JTAG", null);
            // After the tool and interface change on the same project, the switches name JTAGICE3
            // with JTAG as interface, and the .prj's JTAGProgMode turns to 1.
            Assert.Contains("-b -rw -dbg -p JTAGICE3 -pi JTAG", Build("Debug", "Build"));
            Assert.Contains("JTAGProgMode=1", PrjText);
        }

        [Fact]
        public void ErrorLineFailsTheBuildAndIsLoggedInCanonicalForm()
        {
            string main = Path.Combine(Folder, "main.c");
            File.WriteAllText(main, "void main(void) { }\n#error missing clock\n");
            Assert.Contains(main + "(2): Error: missing clock", Build("Debug", "Build"));
            Assert.False(Built);
        }

        /// <summary>
        /// A header error moves the header's path and line to the front and the "#included from"
        /// part to the end in parentheses, and a positioned linker error is reordered the same way;
        /// lines with no position pass through unchanged.
        /// </summary>
        [Theory]
        [InlineData("Error: C:\\p\\sw1.h(8), #included from: C:\\p\\SW.c: Missing '('", "C:\\p\\sw1.h(8): Error: Missing '(' (#included from: C:\\p\\SW.c)")]
        [InlineData("Linker error: undefined symbol '_f'", "Linker error: undefined symbol '_f'")]
        [InlineData("Linker error: C:\\p\\a.c(3): undefined symbol '_f'", "C:\\p\\a.c(3): Linker error: undefined symbol '_f'")]
        [InlineData("Error: out of memory", "Error: out of memory")]
        public void CompilerLinesAreReformatted(string line, string logged)
        {
            var task = new CVBuildTargets.CVToolTask();
            var engine = new MessageEngine();
            task.BuildEngine = engine;
            // The method is non-public, so it is reached by reflection and called with Normal
            // importance.
            typeof(CVBuildTargets.CVToolTask).GetMethod("LogEventsFromTextOutput", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(task, new object[] { line, MessageImportance.Normal });
            // Each input line must yield exactly one message.
            Assert.Equal(new[] { logged }, engine.Messages);
        }

        /// <summary>
        /// Errors, warnings and messages all land in Messages, so the theory sees the text whatever
        /// kind of event the task raised; custom events are dropped and nested project builds
        /// report failure.
        /// </summary>
        private class MessageEngine : IBuildEngine
        {
            public List<string> Messages = new List<string>();
            public bool ContinueOnError => false;
            public int LineNumberOfTaskNode => 0;
            public int ColumnNumberOfTaskNode => 0;
            public string ProjectFileOfTaskNode => "";
            public bool BuildProjectFile(string file, string[] targets, System.Collections.IDictionary properties, System.Collections.IDictionary outputs) => false;
            public void LogCustomEvent(CustomBuildEventArgs e) { }
            public void LogErrorEvent(BuildErrorEventArgs e) => Messages.Add(e.Message);
            public void LogMessageEvent(BuildMessageEventArgs e) => Messages.Add(e.Message);
            public void LogWarningEvent(BuildWarningEventArgs e) => Messages.Add(e.Message);
        }
    }
}
