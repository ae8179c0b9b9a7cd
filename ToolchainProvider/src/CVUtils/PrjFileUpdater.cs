using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ToolchainProvider;

namespace CVUtils
{
    /// <summary>
    /// Writes the file list and the output folders into the compiler's project (.prj) file.
    /// </summary>
    public class PrjFileUpdater
    {
        // Import API used to write to a .prj file (ini style)
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// prjFile is the name as the toolchain settings hold it, with or without quotes; it is
        /// found in the active project's folder and becomes CVAVRConfig.PrjPath.
        /// </summary>
        public PrjFileUpdater(string prjFile)
        {
            bool onOff = false;
            EnvDTE.Project project = ProjectUtils.GetActiveProject(ref onOff);
            string projectDir = (project != null) ? ProjectUtils.GetProjectProperty(project, "FullPath") : Directory.GetCurrentDirectory();
            CVAVRConfig.PrjPath = Path.Combine(projectDir, prjFile.Trim().Trim('"'));
            CVAVRConfig.PrjDir = Path.GetDirectoryName(CVAVRConfig.PrjPath);
        }

        /// <summary>
        /// Replaces [Files] with Files=N and F1..FN.
        /// </summary>
        public void SetFileList(List<string> files)
        {
            WritePrivateProfileString("Files", null, null, CVAVRConfig.PrjPath);
            WritePrivateProfileString("Files", "Files", files.Count.ToString(), CVAVRConfig.PrjPath);
            for (int i = 0; i < files.Count; i++)
            {
                WritePrivateProfileString("Files", "F" + (i + 1).ToString(), files[i], CVAVRConfig.PrjPath);
            }
        }

        /// <summary>
        /// [Config0] gets the Debug folders and [Config1] the Release folders.
        /// </summary>
        public void SetOutputDirectories()
        {
            string[] configurations = { "Debug", "Release" };
            for (int n = 0; n < configurations.Length; n++)
            {
                string section = "Config" + n.ToString();
                WritePrivateProfileString(section, "ExeDir", configurations[n] + "\\Exe", CVAVRConfig.PrjPath);
                WritePrivateProfileString(section, "ListDir", configurations[n] + "\\List", CVAVRConfig.PrjPath);
                WritePrivateProfileString(section, "ObjDir", configurations[n] + "\\Obj", CVAVRConfig.PrjPath);
            }
        }
    }
}
