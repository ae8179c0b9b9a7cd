using System.Xml;
using System.Xml.Linq;
using System.IO;
using Atmel.Studio.Extensibility.Toolchain;

namespace ToolchainProvider.Toolchain.C
{
    /// <summary>
    /// Converts CV toolchain options to and from a small XML document, &lt;CV&gt; with a single
    /// &lt;CVProjectPath&gt; child, whose text is the compiler's MiscellaneousSettings; the callers
    /// shown store the quoted .prj file name there.
    /// </summary>
    class CVProjectToolchainOptionsSerializer
    {
        public static string GetXML(CVProjectToolchainOptions toolchainOptions)
        {
            XElement root = new XElement("CV");
            // Null options or a null compiler yield an empty CVProjectPath element rather than an
            // error.
            string projectPath = (toolchainOptions != null) && (toolchainOptions.CCompiler != null) ? toolchainOptions.CCompiler.MiscellaneousSettings : string.Empty;
            XElement projectPathElement = new XElement("CVProjectPath", projectPath);
            root.Add(projectPathElement);
            return root.ToString();
        }

        public static CVProjectToolchainOptions GetProjectToolchainOptions(string xml)
        {
            var toolchainOptions = new CVProjectToolchainOptions();
            // Namespace handling is switched off and no XmlResolver is set, so no external
            // resources are fetched; malformed XML makes XElement.Load throw.
            using (var reader = new XmlTextReader(new StringReader(xml)) { Namespaces = false, XmlResolver = null })
            {
                var rootElement = XElement.Load(reader);
                if (rootElement != null)
                {
                    // compiler project path element
                    var projectPathElement = rootElement.Element("CVProjectPath");
                    // Without a CVProjectPath element the returned options keep their default
                    // MiscellaneousSettings.
                    if (projectPathElement != null)
                    {
                        toolchainOptions.CCompiler.MiscellaneousSettings = projectPathElement.Value;
                    }
                }
            }
            return toolchainOptions;
        }
    }
}
