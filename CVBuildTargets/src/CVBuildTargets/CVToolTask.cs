/*
 * Builds the command line for an external compiler run as an MSBuild tool task, and rewrites its
 * error and warning lines so the file location comes first. The ToolChain property resolves and
 * caches the IDE toolchain, which supplies both the executable path and the base options.
 * GetCommandLine then adds flags for clean, rebuild, single-file compile or plain build. For full
 * builds it also reads the active project configuration through EnvDTE and the programmer settings
 * through GetToolInfo. It appends matching flags and writes the chosen programmer settings back
 * into the project file at CVAVRConfig.PrjPath. During the run, each output line passes through
 * LogEventsFromTextOutput and ReformatMessage before the base class logs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

using ToolchainProvider;
using Microsoft.CSharp.RuntimeBinder;
using CVUtils;

namespace CVBuildTargets
{
    /// <summary>
    /// Holds the programmer settings that GetToolInfo collects; SetProgrammerOptions reads them to
    /// choose flags.
    /// </summary>
    class ToolInfo
    {
        public string ProgrammerName { get; set; }
        public string ProgrammerInterface { get; set; }
        public string ISPClock { get; set; }
        public string COMPort { get; set; }
    }
    public sealed class CVToolTask : ToolTask
    {
        /// <summary>
        /// These prefixes are matched at the start of each output line in LogEventsFromTextOutput,
        /// and their Length tells ReformatMessage where the location text begins.
        /// </summary>
        private const string ErrorMarker = "Error: ";
        private const string LinkerErrorMarker = "Linker error: ";        
        private const string LibraryErrorMarker = "Library error: ";
        private const string PackedLibraryErrorMarker = "Packed library error: ";

        private const string WarningMarker = "Warning: ";
        private const string LinkerWarningMarker = "Linker warning: ";

        /// <summary>
        /// "):" ends a plain location such as "SW.c(44):". The second separator ends a header
        /// location that is followed by its including file, and ": " ends that including file's
        /// path.
        /// </summary>
        private const string endFilePathSeparator1 = "):";
        private const string endFilePathSeparator2 = "), #included from: ";
        private const string endFilePathSeparator3 = ": ";

        /// <summary>
        /// Stays null until the ToolChain property first resolves it from ToolchainName and
        /// ToolchainFlavour.
        /// </summary>
        Atmel.Studio.Extensibility.Toolchain.ICCompilerToolchain _toolchain;


        /// <summary>
        /// Win32 profile functions that read and write section keys in the INI-format project file
        /// at CVAVRConfig.PrjPath.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileString(string section, string key, string lpDefault, StringBuilder lpReturnedString, uint nSize, string filePath);

        public string Device { get; set; }
        public string Configuration { get; set; }

        public string ToolchainSettings { get; set; }

        public string ToolchainName { get; set; }
        public string ToolchainFlavour { get; set; }

        /// <summary>
        /// Compared exactly with each tool entry's type in GetToolInfo, and matched by substring
        /// against programmer names in SetProgrammerOptions.
        /// </summary>
        public string AvrToolName { get; set; }

        /// <summary>
        /// GetCommandLine checks these in the order Clean, Rebuild, Compile, and the first true one
        /// wins. When none is set, a normal build is run.
        /// </summary>
        public bool Clean { set; get; }
        public bool Rebuild { set; get; }
        public bool Compile { set; get; }
        /// <summary>
        /// Appended as-is after " -s" for a single-file compile, so it must already be in the form
        /// the compiler accepts.
        /// </summary>
        public string SelectedFiles { set; get; }
        /// <summary>
        /// The item specs of these items go to PrjFileUpdater as the file list; when this is null,
        /// no list is passed.
        /// </summary>
        public ITaskItem[] ContentList { set; get; }

        public CVToolTask()
        {
            _toolchain = null;
        }

        private Atmel.Studio.Extensibility.Toolchain.ICCompilerToolchain ToolChain
        {
            get
            {
                // The toolchain is resolved once and cached. The engine asks for the tool path
                // before the command line, so GenerateFullPathToTool reads this property too.
                if (_toolchain == null)
                    _toolchain = Atmel.Studio.Services.ATServiceProvider.ToolchainService.GetCCompilerToolchain(ToolchainName, ToolchainFlavour);
                return _toolchain;
            }
        }

        /// <summary>
        /// The executable comes from the resolved toolchain's compiler entry, so both the launched
        /// process and ToolName depend on ToolchainName and ToolchainFlavour.
        /// </summary>
        protected sealed override string GenerateFullPathToTool()
        {
            return ToolChain.Compiler.FullPath;
        }

        protected sealed override string GenerateCommandLineCommands()
        {
            return GetCommandLine();
        }

        protected override string ToolName
        {
            get
            {
                return Path.GetFileName(GenerateFullPathToTool());
            }
        }

        /// <summary>
        /// Appends " -dbg" for a configuration named Debug and " -rel" for Release, compared
        /// case-insensitively. Any other name, or onOff left false by GetActiveProject, leaves the
        /// command line unchanged.
        /// </summary>
        private void SetActiveBuildConfigurationCmd(ref string commandLine)
        {
            bool onOff = false;
            EnvDTE.Project project = ProjectUtils.GetActiveProject(ref onOff);
            if (onOff == true)
            {
                string configName = project.ConfigurationManager.ActiveConfiguration.ConfigurationName;

                if (configName.Equals("Debug", StringComparison.OrdinalIgnoreCase))
                {
                    commandLine += " -dbg";
                    return;
                }
                if (configName.Equals("Release", StringComparison.OrdinalIgnoreCase))
                {
                    commandLine += " -rel";
                    return;
                }
            }
        }
        /// <summary>
        /// Acts only when the AfterMake/ProgrammChip key reads "1". The programmer name is matched
        /// by substring in a fixed order, and each match adds a -p flag and stores its
        /// ProgrammerType code (1 to 6) back in the file. An unmatched or empty name returns before
        /// any interface flags are added.
        /// </summary>
        private void SetProgrammerOptions(ref string commandLine)
        {
            const int strLength = 260;
            StringBuilder strBuild = new StringBuilder(strLength);

            // The default "0" is copied when the key or file is absent, so the call returns a
            // nonzero length then too; the real decision is the comparison with "1" below.
            if (GetPrivateProfileString("AfterMake", "ProgrammChip", "0", strBuild, strLength, CVAVRConfig.PrjPath) != 0)
            {
                if (String.Equals(strBuild.ToString(), "1"))
                {
                    var toolInfo = GetToolInfo();
                    if (toolInfo.ProgrammerName.Contains("stk500"))
                    {
                        // Only the STK500 branch passes and stores a COM port.
                        commandLine += " -p STK500" + " -com " + toolInfo.COMPort;
                        WritePrivateProfileString("AfterMake", "ProgrammerType", "1", CVAVRConfig.PrjPath);
                        WritePrivateProfileString("AfterMake", "ComPort", toolInfo.COMPort, CVAVRConfig.PrjPath);
                    }
                    else if (toolInfo.ProgrammerName.Contains("stk600"))
                    {
                        commandLine += " -p STK600";
                        WritePrivateProfileString("AfterMake", "ProgrammerType", "2", CVAVRConfig.PrjPath); 
                    }
                    else if (toolInfo.ProgrammerName.Contains("ispmk2"))
                    {
                        commandLine += " -p AVRISP2";
                        WritePrivateProfileString("AfterMake", "ProgrammerType", "3", CVAVRConfig.PrjPath);
                    }
                    else if (toolInfo.ProgrammerName.Contains("avrdragon"))
                    {
                        commandLine += " -p AVRDRAGON";
                        WritePrivateProfileString("AfterMake", "ProgrammerType", "4", CVAVRConfig.PrjPath); 
                    }
                    else if (toolInfo.ProgrammerName.Contains("jtagicemkii"))
                    {
                        commandLine += " -p JTAGICE2";
                        WritePrivateProfileString("AfterMake", "ProgrammerType", "5", CVAVRConfig.PrjPath); 
                    }
                    else if (toolInfo.ProgrammerName.Contains("jtagice3"))
                    {
                        commandLine += " -p JTAGICE3";
                        WritePrivateProfileString("AfterMake", "ProgrammerType", "6", CVAVRConfig.PrjPath);
                    }
                    else
                    {
                        return;
                    }

                    // ISP and PDI share one mode flag, and the clock goes both to the command line
                    // and to SCKFrequency. JTAGProgMode records 0 here or 1 for JTAG, and any
                    // other interface adds no -pi flag.
                    if (string.Equals(toolInfo.ProgrammerInterface, "ISP", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(toolInfo.ProgrammerInterface, "PDI", StringComparison.OrdinalIgnoreCase))
                    {
                        string strClock;
                        // When the tool options gave no IspClock, "-sck 125000" is passed and
                        // stored.
                        if (string.IsNullOrEmpty(toolInfo.ISPClock))
                        {
                            strClock = "125000"; // 125 kHz
                        }
                        else
                        {
                            strClock = toolInfo.ISPClock;
                        }

                        commandLine += " -pi ISP_PDI" + " -sck " + strClock;
                        WritePrivateProfileString("AfterMake", "JTAGProgMode", "0", CVAVRConfig.PrjPath);
                        WritePrivateProfileString("AfterMake", "SCKFrequency", strClock, CVAVRConfig.PrjPath);
                    }
                    else if (string.Equals(toolInfo.ProgrammerInterface, "JTAG", StringComparison.OrdinalIgnoreCase))
                    {
                        commandLine += " -pi JTAG";
                        WritePrivateProfileString("AfterMake", "JTAGProgMode", "1", CVAVRConfig.PrjPath);
                    }
                }
            }
        }

        /// <summary>
        /// Loads output directory settings through CVAVRConfig.GetCVPrjConfig, using index 0 for
        /// Debug and 1 for Release. It returns false without loading anything when there is no
        /// active project or the configuration has another name.
        /// </summary>
        private bool GetOutputDirectories()
        {
            bool onOff = false;
            EnvDTE.Project project = ProjectUtils.GetActiveProject(ref onOff);
            if (onOff == true)
            {
                string configName = project.ConfigurationManager.ActiveConfiguration.ConfigurationName;

                if (configName.Equals("Debug", StringComparison.OrdinalIgnoreCase))
                {
                    //get the build (output) directory for the Debug configuration
                    CVAVRConfig.GetCVPrjConfig(0);
                    return true;
                }

                if (configName.Equals("Release", StringComparison.OrdinalIgnoreCase))
                {
                    //get the build (output) directory for the Release configuration
                    CVAVRConfig.GetCVPrjConfig(1);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds toolchain options from ToolchainSettings and Device. If their
        /// MiscellaneousSettings text is empty, an error box is shown and an empty command line is
        /// returned. Otherwise that text seeds a PrjFileUpdater, which gets the content file list
        /// and output directories before CCompiler.CommandLine is taken as the real base and
        /// extended.
        /// </summary>
        private string GetCommandLine()
        {
            {
                var options = ToolChain.CreateProjectToolchainOptions(ToolchainSettings, Device);
                var commandLine = options.CCompiler.MiscellaneousSettings;
              
                if (String.IsNullOrEmpty(commandLine))
                {
                    System.Windows.Forms.MessageBox.Show("Not a CodeVisionAVR project.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return "";
                }
                else
                {
                    var fileUpdater = new PrjFileUpdater(commandLine);

                    if (this.ContentList != null)
                    {
                        fileUpdater.SetFileList(this.ContentList.Select(item => item.ItemSpec).ToList());
                    }
                    fileUpdater.SetOutputDirectories();

                    commandLine = options.CCompiler.CommandLine;

                    // Example: with Rebuild true in Debug, ProgrammChip set to "1" and an STK600
                    // on ISP with no clock, the result is base + " -ba -rw -dbg -p STK600 -pi
                    // ISP_PDI -sck 125000".
                    if (this.Clean)
                    {
                        commandLine += " -cl";
                    }
                    else if (this.Rebuild)
                    {
                        // After the build flags, the configuration flag, programmer options and
                        // output directories are applied in this order; a plain build repeats the
                        // same sequence with -b.
                        commandLine += " -ba" + " -rw";
                        SetActiveBuildConfigurationCmd(ref commandLine);
                        SetProgrammerOptions(ref commandLine);
                        GetOutputDirectories();
                    }
                    else if (this.Compile)
                    {
                        // A single-file compile adds no configuration or programmer flags and
                        // loads no output directories.
                        commandLine += " -s " + this.SelectedFiles;
                        // do not care about PRJ's file containt while single file compile
                    }
                    else
                    {
                        commandLine += " -b" + " -rw";
                        SetActiveBuildConfigurationCmd(ref commandLine);
                        SetProgrammerOptions(ref commandLine);
                        GetOutputDirectories();
                    }

                    return commandLine;
                }
            }
        }

        /*
         * message parts example, each starting with error marker:
            "Error: F:\Projects\CodeVision\Attiny2313\AVR_Attiny2313\SW.c(44): Undefined variable: d"
            "Error: F:\Projects\CodeVision\Attiny2313\AVR_Attiny2313\SW.c(44): Unexpected end of file encountered"
            "Error: F:\Projects\CodeVision\Attiny2313\AVR_Attiny2313\SW.c(6): #if expression invalid: Missing ')'"
            "Error: F:\Projects\CodeVision\Attiny2313\AVR_Attiny2313\sw1.h(8), #included from: F:\Projects\CodeVision\Attiny2313\AVR_Attiny2313\SW.c: Missing '('"
         */
        private string ReformatMessage(string singleLine, string errorMarker, bool noFilePath = false)
        {
            // Moves the location text in front of the marker. For "Error: SW.c(44): Undefined
            // variable: d", "):" is found after "(44". endFilePos then skips it and the following
            // space, the leftover is "SW.c(44): ", and the result is "SW.c(44): Error: Undefined
            // variable: d".
            string filePathInfo = "";
            int nextOffset = errorMarker.Length;
            // read until end of file info
            int endFilePos = singleLine.IndexOf(endFilePathSeparator1, nextOffset);
            if (endFilePos > 0)
            {
                endFilePos = endFilePos + endFilePathSeparator1.Length + 1;
            }
            else
            {
                // For "Error: sw1.h(8), #included from: SW.c: Missing '('" no "):" exists, so this
                // separator is found. ", #included from: SW.c" is cut out, leaving "Error:
                // sw1.h(8): Missing '('", and becomes " (#included from: SW.c)". The result is
                // "sw1.h(8): Error: Missing '(' (#included from: SW.c)".
                endFilePos = singleLine.IndexOf(endFilePathSeparator2, nextOffset);
                if (endFilePos > 0)
                {
                    int endInclude = singleLine.IndexOf(endFilePathSeparator3, endFilePos + endFilePathSeparator2.Length);
                    // If no ": " follows the including path, an empty string is returned in place
                    // of the line.
                    if (endInclude < 0)
                        return "";
                    // get include info, if available
                    filePathInfo = singleLine.Substring(endFilePos + 1, endInclude - endFilePos - 1);
                    // remove include info from message body to be added again in the end
                    singleLine = singleLine.Replace(filePathInfo, "");
                    // get cource file info
                    filePathInfo = filePathInfo.Replace(", ", " (") + ')';
                    // After the removal, the ")" at endFilePos is directly followed by ": ", so
                    // the same skip as in the first case lands on the message text.
                    endFilePos = endFilePos + endFilePathSeparator1.Length + 1;
                }
            }
            int leftoverSize = 0;
            int messageBegin;
            int messageEnd = singleLine.Length - 1;
            // A caller's noFilePath request is overridden whenever a location was found, so linker
            // lines that carry one are reordered too.
            if (noFilePath && endFilePos > 0)
                noFilePath = false;
            if (noFilePath)
            {
                messageBegin = nextOffset;
            }
            else
            {
                // Negative only when neither separator was found and endFilePos is -1.
                leftoverSize = endFilePos - nextOffset;
                if (leftoverSize >= 0)
                {
                    messageBegin = endFilePos;
                }
                else
                {
                    // this part with error marker is fully handled: the text after the marker
                    // is kept as it is
                    messageBegin = nextOffset;
                    noFilePath = true;
                }
            }

            // Goes negative when "):" ends the line, because endFilePos then points one past the
            // end.
            int messageLength = messageEnd - messageBegin + 1;
            if (messageLength < 0)
            {
                // single line part can be skipped as it is fully handled
                return "";
            }
            string messagePart = errorMarker + singleLine.Substring(messageBegin, messageLength);
            // if not a compiler info, then return single line part as is
            if (noFilePath)
            {
                return messagePart;
            }
            else
            {
                // recreate in proper manner so Error List (in AS6) will see the file path
                // store leftover of single line part
                return singleLine.Substring(nextOffset, leftoverSize) + messagePart + filePathInfo;
            }
        }

        /// <summary>
        /// Lines that start with none of the markers are logged unchanged. Markers are tested in a
        /// fixed order and only the first match is rewritten, and an empty result from
        /// ReformatMessage is still passed to the base class.
        /// </summary>
        protected override void LogEventsFromTextOutput(string singleLine, MessageImportance messageImportance)
        {
            string singleLineNew = singleLine;

            if (singleLine.StartsWith(ErrorMarker))
            {
                singleLineNew = ReformatMessage(singleLine, ErrorMarker);
            }
            else if (singleLine.StartsWith(LinkerErrorMarker))
            {
                // Linker errors are the only kind requested without a location, though
                // ReformatMessage still reorders them if one is present.
                singleLineNew = ReformatMessage(singleLine, LinkerErrorMarker, true);
            }
            else if (singleLine.StartsWith(LibraryErrorMarker))
            {
                singleLineNew = ReformatMessage(singleLine, LibraryErrorMarker);
            }
            else if (singleLine.StartsWith(PackedLibraryErrorMarker))
            {
                singleLineNew = ReformatMessage(singleLine, PackedLibraryErrorMarker);
            }
            else if (singleLine.StartsWith(WarningMarker))
            {
                singleLineNew = ReformatMessage(singleLine, WarningMarker);
            }
            else if (singleLine.StartsWith(LinkerWarningMarker))
            {
                singleLineNew = ReformatMessage(singleLine, LinkerWarningMarker);
            }

            base.LogEventsFromTextOutput(singleLineNew, messageImportance);
        }

        /// <summary>
        /// Starts every field as an empty string and fills them from the project's ToolInstanceInfo
        /// property when its tool type equals AvrToolName. Values are reached through dynamic calls
        /// on the property value. The loop stops at the first matching entry, and options missing
        /// from it leave their fields at the defaults.
        /// </summary>
        private ToolInfo GetToolInfo()
        {
            var retInfo = new ToolInfo { ProgrammerInterface = String.Empty, ProgrammerName = String.Empty, COMPort = String.Empty, ISPClock = String.Empty };
            // With no tool name, the empty result makes every programmer match in
            // SetProgrammerOptions fail, so no programmer flags are added.
            if (string.IsNullOrEmpty(AvrToolName))
            {
                return retInfo;
            }
            retInfo.ProgrammerName = AvrToolName;

            bool onOff = false;
            EnvDTE.Project project = ProjectUtils.GetActiveProject(ref onOff);
            // The message box is shown, but the result still carries the tool name, with
            // interface, port and clock empty.
            if ((null == project) || (false == onOff))
            {
                System.Windows.Forms.MessageBox.Show("Not a CodeVisionAVR project.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return retInfo;
            }

            foreach (EnvDTE.Property property in project.Properties)
            {
                if (property.Name == "ToolInstanceInfo" && property.Value != null)
                {
                    dynamic info = property.Value;
                    string toolTypeInfo = info.getToolType(null);
                    // Only the entry whose getToolType result equals AvrToolName exactly is read.
                    if (toolTypeInfo == retInfo.ProgrammerName)
                    {
                        dynamic toolInfo = info.GetToolOptions(null);
                        var toolInfoDict = toolInfo as Dictionary<string, Object>;
                        if (toolInfoDict == null)
                            break;
                        // Programmer Interface
                        Object objectInterfaceName;
                        if (toolInfoDict.TryGetValue("InterfaceName", out objectInterfaceName))
                        {
                            retInfo.ProgrammerInterface = objectInterfaceName as string;
                        }
                        // Programmer COM port
                        Object objectComPort;
                        if (toolInfoDict.TryGetValue("COMPort", out objectComPort))
                        {
                            retInfo.COMPort = objectComPort as string;
                        }
                        // Programmer Interface Clock
                        Object objectInterfacePropertiesDict;
                        // The ISP clock sits one level deeper, inside the InterfaceProperties
                        // dictionary.
                        if (!toolInfoDict.TryGetValue("InterfaceProperties", out objectInterfacePropertiesDict))
                            break;
                        var interfacePropertiesDict = objectInterfacePropertiesDict as Dictionary<string, Object>;
                        Object objectIspClock;
                        if (!interfacePropertiesDict.TryGetValue("IspClock", out objectIspClock))
                            break;
                        retInfo.ISPClock = objectIspClock as string;
                        break;
                    }
                }
            }

            return retInfo;
        }
    }
}
