/*
 * Registers, through MEF, a toolchain factory for C on the Atmel platform that offers one
 * toolchain name, "com.JalvaTor.CodeVisionAVR.C". Every Create call returns a new C compiler
 * toolchain whatever name is asked for, and there is no C++ or assembler toolchain. The packages
 * manager is built from a single native package located at the compiler executable path.
 */
using System;
using System.ComponentModel.Composition;

using Atmel.Studio.Extensibility.Toolchain;

using Microsoft.Win32;


namespace ToolchainProvider
{
    [Export(typeof(IToolchainFactory))]
    [SupportedLanguagesAttribute(new Language[] { Language.C })]
    public class ToolchainProvider : IToolchainFactory
    {
        #region IToolchainFactory Members

        // The name is ignored, so callers should check Supported first.
        public IToolchain Create(string name)
        {
            return GetCCompilerToolchain();
        }

        public ICCompilerToolchain GetCCompilerToolchain()
        {
            return new CCompilerToolchain();
        }


        public ICppCompilerToolchain GetCppCompilerToolchain()
        {
            // Null here means no C++ toolchain is offered; GetAssemblerToolchain below does the
            // same for assembler.
            return null;
        }

        public IAssemblerToolchain GetAssemblerToolchain()
        {
            return null;
        }


        public Platform SupportedPlatform
        {
            get { return Platform.Atmel; }
        }

        #endregion

        #region IToolchain Members


        public System.Collections.Generic.IEnumerable<string> GetCreatableToolchainNames()
        {
            var toolchainNames = new System.Collections.Generic.List<string>();
            toolchainNames.Add("com.JalvaTor.CodeVisionAVR.C");
            return toolchainNames;
        }

        public IToolchainPackagesManager GetPackagesManager(string name)
        {
            // Called before CVAVRConfig.CVAVRExePath is read, so the package points at the tools
            // directory that this call sets up.
            CVUtils.ProjectUtils.InitCVToolsDir();
            var nativePackage = new Atmel.Studio.Extensibility.Toolchain.ToolchainPackage("Native", CVAVRConfig.CVAVRExePath, true);
            return new Atmel.Studio.Library.Toolchain.AtmelToolchainPackagesManager(name, new[] { nativePackage });
        }

        public IToolchainPackagesManager GetLabels()
        {
            return null;
        }


        public bool Supported(string name)
        {
            // An exact, case-sensitive match against the one name listed above; a null name
            // throws.
            return name.Equals("com.JalvaTor.CodeVisionAVR.C");
        }

        #endregion
    }
}
