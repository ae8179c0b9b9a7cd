using System;
using System.IO;
using Atmel.Studio.Services;
using Microsoft.Win32;
using ToolchainProvider;
using ToolchainProvider.Toolchain.C;

namespace CVUtils
{
    /// <summary>
    /// Finds the compiler and the active project, and tells whether a project uses this toolchain.
    /// </summary>
    public static class ProjectUtils
    {
        private const string CVToolchainName = "com.JalvaTor.CodeVisionAVR.C";

        /// <summary>
        /// The compiler's installer stores its tools folder under HKEY_CURRENT_USER\Software\CVAVR,
        /// value ToolsDir; the compiler is cvavr.exe in that folder.
        /// </summary>
        public static void InitCVToolsDir()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\CVAVR"))
            {
                string toolsDir = (key != null) ? key.GetValue("ToolsDir") as string : null;
                if (toolsDir != null)
                {
                    CVAVRConfig.CVAVRExePath = Path.Combine(toolsDir, "cvavr.exe");
                }
            }
        }

        /// <summary>
        /// Returns the first of the host's active solution projects, or null; onOff tells whether
        /// that project uses this toolchain.
        /// </summary>
        public static EnvDTE.Project GetActiveProject(ref bool onOff)
        {
            onOff = false;
            dynamic dte = ATServiceProvider.DTE;
            if (dte == null)
            {
                return null;
            }
            Array projects = dte.ActiveSolutionProjects as Array;
            if (projects == null || projects.Length == 0)
            {
                return null;
            }
            EnvDTE.Project project = projects.GetValue(0) as EnvDTE.Project;
            onOff = (project != null) && CVToolchainName.Equals(GetProjectProperty(project, "ToolchainName"));
            return project;
        }

        internal static string GetProjectProperty(EnvDTE.Project project, string name)
        {
            foreach (EnvDTE.Property property in project.Properties)
            {
                if (property.Name == name)
                {
                    return property.Value as string;
                }
            }
            return null;
        }

        public static bool IsCVAVRToolChain(IProjectHandle project)
        {
            return (project != null) && CVToolchainName.Equals(project.ToolchainName);
        }

        public static string GetCurrentBuildConfiguration()
        {
            bool onOff = false;
            EnvDTE.Project project = GetActiveProject(ref onOff);
            return (project != null) ? project.ConfigurationManager.ActiveConfiguration.ConfigurationName : null;
        }

        /// <summary>
        /// Runs the compiler on the active project's .prj file, in the project's folder, so that
        /// the compiler's own project settings open; returns what the compiler printed.
        /// </summary>
        public static string ConfigureCVProject()
        {
            bool onOff = false;
            EnvDTE.Project project = GetActiveProject(ref onOff);
            if (!onOff)
            {
                return "";
            }
            var options = CVProjectToolchainOptionsSerializer.GetProjectToolchainOptions(GetProjectProperty(project, "ToolchainSettings"));
            string prjFile = options.CCompiler.MiscellaneousSettings.Trim('"');
            return ProcessUtils.ExecuteCommand(CVAVRConfig.CVAVRExePath, "\"" + prjFile + "\"", GetProjectProperty(project, "FullPath"));
        }
    }
}
