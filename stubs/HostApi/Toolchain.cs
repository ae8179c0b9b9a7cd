// Stand-in for the IDE's toolchain API, which cannot be had here: only what is called.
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
        public SupportedLanguagesAttribute(Language[] languages) { }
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
        INavigationViewInformation GetNavigationViewInformationProvider(string outputDirectory, string outputType, string outputFile);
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
            IsDefault = isDefault;
        }
        public string Flavour { get; private set; }
        public bool IsDefault { get; private set; }
    }

    public class ToolchainInfo
    {
        public ToolchainInfo(string name, Version version, Platform platform, Language language, string displayName)
        {
            Name = name;
            Platform = platform;
            Language = language;
            DisplayName = displayName;
        }
        public string Name { get; private set; }
        public Platform Platform { get; private set; }
        public Language Language { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class ToolInformation
    {
        public string FullPath { get; set; }
    }
    public class CCompilerToolInformation : ToolInformation { }
    public class LinkerToolInformation : ToolInformation { }
    public class AssemblerToolInformation : ToolInformation { }
    public class PreprocessingAssemblerToolInformation : ToolInformation { }
    public class ArchiverToolInformation : ToolInformation { }

    // Builds tool information whose FullPath is the path given; the rest is not kept.
    public abstract class ToolchainComponentFactory
    {
        protected CCompilerToolInformation CreateCCompilerInformation(string path, string[] inputExtensions, string outputExtension, string name)
        {
            return new CCompilerToolInformation { FullPath = path };
        }
        protected LinkerToolInformation CreateLinkerInformation(string path, string[] inputExtensions, string outputExtension, string name, string outputPrefix)
        {
            return new LinkerToolInformation { FullPath = path };
        }
        protected ArchiverToolInformation CreateArchiverInformation(string path, string[] inputExtensions, string outputExtension, string name, string outputPrefix)
        {
            return new ArchiverToolInformation { FullPath = path };
        }
        protected AssemblerToolInformation CreateAssemblerInformation(string path, string[] inputExtensions, string outputExtension, string name, string listExtension)
        {
            return new AssemblerToolInformation { FullPath = path };
        }
        protected PreprocessingAssemblerToolInformation CreatePreprocessingAssemblerInformation(string path, string[] inputExtensions, string outputExtension, string name)
        {
            return new PreprocessingAssemblerToolInformation { FullPath = path };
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

    // The options page is WPF, which does not run here: nothing calls its members.
    public interface IToolchainOptionsControlProvider { }
}
