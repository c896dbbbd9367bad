// Stand-in for the VideoXpert client's plugin host interfaces (PDK): the base class a client plugin derives from,
// the host that loads it, and the host services a plugin asks for.
using System.Collections.Generic;
using System.Windows;

namespace Pelco.Phoenix.PluginHostInterfaces
{
    public abstract class PluginBase
    {
        public abstract string Version { get; }

        public abstract bool IsOverlay { get; }

        public abstract string PluginID { get; }

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract string GetPluginKey();

        public abstract FrameworkElement CreateControl();

        public abstract void Shutdown();
    }

    public interface IHost
    {
        T GetService<T>() where T : class;

        void RequestClose();
    }

    public interface IOCCHostOverlay
    {
    }

    public interface IOCCHostSerenity
    {
        string GetBaseURI();

        IEnumerable<SystemInfo> GetConnectedSystems();
    }

    public class SystemInfo
    {
        public string BaseURI { get; set; }
    }
}
