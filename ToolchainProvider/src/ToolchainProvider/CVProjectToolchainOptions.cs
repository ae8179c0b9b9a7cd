/*
 * Holds project toolchain options whose C compiler part is a CVCompilerOptions, and turns them
 * into the settings XML through CVProjectToolchainOptionsSerializer.
 */
using Atmel.Studio.Extensibility.Toolchain;
using ToolchainProvider.Toolchain.C;

namespace ToolchainProvider
{
    class CVProjectToolchainOptions : ProjectToolchainOptions
    {
        private CVCompilerOptions _compilerOptions;
        public CVProjectToolchainOptions()
        {
            _compilerOptions = new CVCompilerOptions();
        }

        public override CCompilerOptions CCompiler
        {
            get
            {
                return _compilerOptions;
            }
            set
            {
                // Assigning any other CCompilerOptions subtype makes the as cast yield null, so
                // the getter then returns null.
                _compilerOptions = value as CVCompilerOptions;
            }
        }

        public override string ToString()
        {
            // The XML carries only the compiler's MiscellaneousSettings, inside a CVProjectPath
            // element.
            return CVProjectToolchainOptionsSerializer.GetXML(this);
        }
    }
}
