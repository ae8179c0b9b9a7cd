/*
 * Gives every test class one shared Host, started once per process after ToolsDir in the current
 * user's registry is set to the folder of the test binaries. Each test instance then creates its
 * own blink project for ATmega8 in a new temporary folder. Build runs that project's .cproj,
 * records the result in Built and the navigation view in View, and returns the log text.
 */
using System;
using System.IO;
using System.Text;
using IdeHost;
using Microsoft.Build.BuildEngine;
using Microsoft.Build.Framework;
using Atmel.Studio.Extensibility.Toolchain;
using Microsoft.Win32;

namespace ToolchainTests
{
    // The example's IDE, ToolsDir at the compiler stand-in beside the tests, a new project a test.
    public abstract class HostTests
    {
        protected static readonly string BinDir = Path.GetDirectoryName(typeof(HostTests).Assembly.Location);
        /// <summary>
        /// Static initializers run in textual order, so BinDir is set before Start writes it to the
        /// registry.
        /// </summary>
        protected static readonly Host Host = Start();
        /// <summary>
        /// A new Guid per instance keeps each test's files apart.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "cvtest-" + Guid.NewGuid().ToString("N"));
        protected readonly CProject Project;

        protected HostTests()
        {
            Project = Program.New(Host, Folder, "blink", "ATmega8");
        }

        private static Host Start()
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\CVAVR", "ToolsDir", BinDir);
            return Program.Start();
        }

        protected string PrjText
        {
            get { return File.ReadAllText(Path.Combine(Folder, "blink.prj")); }
        }

        protected void AddToPrj(string text)
        {
            // Newlines become CRLF so the appended INI sections have Windows line endings.
            File.AppendAllText(Path.Combine(Folder, "blink.prj"), text.Replace("\n", "\r\n"));
        }

        protected bool Built;
        protected INavigationViewInformation View;

        // Builds the test's project and returns the MSBuild log.
        protected string Build(string configuration, string target, string files = null)
        {
            var log = new StringBuilder();
            Built = Program.Build(Host, Path.Combine(Folder, "blink.cproj"), configuration, target, files,
                new ConsoleLogger(LoggerVerbosity.Normal, s => log.Append(s), c => { }, () => { }), out View);
            return log.ToString();
        }
    }
}
