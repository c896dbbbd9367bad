/*
 * Entry point for a host application. The host constructs it with an IHost, reads its identity
 * properties and asks for a control. At that point the Bootstrapper runs once and PrimaryView is
 * resolved from the container.
 */
using NLog;
using OCPlugin.Types;
using OCPlugin.Views;
using Pelco.Phoenix.PluginHostInterfaces;
using Prism.Ioc;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace OCPlugin {
	internal class Plugin : PluginBase {
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private Bootstrapper _bootstrapper = null;

		public override string Version => Utils.GetExecutingAssembly().GetName().Version.ToString();

		public override bool IsOverlay => false;

		public override string PluginID => "44DF6FED-EA32-440D-A71A-095F6777584C";

		/// <summary>
		/// Name and Description are read from the executing assembly's title and description
		/// attributes.
		/// </summary>
		public override string Name => Utils.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false)
				.OfType<AssemblyTitleAttribute>().FirstOrDefault().Title;

		public override string Description => Utils.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)
				.OfType<AssemblyDescriptionAttribute>().FirstOrDefault().Description;

		public Plugin(IHost host) {
			// Stored statically so other code, including Shutdown, can reach the host.
			Utils.PluginHost = host;
			_bootstrapper = new Bootstrapper();
		}

		private void RunBootstrapper() {
			if (!_bootstrapper.HasRun) {
				_bootstrapper.Run();
			}
		}

		public override string GetPluginKey() {
			return "PLUGIN_KEY_PLACEHOLDER";
		}

		public override FrameworkElement CreateControl() {
			Log.Debug("Starting");
			RunBootstrapper();
			// ContainerLocator.Container is only available after the bootstrapper has run, which
			// is why RunBootstrapper is called just above.
			return ContainerLocator.Container.Resolve<PrimaryView>();
		}

		public override void Shutdown() {
			Log.Debug("Stopping");
			Utils.PluginHost.RequestClose();
		}
	}
}
