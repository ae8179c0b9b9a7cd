// Stand-in for the IDE's toolchain API (Atmel.Studio.Extensibility.Toolchain): the host program
// cannot be had here, so this holds only the types and members that the plug-in and the example
// call.
using System;
using System.Collections.Generic;

namespace Atmel.Studio.Extensibility.Toolchain
{
    public enum Platform { Atmel, Cross }
    public enum Language { C, Cpp, Assembler }
    public enum FileType { CHeader }
    public enum BuildOutputArtifactType { CSource }

    [AttributeUsage(AttributeTargets.Class)]
    public class SupportedLanguagesAttribute : Attribute
    {
        public SupportedLanguagesAttribute(Language[] languages) { Languages = languages; }
        public Language[] Languages { get; private set; }
    }

    public interface IToolchain { }
    public interface ICppCompilerToolchain : IToolchain { }
    public interface IAssemblerToolchain : IToolchain { }

    public interface ICCompilerToolchain : IToolchain
    {
        ToolchainInfo Info { get; }
        Version Version { get; }
        CCompilerToolInformation Compiler { get; }
        LinkerToolInformation Linker { get; }
        AssemblerToolInformation Assembler { get; }
        PreprocessingAssemblerToolInformation PreprocessingAssembler { get; }
        ArchiverToolInformation Archiver { get; }
        ProjectToolchainOptions CreateProjectToolchainOptions(string toolchainSettings, string deviceName);
        IToolchainOptionsControlProvider GetToolchainOptionsControlProvider();
        INavigationViewInformation GetNavigationViewInformationProvider(string outputDirectory, string outputType, string outputFile);
        IBuildInformation GetBuildInformationProvider();
        IDeviceSupportInformation GetDeviceSupportInformationProvider();
        string GetToolVersion(string toolName);
        void Setup(ToolchainPackage package);
    }

    public interface IToolchainFactory
    {
        IToolchain Create(string name);
        IEnumerable<string> GetCreatableToolchainNames();
        IToolchainPackagesManager GetPackagesManager(string name);
        bool Supported(string name);
    }

    public interface IToolchainPackagesManager
    {
        ToolchainPackage GetPackage(string flavour);
    }

    public class ToolchainPackage
    {
        public ToolchainPackage(string flavour, string path, bool isDefault)
        {
            Flavour = flavour;
            Path = path;
            IsDefault = isDefault;
        }
        public string Flavour { get; private set; }
        public string Path { get; private set; }
        public bool IsDefault { get; private set; }
    }

    public class ToolchainInfo
    {
        public ToolchainInfo(string name, Version version, Platform platform, Language language, string displayName)
        {
            Name = name;
            Version = version;
            Platform = platform;
            Language = language;
            DisplayName = displayName;
        }
        public string Name { get; private set; }
        public Version Version { get; private set; }
        public Platform Platform { get; private set; }
        public Language Language { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class ToolInformation
    {
        public string FullPath { get; set; }
        public string Name { get; set; }
    }
    public class CCompilerToolInformation : ToolInformation { }
    public class LinkerToolInformation : ToolInformation { }
    public class AssemblerToolInformation : ToolInformation { }
    public class PreprocessingAssemblerToolInformation : ToolInformation { }
    public class ArchiverToolInformation : ToolInformation { }

    /// <summary>
    /// Builds tool information whose FullPath is the path given; the extensions and the other
    /// arguments describe the tool to the IDE and are not kept here.
    /// </summary>
    public abstract class ToolchainComponentFactory
    {
        static T Create<T>(string path, string name) where T : ToolInformation, new()
        {
            return new T { FullPath = path, Name = name };
        }
        protected CCompilerToolInformation CreateCCompilerInformation(string path, string[] inputExtensions, string outputExtension, string name)
        {
            return Create<CCompilerToolInformation>(path, name);
        }
        protected LinkerToolInformation CreateLinkerInformation(string path, string[] inputExtensions, string outputExtension, string name, string outputPrefix)
        {
            return Create<LinkerToolInformation>(path, name);
        }
        protected ArchiverToolInformation CreateArchiverInformation(string path, string[] inputExtensions, string outputExtension, string name, string outputPrefix)
        {
            return Create<ArchiverToolInformation>(path, name);
        }
        protected AssemblerToolInformation CreateAssemblerInformation(string path, string[] inputExtensions, string outputExtension, string name, string listExtension)
        {
            return Create<AssemblerToolInformation>(path, name);
        }
        protected PreprocessingAssemblerToolInformation CreatePreprocessingAssemblerInformation(string path, string[] inputExtensions, string outputExtension, string name)
        {
            return Create<PreprocessingAssemblerToolInformation>(path, name);
        }
    }

    public class CCompilerOptions
    {
        public string MiscellaneousSettings { get; set; }
        public virtual string CommandLine { get { return MiscellaneousSettings; } }
    }

    public class ProjectToolchainOptions
    {
        public virtual CCompilerOptions CCompiler { get; set; }
    }

    public interface IToolchainOptionsControlProvider
    {
        void Load(string projectToolchainOptionsString, IDictionary<string, string> replacements);
        string GetToolchainOptionsToSave();
        System.Windows.Controls.UserControl ToolchainOptionsControl { get; }
        event EventHandler<EventArgs> ToolchainPropertyChanged;
    }
}
