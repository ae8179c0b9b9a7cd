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
    /// <summary>
    /// The example's IDE stand-in, with ToolsDir pointed at the compiler stand-in built beside the
    /// tests, and a new project of this toolchain for each test.
    /// </summary>
    public abstract class HostTests
    {
        protected static readonly string BinDir = Path.GetDirectoryName(typeof(HostTests).Assembly.Location);
        protected static readonly Host Host = Start();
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
            File.AppendAllText(Path.Combine(Folder, "blink.prj"), text.Replace("\n", "\r\n"));
        }

        protected bool Build(string configuration, string target, out string log, out INavigationViewInformation view, string files = null)
        {
            var text = new StringBuilder();
            bool result = Program.Build(Host, Path.Combine(Folder, "blink.cproj"), configuration, target, files,
                new ConsoleLogger(LoggerVerbosity.Normal, s => text.Append(s), c => { }, () => { }), out view);
            log = text.ToString();
            return result;
        }

        protected string Build(string configuration, string target, string files = null)
        {
            string log;
            INavigationViewInformation view;
            Build(configuration, target, out log, out view, files);
            return log;
        }
    }
}
