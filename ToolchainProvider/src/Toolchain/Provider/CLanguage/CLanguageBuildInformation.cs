using System.Linq;
using System.Collections.Generic;
using Atmel.Studio.Extensibility.Toolchain;

namespace Toolchain.Provider.CLanguage
{
	/// <summary>
	/// Supplies the build log parser and reports no extra build steps.
	/// </summary>
	class CLanguageBuildInformation : IBuildInformation
	{
		private IBuildOutputLogParser parser;
		/// <summary>
		/// C language specific toolchain parser class object constructor.
		/// <summary>
		public CLanguageBuildInformation()
		{
			parser = new CLanguageBuildOutputParser();
		}

		/// <summary>
		/// Getter for toolchain specific build log parser object created in the constructor.
		/// <summary>
		public IBuildOutputLogParser GetBuildLogOutputParser()
		{
			return parser;
		}

        /// <summary>
        /// No custom build activities for this C compiler.
        /// <summary>
        public IEnumerable<BuildActivity> GetCustomBuildActivities(string toolchainSettings, string deviceName)
        {
            return Enumerable.Empty<BuildActivity>();
        }
    }
}
