/*
 * Compiler options whose command line is exactly the MiscellaneousSettings string, with no other
 * option adding to it.
 */
using Atmel.Studio.Extensibility.Toolchain;

namespace ToolchainProvider.Toolchain.C
{
    class CVCompilerOptions : CCompilerOptions
    {
        public string WorkingDir { get; set; }

        public override string CommandLine
        {
            get { return this.MiscellaneousSettings; }
        }
    }
}
