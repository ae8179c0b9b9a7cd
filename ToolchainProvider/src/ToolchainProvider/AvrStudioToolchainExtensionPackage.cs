using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace ToolchainProvider
{
    /// <summary>
    ///  Represents the toolchain package which provides the custom compile/assemble/link command-set.
    /// </summary>
    /// <remarks>
    ///  The attribute PackageRegistration | TypeDescriptionProvider is used for providing a description to this
    ///  package. The description is displayed to the user during startup of the IDE. If the custom
    ///  package is a required package for this IDE to operate effectively, this is also indicated
    ///  to the user - so that it is clear to the user that the package is required and should not be removed.
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [Guid(GuidList.guidAvrStudioToolchainExtensionPackageString)]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]

    public sealed class AvrStudioToolchainExtensionPackage : Package
    {
        public AvrStudioToolchainExtensionPackage()
        {
        }

        /// <summary>
        /// No commands or services are set up beyond what the base Package does.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

    }
}
