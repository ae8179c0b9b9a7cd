// Stand-in for the IDE's toolchain API (Atmel.Studio.Extensibility.Toolchain): the solution view,
// build and device information types, with only the members that the plug-in and the example use.
using System.Collections.Generic;

namespace Atmel.Studio.Extensibility.Toolchain
{
    public class LabelsNavigationViewData { }

    public class OutputNavigationViewData
    {
        public string AbsolutePath { get; set; }
        public string File { get; set; }
    }

    public class DependenciesNavigationViewData
    {
        public string AbsolutePath { get; set; }
        public string File { get; set; }
        public FileType FileType { get; set; }
    }

    public interface INavigationViewInformation
    {
        IList<LabelsNavigationViewData> GetLabels();
        IList<OutputNavigationViewData> GetOutputFiles();
        IList<DependenciesNavigationViewData> GetExternalDependencyFiles();
    }

    public class BuildActivity { }

    public class BuildOutputLogMessage
    {
        public int LineNumber { get; set; }
        public int ColumnNumber { get; set; }
        public string FilePath { get; set; }
        public string LogMessageText { get; set; }
        public bool IsError { get; set; }
        public bool IsWarning { get; set; }
    }

    public interface IBuildOutputLogParser
    {
        bool IsLineRecognized(string text);
        BuildOutputLogMessage ParseLine(string text);
    }

    public interface IBuildInformation
    {
        IBuildOutputLogParser GetBuildLogOutputParser();
        IEnumerable<BuildActivity> GetCustomBuildActivities(string toolchainSettings, string deviceName);
    }

    public interface IDeviceSupportInformation
    {
        IEnumerable<string> GetAdditionalSourceFiles(string deviceName);
        IEnumerable<string> GetIncludeFileNames(string deviceName);
        IEnumerable<string> GetSupportedToolchainLibraries(string deviceName);
        string GetToolchainFriendlyDeviceName(string name);
        bool IsSupported(string deviceName);
    }
}

namespace Atmel.Studio.Library.Toolchain
{
    using System.Linq;
    using Atmel.Studio.Extensibility.Toolchain;

    /// <summary>
    /// Stand-in for the IDE's packages manager: holds the packages of one toolchain by flavour.
    /// </summary>
    public class AtmelToolchainPackagesManager : IToolchainPackagesManager
    {
        private readonly ToolchainPackage[] _packages;

        public AtmelToolchainPackagesManager(string toolchainName, ToolchainPackage[] packages)
        {
            _packages = packages;
        }

        public ToolchainPackage GetPackage(string flavour)
        {
            return _packages.FirstOrDefault(p => p.Flavour == flavour) ?? _packages.FirstOrDefault(p => p.IsDefault);
        }
    }
}
