/*
 * Tests the toolchain extension through the shared host. They cover the round trip of the options
 * XML, discovery of the factory by MEF with the compiler path and version, and the listener's
 * reactions to project creation, device change and upgrade. They also cover the configure command,
 * a full Release build with its output list, dependency list and call tree window, an empty view
 * in a fresh AppDomain, and the old-style output line parser. The assembly attribute turns off
 * parallel runs, so tests never work at once against the one static Host and the process-wide open
 * forms.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Atmel.Studio.Extensibility.Toolchain;
using Atmel.Studio.Services;
using CVMenus;
using IdeHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ToolchainTests
{
    public class JobTests : HostTests
    {
        [Fact]
        public void ProjectSettingsRoundTrip()
        {
            // The path keeps its quotes; both settings must return it verbatim, and ToString must
            // give the same tree, compared after parsing, so formatting whitespace between
            // elements does not count.
            const string xml = "<CV><CVProjectPath>\"a.prj\"</CVProjectPath></CV>";
            ProjectToolchainOptions options = new ToolchainProvider.CCompilerToolchain().CreateProjectToolchainOptions(xml, "ATmega8");
            Assert.Equal("\"a.prj\"", options.CCompiler.MiscellaneousSettings);
            Assert.Equal("\"a.prj\"", options.CCompiler.CommandLine);
            Assert.True(XNode.DeepEquals(XElement.Parse(xml), XElement.Parse(options.ToString())));
        }

        [Fact]
        public void ToolchainIsFoundByMefWithTheRegisteredCompiler()
        {
            // Single fails unless exactly one factory is found and it offers exactly one toolchain
            // name.
            IToolchainFactory factory = Host.Factories.Single();
            string name = factory.GetCreatableToolchainNames().Single();
            Assert.True(factory.Supported(name));
            // A GCC toolchain name must be refused.
            Assert.False(factory.Supported("com.Atmel.AVRGCC8.C"));
            ICCompilerToolchain toolchain = Host.GetCCompilerToolchain(name, "Native");
            // The compiler resolves to BinDir because the fixture pointed ToolsDir there.
            Assert.Equal(Path.Combine(BinDir, "cvavr.exe"), toolchain.Compiler.FullPath);
            Assert.Equal(new Version(3, 52, 0, 0), toolchain.Version);
            Assert.Equal("3.52.0.0", toolchain.GetToolVersion("Compiler"));
        }

        [Fact]
        public void NewProjectGetsItsPrjWithoutDotPrefixAndSettingsForBothConfigurations()
        {
            // The source is given as .\main.c, but the .prj must list it as main.c, and the
            // project named dot must get dot.prj.
            CProject project = CProject.Create(Folder, "dot", "ATmega8", ".\\main.c");
            // The new project is made the active DTE project in Debug before the creation event is
            // raised.
            Host.Dte.ActiveProject = new DteProject(project, "Debug");
            Host.Listeners.Single().OnProjectCreated(new ProjectCreatedEventArgs { ProjectHandle = project });

            string prj = File.ReadAllText(Path.Combine(Folder, "dot.prj"));
            Assert.Contains("Chip=ATmega8", prj);
            Assert.Contains("F1=main.c", prj);
            // Carriage returns are removed before comparing, so only content and two-space
            // indentation are fixed; Release must hold the very same text.
            Assert.Equal("<CV>\n  <CVProjectPath>\"dot.prj\"</CVProjectPath>\n</CV>", project.GetProperty("ToolchainSettings", "Debug").Replace("\r", ""));
            Assert.Equal(project.GetProperty("ToolchainSettings", "Debug"), project.GetProperty("ToolchainSettings", "Release"));
        }

        [Fact]
        public void DeviceChangeReachesThePrj()
        {
            // The device is changed on the project first; the event carries only the project
            // handle.
            Project.SetProperty("avrdevice", "ATmega16", null);
            Host.Listeners.Single().OnDeviceChanged(new DeviceChangedEventArgs { ProjectHandle = Project });
            Assert.Contains("Chip=ATmega16", PrjText);
        }

        [Fact]
        public void UpgradeAppendsTheLanguageToOldNamesOnly()
        {
            // The same project is upgraded twice: the old name without a language part gains .C,
            // and any other name stays as it was.
            Project.SetProperty("ToolchainName", "com.JalvaTor.CodeVisionAVR", null);
            Host.Listeners.Single().OnBeforeProjectUpgrade(new ProjectUpgradeEventArgs { Project = Project });
            Assert.Equal("com.JalvaTor.CodeVisionAVR.C", Project.ToolchainName);

            Project.SetProperty("ToolchainName", "com.Other.Toolchain", null);
            Host.Listeners.Single().OnBeforeProjectUpgrade(new ProjectUpgradeEventArgs { Project = Project });
            Assert.Equal("com.Other.Toolchain", Project.ToolchainName);
        }

        [Fact]
        public void ConfigureRunsTheCompilerOnTheActiveProject()
        {
            // Configure must echo the compiler call with the .prj name unquoted and print the
            // chip.
            string output = CVUtils.ProjectUtils.ConfigureCVProject();
            Assert.Contains("cvavr blink.prj", output);
            Assert.Contains("Chip=ATmega8", output);
        }

        [Fact]
        public void BuildListsOutputsDependenciesAndCallTree()
        {
            // uart.h exists and gone.h does not; init is defined before main, which calls it.
            File.WriteAllText(Path.Combine(Folder, "main.c"), "#include \"uart.h\"\n#include \"gone.h\"\nvoid init(void) { }\nvoid main(void) { init(); }\n");
            File.WriteAllText(Path.Combine(Folder, "uart.h"), "");
            File.WriteAllText(Path.Combine(Folder, "startup.asm"), "");
            File.WriteAllText(Path.Combine(Folder, "vectors.asm"), "");
            // Only external startup is on for Release, so startup.asm is expected among the
            // dependencies and vectors.asm is not.
            AddToPrj("[Config1]\nUseExternalStartupASM=1\n");

            Build("Release", "Build");
            Assert.True(Built);
            // List folder files come before exe folder files, each in the order asm, lst, map and
            // hex, rom, eep.
            Assert.Equal(new[] { "blink.asm", "blink.lst", "blink.map", "blink.hex", "blink.rom", "blink.eep" }, View.GetOutputFiles().Select(f => f.File));
            // gone.h is left out because the file does not exist.
            Assert.Equal(new[] { "uart.h", "startup.asm" }, View.GetExternalDependencyFiles().Select(f => f.File));

            // The build leaves the call tree window open; it is closed before the asserts, so a
            // failing assert cannot leave it open for later tests.
            FunctionCallTreeView window = Application.OpenForms.OfType<FunctionCallTreeView>().Single();
            TreeNode root = window.Controls.OfType<TreeView>().Single().Nodes.Cast<TreeNode>().Single();
            window.Close();
            // main is the only root because nothing calls it, and init is its child.
            Assert.Equal("main", root.Text);
            Assert.Equal("init", root.Nodes[0].Text);
        }

        [Fact]
        public void NothingIsListedBeforeAConfigurationIsLoaded()
        {
            // A Debug folder exists but no configuration has been loaded; a fresh AppDomain starts
            // with none of the static state that this process's earlier tests left.
            Directory.CreateDirectory(Path.Combine(Folder, "Debug"));
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            // DoCallBack takes a delegate with no arguments, so the folder goes in and the count
            // comes out through the domain's data slots.
            domain.SetData("folder", Folder);
            domain.DoCallBack(CountOutputFiles);
            Assert.Equal(0, domain.GetData("count"));
        }

        private static void CountOutputFiles()
        {
            // Runs inside the fresh domain.
            var view = new ToolchainProvider.CCompilerToolchain().GetNavigationViewInformationProvider(Path.Combine((string)AppDomain.CurrentDomain.GetData("folder"), "Debug"), "Executable", "blink.cof");
            AppDomain.CurrentDomain.SetData("count", view.GetOutputFiles().Count);
        }

        [Fact]
        public void ParseLineOldReadsErrorAndWarningLines()
        {
            var parser = new Toolchain.Provider.CLanguage.CLanguageBuildOutputParser();
            // The form Error: path(line): text splits into file, line number and message.
            BuildOutputLogMessage error = parser.ParseLineOld("Error: C:\\p\\main.c(12): undefined symbol 'x'");
            Assert.True(error.IsError);
            Assert.Equal("C:\\p\\main.c", error.FilePath);
            Assert.Equal(12, error.LineNumber);
            Assert.Equal("undefined symbol 'x'", error.LogMessageText);
            // A relative file name is kept as written.
            BuildOutputLogMessage warning = parser.ParseLineOld("Warning: uart.c(3): unused variable");
            Assert.True(warning.IsWarning);
            Assert.Equal("uart.c", warning.FilePath);
            Assert.Equal(3, warning.LineNumber);
        }
    }
}
