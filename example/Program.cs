// The stand-in IDE's commands: each one job of the plug-in, started as the IDE starts it.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Atmel.Studio.Extensibility.Toolchain;
using Atmel.Studio.Services;
using Microsoft.Build.BuildEngine;
using Microsoft.Build.Framework;

namespace IdeHost
{
    public static class Program
    {
        /// <summary>
        /// Each command needs the argument count checked in Main; build's optional configuration
        /// and target default to Debug and Build.
        /// </summary>
        const string Usage = "usage: IdeHost toolchains | new <folder> <name> <device> | device <cproj> <device> | upgrade <cproj> | configure <cproj> | build <cproj> [Debug|Release] [Build|Rebuild|Clean|Compile <files>]";

        public static Host Start()
        {
            // The plug-in must sit as ToolchainProvider.dll in this executable's folder.
            return new Host(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "ToolchainProvider.dll"));
        }

        public static CProject Open(Host host, string cproj, string configuration)
        {
            var project = new CProject(cproj);
            // Replaces the Dte's active project, so ProjectUtils calls made after this see this
            // project and configuration.
            host.Dte.ActiveProject = new DteProject(project, configuration);
            return project;
        }

        public static void Toolchains(Host host)
        {
            foreach (IToolchainFactory factory in host.Factories)
            {
                foreach (string name in factory.GetCreatableToolchainNames())
                {
                    // The toolchain comes from the first factory in Host.Factories that supports
                    // the name, which may not be the factory being iterated here; the flavour is
                    // always Native.
                    ICCompilerToolchain toolchain = host.GetCCompilerToolchain(name, "Native");
                    Console.WriteLine("{0} (supported: {1})", name, factory.Supported(name));
                    Console.WriteLine("  {0}, {1}, {2}, {3}", toolchain.Info.DisplayName, toolchain.Info.Name, toolchain.Info.Platform, toolchain.Info.Language);
                    Console.WriteLine("  version {0}, compiler version {1}", toolchain.Version, toolchain.GetToolVersion("Compiler"));
                    Console.WriteLine("  compiler {0}, linker {1}, assembler {2}, archiver {3}", toolchain.Compiler.FullPath, toolchain.Linker.FullPath, toolchain.Assembler.FullPath, toolchain.Archiver.FullPath);
                }
            }
        }

        public static CProject New(Host host, string folder, string name, string device)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "main.c"), "void main(void)\n{\n    while (1)\n    {\n    }\n}\n");
            CProject project = CProject.Create(folder, name, device, "main.c");
            // The active project is set before the listeners run, so a listener that calls
            // GetActiveProject sees the new project with the Debug configuration.
            host.Dte.ActiveProject = new DteProject(project, "Debug");
            foreach (ATProjectListener listener in host.Listeners)
                listener.OnProjectCreated(new ProjectCreatedEventArgs { ProjectHandle = project });
            return project;
        }

        // Builds in this process, as the IDE does, and gives the toolchain's solution view.
        public static bool Build(Host host, string cproj, string configuration, string target, string files, ILogger logger, out INavigationViewInformation view)
        {
            CProject project = Open(host, cproj, configuration);
            var engine = new Engine();
            // Loggers are unregistered after the build, before the view is made, so each call
            // leaves the engine without loggers.
            engine.RegisterLogger(logger);
            var build = new Microsoft.Build.BuildEngine.Project(engine);
            build.Load(Path.GetFullPath(cproj));
            build.GlobalProperties.SetProperty("Configuration", configuration);
            if (files != null)
                build.GlobalProperties.SetProperty("SelectedFiles", files);
            bool result = build.Build(target);
            engine.UnregisterAllLoggers();
            // The view reads the output folder <project folder>\<configuration> for the executable
            // <Name>.cof.
            view = host.GetCCompilerToolchain(project.ToolchainName, project.GetProperty("ToolchainFlavour"))
                .GetNavigationViewInformationProvider(Path.Combine(project.ProjectFolder, configuration), "Executable", project.Name + ".cof");
            return result;
        }

        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            // For example, "new dir name" has 3 arguments against the 4 needed and prints the
            // usage. An unknown command with 2 or more arguments passes this check and reaches the
            // default case, which also returns 2.
            int needed = command == "toolchains" ? 1 : command == "new" ? 4 : command == "device" ? 3 : 2;
            if (args.Length < needed)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            // The plug-in is loaded only after the argument count passes.
            Host host = Start();
            CProject project;
            switch (command)
            {
                case "toolchains":
                    Toolchains(host);
                    return 0;
                case "new":
                    project = New(host, args[1], args[2], args[3]);
                    Console.WriteLine("{0}: Debug {1}, Release {2}", project.Name, project.GetProperty("ToolchainSettings", "Debug"), project.GetProperty("ToolchainSettings", "Release"));
                    return 0;
                case "device":
                    project = Open(host, args[1], "Debug");
                    // The device is written to the common group and saved before the listeners are
                    // told about the change.
                    project.SetProperty("avrdevice", args[2], null);
                    foreach (ATProjectListener listener in host.Listeners)
                        listener.OnDeviceChanged(new DeviceChangedEventArgs { ProjectHandle = project });
                    return 0;
                case "upgrade":
                    project = Open(host, args[1], "Debug");
                    foreach (ATProjectListener listener in host.Listeners)
                        listener.OnBeforeProjectUpgrade(new ProjectUpgradeEventArgs { Project = project });
                    // Read after the listeners ran, so any ToolchainName a listener wrote through
                    // the handle shows here.
                    Console.WriteLine("ToolchainName: " + project.ToolchainName);
                    return 0;
                case "configure":
                    Open(host, args[1], "Debug");
                    // The compiler's output is written as it is, with no newline added.
                    Console.Write(CVUtils.ProjectUtils.ConfigureCVProject());
                    return 0;
                case "build":
                    INavigationViewInformation view;
                    string target = args.Length > 3 ? args[3] : "Build";
                    // For example, "build p.cproj Release Compile a.c b.c" sets SelectedFiles to
                    // "a.c;b.c", and "Compile" with no files gives an empty string.
                    bool built = Build(host, args[1], args.Length > 2 ? args[2] : "Debug", target, target == "Compile" ? string.Join(";", args, 4, args.Length - 4) : null,
                        new ConsoleLogger(LoggerVerbosity.Normal), out view);
                    foreach (OutputNavigationViewData output in view.GetOutputFiles())
                        Console.WriteLine("output: " + output.AbsolutePath);
                    foreach (DependenciesNavigationViewData dependency in view.GetExternalDependencyFiles())
                        Console.WriteLine("dependency: " + dependency.AbsolutePath);
                    Console.WriteLine("Close the call tree window to end.");
                    // Pumps Windows Forms messages so the call tree window stays responsive; when
                    // no form was opened, the loop ends at once.
                    while (Application.OpenForms.Count > 0)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    // Exit code 0 means the build succeeded, 1 means it failed, and 2 means a
                    // usage error.
                    return built ? 0 : 1;
                default:
                    Console.WriteLine(Usage);
                    return 2;
            }
        }
    }
}
