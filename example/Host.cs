// Stand-in for the IDE, which cannot be had here: loads the plug-in with MEF and hands it a
// toolchain service, an automation object (DTE) and a project handle over a .cproj file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Atmel.Studio.Extensibility.Toolchain;
using Atmel.Studio.Services;

namespace IdeHost
{
    /// <summary>
    /// Loads the plug-in assembly, builds its exported factories and listeners with MEF, and puts
    /// itself and a Dte into ATServiceProvider, where ProjectUtils and the toolchain lookups read
    /// them. Build a Host before any plug-in code reads those static properties; a second Host
    /// replaces both values.
    /// </summary>
    public class Host : IToolchainService
    {
        public IList<IToolchainFactory> Factories { get; private set; }
        public IList<ATProjectListener> Listeners { get; private set; }

        public Host(string pluginPath)
        {
            Type[] types;
            try
            {
                // When some types cannot load, ReflectionTypeLoadException.Types holds null in
                // their places, and the catch below drops those nulls.
                types = Assembly.LoadFrom(pluginPath).GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The WPF options control cannot load under Mono; the other parts can.
                types = e.Types.Where(t => t != null).ToArray();
            }
            // Only types that carry an Export attribute themselves go into the catalog, because
            // inherit is false and base classes are not searched.
            var container = new CompositionContainer(new TypeCatalog(types.Where(t => t.IsDefined(typeof(ExportAttribute), false))));
            // Both lists are read once here, so factories and listeners are fixed for the Host's
            // lifetime.
            Factories = container.GetExportedValues<IToolchainFactory>().ToList();
            Listeners = container.GetExportedValues<ATProjectListener>().ToList();
            // As the IDE does on loading, the packages of every listed toolchain are registered.
            foreach (IToolchainFactory factory in Factories)
            {
                foreach (string name in factory.GetCreatableToolchainNames())
                    factory.GetPackagesManager(name);
            }
            // The Dte property initializer runs before this constructor body, so Dte is already
            // set when it is handed over here.
            ATServiceProvider.ToolchainService = this;
            ATServiceProvider.DTE = Dte;
        }

        public Dte Dte { get; } = new Dte();

        /// <summary>
        /// First throws when no factory supports the name, and the cast throws when the created
        /// toolchain is not a C compiler toolchain. Setup gets the package that the factory's
        /// packages manager returns for the flavour.
        /// </summary>
        public ICCompilerToolchain GetCCompilerToolchain(string name, string flavour)
        {
            IToolchainFactory factory = Factories.First(f => f.Supported(name));
            var toolchain = (ICCompilerToolchain)factory.Create(name);
            toolchain.Setup(factory.GetPackagesManager(name).GetPackage(flavour));
            return toolchain;
        }
    }

    public class Dte
    {
        public DteProject ActiveProject { get; set; }

        /// <summary>
        /// ProjectUtils.GetActiveProject casts this value to Array and takes element 0. An empty
        /// array therefore makes it return null, just as it does when the host has no project open.
        /// </summary>
        public object ActiveSolutionProjects
        {
            get { return ActiveProject == null ? new object[0] : new object[] { ActiveProject }; }
        }
    }

    /// <summary>
    /// One object serves as project, configuration manager and configuration. So
    /// project.ConfigurationManager.ActiveConfiguration.ConfigurationName, as
    /// GetCurrentBuildConfiguration reads it, is the name given to the constructor.
    /// </summary>
    public class DteProject : EnvDTE.Project, EnvDTE.ConfigurationManager, EnvDTE.Configuration
    {
        private readonly CProject _project;

        public DteProject(CProject project, string configuration)
        {
            _project = project;
            ConfigurationName = configuration;
        }

        public string ConfigurationName { get; private set; }
        public EnvDTE.Configuration ActiveConfiguration { get { return this; } }
        public EnvDTE.ConfigurationManager ConfigurationManager { get { return this; } }

        public EnvDTE.Properties Properties
        {
            get
            {
                // A new list is built on each read, so values follow the current .cproj contents.
                // ToolchainSettings comes from the configuration's group or else the common group.
                // FullPath is the .cproj folder, which PrjFileUpdater joins with the .prj name.
                // ToolInstanceInfo is this object itself.
                return new DteProperties
                {
                    new DteProperty("ToolchainName", _project.ToolchainName),
                    new DteProperty("ToolchainSettings", _project.GetProperty("ToolchainSettings", ConfigurationName)),
                    new DteProperty("FullPath", _project.ProjectFolder),
                    new DteProperty("ToolInstanceInfo", this),
                };
            }
        }

        // The ToolInstanceInfo property: the project's programmer, from its avrtool,
        // InterfaceName, COMPort and IspClock settings.
        public string getToolType(object tool)
        {
            // The tool argument is not read, and avrtool comes only from the common PropertyGroup,
            // the one without a Condition.
            return _project.GetProperty("avrtool");
        }

        public object GetToolOptions(object tool)
        {
            var interfaceProperties = new Dictionary<string, object>();
            // IspClock is added only when it is present and non-empty, so a project without it
            // gives an empty InterfaceProperties dictionary.
            string clock = _project.GetSetting("IspClock");
            if (!string.IsNullOrEmpty(clock))
            {
                interfaceProperties["IspClock"] = clock;
            }
            // A missing COMPort becomes an empty string, while a missing InterfaceName stays null.
            return new Dictionary<string, object> { { "InterfaceName", _project.GetSetting("InterfaceName") }, { "COMPort", _project.GetSetting("COMPort") ?? "" }, { "InterfaceProperties", interfaceProperties } };
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerating this object yields exactly one item, itself.
            yield return this;
        }
    }

    public class DteProperties : List<EnvDTE.Property>, EnvDTE.Properties
    {
        IEnumerator EnvDTE.Properties.GetEnumerator()
        {
            // Forwards to the List enumerator, so a foreach over EnvDTE.Properties visits the
            // added properties in the order they were added.
            return ((IEnumerable)this).GetEnumerator();
        }
    }

    public class DteProperty : EnvDTE.Property
    {
        public DteProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }
        public string Name { get; private set; }
        public object Value { get; set; }
    }

    // A project handle over a .cproj (MSBuild) file; every change is saved at once.
    public class CProject : IProjectHandle
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/msbuild/2003";
        private readonly string _path;
        private readonly XDocument _document;

        public CProject(string path)
        {
            // The full path is kept so that saving and ProjectFolder do not depend on later
            // changes to the current directory.
            _path = Path.GetFullPath(path);
            _document = XDocument.Load(_path);
        }

        public string Name { get { return GetProperty("Name"); } }
        public string ProjectFolder { get { return Path.GetDirectoryName(_path); } }
        public string DeviceName { get { return GetProperty("avrdevice"); } }
        public string ToolchainName { get { return GetProperty("ToolchainName"); } }

        public IEnumerable<string> GetFiles()
        {
            // Gives the Include value of every Compile element at any depth, in document order; an
            // element without Include gives null.
            return _document.Descendants(Ns + "Compile").Select(e => (string)e.Attribute("Include"));
        }

        private XElement Group(string configuration)
        {
            // With a null configuration, the first root PropertyGroup without a Condition is used.
            // Otherwise the first group whose Condition contains the name in single quotes is
            // used: "Debug" matches " '$(Configuration)' == 'Debug' ", the form that SetProperty
            // writes.
            return _document.Root.Elements(Ns + "PropertyGroup").FirstOrDefault(g => configuration == null
                ? g.Attribute("Condition") == null
                : ((string)g.Attribute("Condition") ?? "").Contains("'" + configuration + "'"));
        }

        public string GetProperty(string name, string configuration = null)
        {
            // A property missing from the configuration's group comes from the common group.
            return (string)Group(configuration)?.Element(Ns + name) ?? (configuration != null ? GetProperty(name) : null);
        }

        // A tool setting anywhere in the project file.
        public string GetSetting(string name)
        {
            // Matches the first element of that name anywhere in the file, including inside
            // configuration groups; null when there is none.
            return (string)_document.Descendants(Ns + name).FirstOrDefault();
        }

        public void SetProperty(string name, string value, string configuration)
        {
            XElement group = Group(configuration);
            if (group == null)
            {
                // A missing group is appended with a Condition in the form that Group matches, so
                // later reads of that configuration find it.
                group = new XElement(Ns + "PropertyGroup", new XAttribute("Condition", " '$(Configuration)' == '" + configuration + "' "));
                _document.Root.Add(group);
            }
            // SetElementValue replaces or adds the element, and a null value removes it. The whole
            // file is then saved on every call.
            group.SetElementValue(Ns + name, value);
            _document.Save(_path);
        }

        // A new project of this toolchain with one C file, importing the build targets.
        public static CProject Create(string folder, string name, string device, string file)
        {
            string path = Path.Combine(folder, name + ".cproj");
            Directory.CreateDirectory(folder);
            // Only the common PropertyGroup is written, so every configuration lookup falls back
            // to it until a configuration group is added. ToolchainName matches the constant in
            // ProjectUtils, so GetActiveProject reports onOff true for such a project. The
            // imported targets file is expected next to the assembly that holds CProject.
            new XDocument(new XElement(Ns + "Project", new XAttribute("ToolsVersion", "4.0"), new XAttribute("DefaultTargets", "Build"),
                new XElement(Ns + "PropertyGroup",
                    new XElement(Ns + "Name", name),
                    new XElement(Ns + "ToolchainName", "com.JalvaTor.CodeVisionAVR.C"),
                    new XElement(Ns + "ToolchainFlavour", "Native"),
                    new XElement(Ns + "Language", "C"),
                    new XElement(Ns + "avrdevice", device)),
                new XElement(Ns + "ItemGroup", new XElement(Ns + "Compile", new XAttribute("Include", file))),
                new XElement(Ns + "Import", new XAttribute("Project", Path.Combine(Path.GetDirectoryName(typeof(CProject).Assembly.Location), "CVBuildTargets.targets"))))).Save(path);
            return new CProject(path);
        }
    }
}
