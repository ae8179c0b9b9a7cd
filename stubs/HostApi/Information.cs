// Stand-in for the IDE's toolchain API (solution view, build, device and packages types): only
// what is called.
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

    // Implemented by the plug-in; nothing here calls their members.
    public interface IBuildOutputLogParser { }

    public interface IBuildInformation { }

    public interface IDeviceSupportInformation { }
}

namespace Atmel.Studio.Library.Toolchain
{
    using System.Linq;
    using Atmel.Studio.Extensibility.Toolchain;

    // Holds the packages of one toolchain by flavour.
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
