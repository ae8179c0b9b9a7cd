// Stand-in for the IDE's services API (project listener, project handle, service provider): only
// what is called.
using System.Collections.Generic;
using Atmel.Studio.Extensibility.Toolchain;

namespace Atmel.Studio.Services
{
    public interface IProjectHandle
    {
        string Name { get; }
        string ProjectFolder { get; }
        string DeviceName { get; }
        string ToolchainName { get; }
        IEnumerable<string> GetFiles();
        string GetProperty(string name, string configuration = null);
        void SetProperty(string name, string value, string configuration);
    }

    public class DeviceChangedEventArgs
    {
        public IProjectHandle ProjectHandle { get; set; }
    }

    public class ProjectUpgradeEventArgs
    {
        public IProjectHandle Project { get; set; }
    }

    public class ProjectCreatedEventArgs
    {
        public IProjectHandle ProjectHandle { get; set; }
    }

    // The host calls each listener on these project events; the base handlers do nothing.
    public abstract class ATProjectListener
    {
        public virtual void OnDeviceChanged(DeviceChangedEventArgs args) { }
        public virtual void OnBeforeProjectUpgrade(ProjectUpgradeEventArgs args) { }
        public virtual void OnProjectCreated(ProjectCreatedEventArgs args) { }
    }

    public interface IToolchainService
    {
        ICCompilerToolchain GetCCompilerToolchain(string name, string flavour);
    }

    // What the host hands in: its toolchain service and its automation object (DTE).
    public static class ATServiceProvider
    {
        public static IToolchainService ToolchainService { get; set; }
        public static object DTE { get; set; }
    }
}
