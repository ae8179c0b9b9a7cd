/*
 * Supplies the Solution Explorer views for the CodeVisionAVR project: an empty labels list, the
 * build output files found in the folders named by CVAVRConfig, and the header dependencies read
 * from the compiler's ini-style .prj file through GetPrivateProfileString. Each list is rebuilt on
 * every call, and files that do not exist on disk are left out. Reading dependencies also
 * refreshes the function call tree and temporarily makes the project folder the current directory,
 * so that the relative header paths in the .prj file resolve against it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Atmel.Studio.Extensibility.Toolchain;
using System.IO;

using System.Runtime.InteropServices;
using CVMenus;


namespace ToolchainProvider.Toolchain.C
{
    public class CVNavigationViewInformation : INavigationViewInformation
    {
        // Import API used to read from a .prj file (ini style)
        [DllImport("kernel32")] 
        private static extern UInt32 GetPrivateProfileString(String section,
         String key, String lpDefault, System.Text.StringBuilder lpReturnedString,
         UInt32 nSize, String filePath);
        
        /// <summary>
        /// Only checked to be non-empty and to exist; the output files themselves are looked up in
        /// the CVAVRConfig.List and CVAVRConfig.Bin folders.
        /// </summary>
        public string OutputDirectory
        {
            get;
            set;
        }

        public string OutputType
        {
            get;
            set;
        }

        public string OutputFile
        {
            get;
            set;
        }

        #region INavigationViewInformation Members

        public System.Collections.Generic.IList<LabelsNavigationViewData> GetLabels()
        {
            return new System.Collections.Generic.List<LabelsNavigationViewData>();
        }

        /// <summary>
        /// Joins folder and name with a backslash and adds an entry only when that file exists, so
        /// missing outputs are silently skipped.
        /// </summary>
        private void AddOutputFile(string fileName, string fileDir, ref System.Collections.Generic.List<OutputNavigationViewData> returnList)
        {
            string sourceFilePath = fileDir + "\\" + fileName;
            if (File.Exists(sourceFilePath))
            {
                OutputNavigationViewData outputData = new OutputNavigationViewData();
                outputData.AbsolutePath = sourceFilePath;
                outputData.File = fileName;
                returnList.Add(outputData);
            }
        }

        public System.Collections.Generic.IList<OutputNavigationViewData> GetOutputFiles()
        {
            var returnList = new System.Collections.Generic.List<OutputNavigationViewData>();
            // When CVAVRConfig.ClearOutputFiles is set, the list stays empty.
            if (!CVAVRConfig.ClearOutputFiles)
            {
                if (!string.IsNullOrEmpty(OutputDirectory))
                {
                    if (System.IO.Directory.Exists(OutputDirectory))
                    {
                        // Only the base name of OutputFile is kept; for example "blinky.cof"
                        // becomes "blinky.asm", and the next lines derive "blinky.lst",
                        // "blinky.map", "blinky.hex", "blinky.rom" and "blinky.eep" from it.
                        string outputFile = Path.ChangeExtension(OutputFile, ".asm");
                        // Listing files (.asm, .lst, .map) come from the List folder, and image
                        // files (.hex, .rom, .eep) from the Bin folder.
                        AddOutputFile(outputFile, CVAVRConfig.List, ref returnList);
                        AddOutputFile(Path.ChangeExtension(outputFile, ".lst"), CVAVRConfig.List, ref returnList);
                        AddOutputFile(Path.ChangeExtension(outputFile, ".map"), CVAVRConfig.List, ref returnList);
                        AddOutputFile(Path.ChangeExtension(outputFile, ".hex"), CVAVRConfig.Bin, ref returnList);
                        AddOutputFile(Path.ChangeExtension(outputFile, ".rom"), CVAVRConfig.Bin, ref returnList);
                        AddOutputFile(Path.ChangeExtension(outputFile, ".eep"), CVAVRConfig.Bin, ref returnList);
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Looks the file up in the project folder and lists it under the CHeader type, as the .prj
        /// headers are.
        /// </summary>
        private void AddAsmDependencyFile(string fileName, ref System.Collections.Generic.List<DependenciesNavigationViewData> returnList)
        {
            string sourceFilePath = CVAVRConfig.PrjDir + "\\" + fileName;
            if (File.Exists(sourceFilePath))
            {
                DependenciesNavigationViewData dependencyData = new DependenciesNavigationViewData();
                dependencyData.AbsolutePath = sourceFilePath;
                dependencyData.File = fileName;
                dependencyData.FileType = FileType.CHeader;
                returnList.Add(dependencyData);
            }
        }

        // Solution Explorer dependency list
        public System.Collections.Generic.IList<DependenciesNavigationViewData> GetExternalDependencyFiles()
        {
            // Runs before the ClearDependencyFiles check, so the call tree is refreshed even when
            // the dependency list is returned empty.
            FunctionCallTreeView.DisplayFunctionCallTree(true); // Update call graph every time the project is built.
            var returnList = new System.Collections.Generic.List<DependenciesNavigationViewData>();

            if (CVAVRConfig.ClearDependencyFiles)
            {
                return returnList;
            }

            // The buffer capacity matches the 260 passed as nSize, so a longer value is cut short.
            StringBuilder temp = new StringBuilder(260);
            int i, j, headersListSize, headerSectionSize;
            string currentDir = Directory.GetCurrentDirectory();
            // Relative header paths in the .prj file are resolved against the project folder from
            // here on; the previous directory is restored just before returning.
            Directory.SetCurrentDirectory(CVAVRConfig.PrjDir);
            headersListSize = 0;

            // The .prj layout read here is a [HeadersList] section whose Files key gives N, then
            // sections [Header1] to [HeaderN], each with Files=M and keys F1 to FM; a return of
            // zero means the key is missing or empty, which leaves the count at 0.
            if (GetPrivateProfileString("HeadersList","Files","0",temp,260, CVAVRConfig.PrjPath) != 0)
            {
                // The value must be a plain integer; for example "2" makes the loop read sections
                // Header1 and Header2.
                headersListSize = Convert.ToInt32(temp.ToString());
            }
            for (i = 1; i <= headersListSize; i++ )
            {
                string headerSection = "Header" + i.ToString();
                headerSectionSize = 0;
                if (GetPrivateProfileString(headerSection, "Files", "0", temp, 260, CVAVRConfig.PrjPath) != 0)
                {
                    headerSectionSize = Convert.ToInt32(temp.ToString());
                }
                
                for (j = 1; j <= headerSectionSize; j++)
                {
                    // The empty default makes a missing F key return 0, so that entry is skipped.
                    if (GetPrivateProfileString(headerSection, "F" + j.ToString(), "", temp, 260, CVAVRConfig.PrjPath) != 0)
                    {
                        if (!temp.ToString().Equals(""))
                        {
                            try
                            {
                                // GetFullPath and the File.Exists below both resolve a relative
                                // entry against the project folder set above.
                                string currentIncludePath = Path.GetFullPath(temp.ToString());
                                if (File.Exists(temp.ToString()))
                                {
                                    DependenciesNavigationViewData headerData = new DependenciesNavigationViewData();
                                    headerData.AbsolutePath = currentIncludePath;
                                    headerData.File = Path.GetFileName (temp.ToString());
                                    headerData.FileType = FileType.CHeader;
                                    // IndexOf uses the type's Equals to find a header that is
                                    // already listed before adding it.
                                    if (returnList.IndexOf(headerData) < 0)
                                    {
                                        returnList.Add(headerData);   // Add dependency file
                                    }
                                }
                            }
                            catch
                            {
                                // Catch paths that contain chracters like * and ?
                            }
                        }
                    }
                }
            }            

            // The startup and vector assembler files are only listed when the configuration flags
            // say they are in use and the files exist in the project folder.
            if (CVAVRConfig.UseExternalStartupASM)
            {
                AddAsmDependencyFile("startup.asm", ref returnList);       
            }
            if (CVAVRConfig.UseVectorsASM)
            {
                AddAsmDependencyFile("vectors.asm", ref returnList);       
            }
            Directory.SetCurrentDirectory(currentDir);
            return returnList;
        }
        #endregion
    }
}
