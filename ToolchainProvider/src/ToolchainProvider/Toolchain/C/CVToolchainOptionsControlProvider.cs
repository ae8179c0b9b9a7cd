/*
 * Serves one ToolchainOptionsControl as the toolchain options page, passing the loaded settings
 * string into it and taking the string to save back out of it.
 */
using System;
using System.Collections.Generic;
using Atmel.Studio.Extensibility.Toolchain;

namespace ToolchainProvider.Toolchain.C
{
    class CVToolchainOptionsControlProvider : IToolchainOptionsControlProvider
    {
        /// <summary>
        /// Only the settings string is used; Replacements is ignored.
        /// </summary>
        public void Load(string projectToolchainOptionsString, IDictionary<string, string> Replacements)
        {
            optionsControl.Load(projectToolchainOptionsString);
        }

        public string GetToolchainOptionsToSave()
        {
            return optionsControl.SettingToSave();
        }

        public System.Windows.Controls.UserControl ToolchainOptionsControl
        {
            get { return optionsControl; }
        }
        public event EventHandler<System.EventArgs> ToolchainPropertyChanged;
        /// <summary>
        /// Created together with the provider, so the same control instance handles every load,
        /// save and display.
        /// </summary>
        private readonly ToolchainOptionsControl optionsControl = new ToolchainOptionsControl();
        
        public CVToolchainOptionsControlProvider()
        {
        }
    }
}
