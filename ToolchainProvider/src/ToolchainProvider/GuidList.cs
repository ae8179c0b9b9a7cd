using System;

namespace ToolchainProvider
{
    /// <summary>
    /// Contains identifier constants for use in custom toolchain packages.
    /// </summary>
    static class GuidList
    {
        /// <summary>
        /// A unique identifier for the custom toolchain package.
        /// </summary>
        public const string guidAvrStudioToolchainExtensionPackageString = "44caabd0-f67b-46b7-af4d-6b9f9b080f98";
        /// <summary>
        /// A unique identifier for the custom toolchain package's command-set.
        /// </summary>
        public const string guidAvrStudioToolchainExtensionPackageCmdSetString = "9d27c4ef-7889-44d4-aa6f-7a8d03515a0c";
        /// <summary>
        /// Unique identifier for a menu command in the Debug menu to start debug session.
        /// </summary>
        public const string guidATStartDebug = "{99AECED6-12F2-43A5-926F-A5FAE70D058D}";
        /// <summary>
        /// Comand ID for menu command in the Debug menu to start debug session.
        /// </summary>
        public const int cmdidATStartDebug = 0x0130;

        /// <summary>
        /// A specific instance of the custom toolchain package's command-set.
        /// </summary>
        public static readonly Guid guidAvrStudioToolchainExtensionPackageCmdSet = new Guid(guidAvrStudioToolchainExtensionPackageCmdSetString);
    };
}
