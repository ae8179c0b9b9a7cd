using Atmel.Studio.Extensibility.Toolchain;

namespace ToolchainProvider
{
    /// <summary>
    /// Tool descriptions for the toolchain; only the compiler runs the real executable, while the
    /// others are given "echo".
    /// </summary>
    class CPathsProvider : ToolchainComponentFactory
    {
        private readonly string _flavouredToolchainPath;

        public CPathsProvider(string toolchainPath)
        {
            _flavouredToolchainPath = toolchainPath;
        }

        /// <summary>
        ///  Constructs a CCompilerToolInformation object to represent the C compiler tool on which the toolchain package is based upon.
        /// </summary>
        internal CCompilerToolInformation CCompilerToolInformation
        {
            get
            {
                return CreateCCompilerInformation(CVAVRConfig.CVAVRExePath, new[] { ".c" }, ".o",
                    "CodeVisionAVR C Compiler");
            }
        }

        /// <summary>
        /// Constructs a LinkerToolInformation object to represent the linker tool on which the toolchain package is based upon.
        /// </summary>
        internal LinkerToolInformation LinkerToolInformation
        {
            get
            {
                return CreateLinkerInformation("echo", new[] { ".o" }, ".cof",
                    "CodeVisionAVR  C Linker", "output file prefix");
            }
        }

        /// <summary>
        ///  Constructs an ArchiverToolInformation object to represent the archiver tool on which the toolchain package is based upon.
        /// </summary>
        internal ArchiverToolInformation ArchiverToolInformation
        {
            get
            {
                return CreateArchiverInformation("echo", new[] { ".o" }, ".a",
                    "CodeVisionAVR  C Archiver", "lib");
            }
        }

        /// <summary>
        ///  Constructs an AssemblerToolInformation object to represent the assembler tool on which the toolchain package is based upon.
        /// </summary>
        internal AssemblerToolInformation AssemblerToolInformation
        {
            get
            {
                return CreateAssemblerInformation("echo", new[] { ".asm" }, ".obj",
                    "CodeVisionAVR  Assembler", ".lst");
            }
        }

        /// <summary>
        ///  Constructs a PreprocessingAssemblerToolInformation object to represent a preprocessing assembler tool on which the custom extension is based upon.
        /// </summary>
        internal PreprocessingAssemblerToolInformation PreprocessingAssemblerToolInformation
        {
            get
            {
                return CreatePreprocessingAssemblerInformation("echo", new[] { ".asm" }, ".hex",
                    "CodeVisionAVR  Preprocessing Assembler");
            }
        }
    }
}
