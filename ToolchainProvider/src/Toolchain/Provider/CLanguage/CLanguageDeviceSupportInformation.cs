/*
 * Reports device support for the C toolchain in the most permissive way: any device name is
 * accepted, the friendly name is the input unchanged, and no extra source files, include files or
 * libraries are added for any device.
 */
using System.Collections.Generic;
using System.Linq;
using Atmel.Studio.Extensibility.Toolchain;
namespace Toolchain.Provider.CLanguage
{
	public class CLanguageDeviceSupportInformation : IDeviceSupportInformation
	{

		public IEnumerable<string> GetAdditionalSourceFiles(string deviceName)
		{
		    return Enumerable.Empty<string>();
		}

        public IEnumerable<string> GetIncludeFileNames(string deviceName)
		{
            return Enumerable.Empty<string>();
		}

        public IEnumerable<string> GetSupportedToolchainLibraries(string deviceName)
		{
            return Enumerable.Empty<string>();
		}

        public string GetToolchainFriendlyDeviceName(string name)
		{
		    return name;
		}

        public bool IsSupported(string deviceName)
		{
           // Returns true whatever the name is, including null or empty, so no device is rejected
           // here.
           return true;
		}
	}
}
