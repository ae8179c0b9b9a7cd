/*
 * Code-behind for the options page: it keeps the project's .prj file name between Load and
 * SettingToSave, and its button calls ProjectUtils.ConfigureCVProject.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Atmel.Studio.Extensibility.Toolchain;
using CVUtils;

namespace ToolchainProvider.Toolchain.C
{
    /// <summary>
    /// This interaction logic for ToolchainOptionsControl.xaml
    /// </summary>
    public partial class ToolchainOptionsControl : UserControl
    {       
        /// <summary>
        /// The project file name that this control instance loaded.
        /// </summary>
        string CVPrjFile;
        
        public ToolchainOptionsControl()
        {
            this.InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            ProjectUtils.ConfigureCVProject();
        }

        public void Load(string setting)
        {
            var toolchainOptions = CVProjectToolchainOptionsSerializer.GetProjectToolchainOptions(setting);
            // Quotes are trimmed before the directory is dropped; for example
            // "\"C:\\work\\blinky.prj\"" is stored as blinky.prj.
            CVPrjFile = Path.GetFileName(toolchainOptions.CCompiler.MiscellaneousSettings.Trim('"'));
        }

        public string SettingToSave()
        {
            var toolchainOptions = new CVProjectToolchainOptions();
            // The name is quoted again, so loading "\"blinky.prj\"" and then saving gives back the
            // same value; saving before any Load stores an empty quoted name, because a null field
            // concatenates as empty.
            toolchainOptions.CCompiler.MiscellaneousSettings = "\"" + CVPrjFile + "\"";
            return CVProjectToolchainOptionsSerializer.GetXML(toolchainOptions);
        }
    }
}
