/*
 * Implements the host's C compiler toolchain interface, reporting the toolchain's identity,
 * version, tool locations, project options and build helpers. The identity, version and tool
 * version all come from the same configured version value. Each tool property builds a new paths
 * provider from the configured executable path and returns one of its tool descriptions. The
 * default flags, default source content and memory usage methods each return a new empty
 * dictionary. Setup stores the package, but no other member here reads it.
 */
using System;
using System.Collections.Generic;
using Atmel.Studio.Extensibility.Toolchain;
using ToolchainProvider.Toolchain.C;
using Toolchain.Provider.CLanguage;
using Microsoft.VisualStudio.Shell;

namespace ToolchainProvider
{
    /// <summary>
    /// Provider that registers the CodeVisionAVR C compiler toolchain and supplies
    /// its tool information, project toolchain options and options control provider.
    /// </summary>
    public class CCompilerToolchain : ICCompilerToolchain
    {
        /// <summary>
        /// Assigned only by Setup and never read in this class, so it stays null until Setup runs.
        /// </summary>
        private ToolchainPackage _toolchainPackage;

        public CCompilerToolchain()
        {
        }

        public ToolchainInfo Info
        {
            // A new identity object is built on every get. The version passed here matches Version
            // and GetToolVersion.
            get { return new ToolchainInfo("com.JalvaTor.CodeVisionAVR.C", CVAVRConfig.CVAVRVersion, Platform.Cross, Language.C, "CodeVisionAVR C Compiler"); }
        }

        public Version Version
        {
            get { return CVAVRConfig.CVAVRVersion; }
        }

        public CCompilerToolInformation Compiler
        {
            // The configured executable path is read on each access rather than cached. The same
            // pattern is used by the other four tool properties.
            get { return new CPathsProvider(CVAVRConfig.CVAVRExePath).CCompilerToolInformation; }
        }

        public LinkerToolInformation Linker
        {
            get { return new CPathsProvider(CVAVRConfig.CVAVRExePath).LinkerToolInformation; }
        }

        public AssemblerToolInformation Assembler
        {
            get { return new CPathsProvider(CVAVRConfig.CVAVRExePath).AssemblerToolInformation; }
        }

        public PreprocessingAssemblerToolInformation PreprocessingAssembler
        {
            get { return new CPathsProvider(CVAVRConfig.CVAVRExePath).PreprocessingAssemblerToolInformation; }
        }

        public ArchiverToolInformation Archiver
        {
            get { return new CPathsProvider(CVAVRConfig.CVAVRExePath).ArchiverToolInformation; }
        }

        /// <summary>
        /// deviceName is ignored, so the options depend only on the serialized settings string.
        /// </summary>
        public ProjectToolchainOptions CreateProjectToolchainOptions(string toolchainSettings, string deviceName)
        {
            // Get the toolchain in Options structure
            return CVProjectToolchainOptionsSerializer.GetProjectToolchainOptions(toolchainSettings);
        }

        public IToolchainOptionsControlProvider GetToolchainOptionsControlProvider()
        {
            return new CVToolchainOptionsControlProvider();
        }

        public INavigationViewInformation GetNavigationViewInformationProvider(string outputDirectory, string outputType, string outputFile)
        {
            return new CVNavigationViewInformation() { OutputDirectory = outputDirectory, OutputType = outputType, OutputFile = outputFile };
        }

        public IBuildInformation GetBuildInformationProvider()
        {
            return new CLanguageBuildInformation();
        }

        public IDictionary<string, string> GetDefaultToolchainFlags()
        {
            // A new empty dictionary is returned per call, so a caller that fills it does not
            // affect later calls.
            return new Dictionary<string, string>();
        }

        public IDeviceSupportInformation GetDeviceSupportInformationProvider()
        {
            return new CLanguageDeviceSupportInformation();
        }

        public Dictionary<BuildOutputArtifactType, string> GetDefaultSourceFileContent()
        {
            return new Dictionary<BuildOutputArtifactType, string>();
        }

        public string GetToolVersion(string toolName)
        {
            // toolName is ignored, so every tool reports the same toolchain version.
            return CVAVRConfig.CVAVRVersion.ToString();
        }


        public Dictionary<string, ulong> GetMemoryUsage(string outputFile)
        {
            return new Dictionary<string, ulong>();
        }

        public void Setup(ToolchainPackage package)
        {
            _toolchainPackage = package;
        }
    }
}
