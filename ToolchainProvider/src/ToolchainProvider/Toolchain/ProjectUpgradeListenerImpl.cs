/*
 * Hooks the CodeVisionAVR toolchain into project events and lets other toolchains fall through to
 * the base listener. Creating a project runs the compiler executable to build a .prj file from the
 * device and first source file, writes the file list into it, and stores the quoted .prj name as
 * ToolchainSettings for Debug and Release. A device change reads that name back from the current
 * configuration's settings and asks the compiler to retarget the .prj. Before an upgrade, the
 * listed toolchain names get the project language appended.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Atmel.Studio.Services;
using CVUtils;
using ToolchainProvider.Toolchain.C;

namespace ToolchainProvider.Toolchain
{
    /// <summary>
    /// Exported through MEF so the studio finds this listener by the ATProjectListener contract.
    /// </summary>
    [Export(typeof(ATProjectListener))]
    public class ProjectUpgradeListenerImpl : ATProjectListener
    {
        public override void OnDeviceChanged(DeviceChangedEventArgs args)
        {
            if (ProjectUtils.IsCVAVRToolChain(args.ProjectHandle))
            {
                IProjectHandle project = args.ProjectHandle;
                string settings = project.GetProperty("ToolchainSettings", ProjectUtils.GetCurrentBuildConfiguration());
                // The settings are searched as text, not parsed as XML; with
                // "<CV><CVProjectPath>\"blinky.prj\"</CVProjectPath></CV>" the tag is found at
                // index 4 and its text starts at 19.
                int start = settings.IndexOf("<CVProjectPath>");
                if (start >= 0)
                {
                    int end = settings.IndexOf("</CVProjectPath>");
                    if (end >= 0)
                    {
                        start += "<CVProjectPath>".Length;
                        // In the example this takes the 12 characters "\"blinky.prj\"", whose
                        // quotes are trimmed and put back before they are passed to the compiler
                        // with -d and the new device name.
                        string prjFile = settings.Substring(start, end - start);
                        // Let the compiler retarget its project to the new device
                        ProcessUtils.ExecuteCommand(CVAVRConfig.CVAVRExePath, "\"" + prjFile.Trim('"') + "\" -d " + project.DeviceName, project.ProjectFolder);
                        // If either tag is missing, nothing is run and the base handler is not
                        // called either.
                        return;
                    }
                }
            }
            else
            {
                base.OnDeviceChanged(args);
            }
        }

        /// <summary>
        /// Projects from these toolchains get the language appended to their toolchain name, for
        /// example "com.JalvaTor.CodeVisionAVR" with language C becomes
        /// "com.JalvaTor.CodeVisionAVR.C".
        /// </summary>
        public override void OnBeforeProjectUpgrade(ProjectUpgradeEventArgs args)
        {
            IProjectHandle project = args.Project;
            if (project != null && project.ToolchainName != null)
            {
                if (project.ToolchainName.Equals("com.Atmel.AVRGCC32") || project.ToolchainName.Equals("com.Atmel.AVRGCC") || project.ToolchainName.Equals("com.JalvaTor.CodeVisionAVR"))
                {
                    string language = project.GetProperty("Language");
                    string toolchainName = project.ToolchainName;
                    string newToolchainName = toolchainName + "." + language;
                    // A null configuration is passed, and a null Language property would leave the
                    // new name ending in a dot.
                    project.SetProperty("ToolchainName", newToolchainName, null);
                    return;
                }
            }
            base.OnBeforeProjectUpgrade(args);
        }

        public override void OnProjectCreated(ProjectCreatedEventArgs args)
        {
            IProjectHandle project = args.ProjectHandle;
            if (ProjectUtils.IsCVAVRToolChain(project))
            {
                // The name is quoted here, so paths with spaces stay one argument, and the same
                // quoted string is stored in the settings later.
                string prjFile = "\"" + project.Name + ".prj\"";
                PrjFileUpdater updater = new PrjFileUpdater(prjFile);
                List<string> files = new List<string>(project.GetFiles());
                int index = 0;
                // Iterates over a copy while the list is changed by index; a leading ".\\" is
                // removed, so ".\\main.c" becomes "main.c".
                foreach (string file in files.ToArray())
                {
                    if (file.IndexOf(".\\") == 0)
                    {
                        files[index] = files[index].Remove(0, 2);
                    }
                    index++;
                }

                // Create the compiler project for the new project
                string parameters = prjFile + " -n " + project.DeviceName + " \"" + files[0] + "\"";
                // The compiler creates the .prj in the project folder with -n and the device,
                // using files[0] as its first source, so the project needs at least one file; the
                // full list is written afterwards by the updater.
                ProcessUtils.ExecuteCommand(CVAVRConfig.CVAVRExePath, parameters, project.ProjectFolder);
                updater.SetFileList(files);

                CVProjectToolchainOptions options = new CVProjectToolchainOptions();
                options.CCompiler.MiscellaneousSettings = prjFile;
                string settings = CVProjectToolchainOptionsSerializer.GetXML(options);
                // The same settings go to both the Debug and the Release configuration.
                project.SetProperty("ToolchainSettings", settings, "Debug");
                project.SetProperty("ToolchainSettings", settings, "Release");
                return;
            }
            base.OnProjectCreated(args);
        }
    }
}
