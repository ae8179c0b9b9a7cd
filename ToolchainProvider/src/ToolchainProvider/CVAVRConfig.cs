using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ToolchainProvider
{
    /// <summary>
    /// The compiler's path and version, and the compiler project (.prj) in use: its path and the
    /// output folders and assembler flags of the configuration loaded last.
    /// </summary>
    public static class CVAVRConfig
    {
        // Import API used to read from a .prj file (ini style)
        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileString(string section, string key, string lpDefault, StringBuilder lpReturnedString, uint nSize, string filePath);

        public static string CVAVRExePath { get; set; }

        // The version stored in the compiler's executable.
        public static Version CVAVRVersion
        {
            get
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(CVAVRExePath);
                return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
        }

        public static string PrjPath { get; set; }
        public static string PrjDir { get; set; }

        // Full paths of the list and exe folders of the loaded configuration.
        public static string List { get; private set; }
        public static string Bin { get; private set; }

        public static bool UseExternalStartupASM { get; private set; }
        public static bool UseVectorsASM { get; private set; }

        // Nothing is listed in the solution view until a configuration has been loaded.
        public static bool ClearOutputFiles { get; private set; } = true;
        public static bool ClearDependencyFiles { get; private set; } = true;

        private static string ReadPrj(string section, string key)
        {
            StringBuilder value = new StringBuilder(260);
            GetPrivateProfileString(section, key, "", value, 260, PrjPath);
            return value.ToString();
        }

        /// <summary>
        /// Loads [Config0] (Debug) or [Config1] (Release) of the .prj file at PrjPath.
        /// </summary>
        public static void GetCVPrjConfig(int n)
        {
            string section = "Config" + n.ToString();
            List = Path.Combine(PrjDir, ReadPrj(section, "ListDir"));
            Bin = Path.Combine(PrjDir, ReadPrj(section, "ExeDir"));
            UseExternalStartupASM = ReadPrj(section, "UseExternalStartupASM") == "1";
            UseVectorsASM = ReadPrj(section, "UseVectorsASM") == "1";
            ClearOutputFiles = false;
            ClearDependencyFiles = false;
        }
    }
}
