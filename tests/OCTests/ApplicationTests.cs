/*
 * Drives the configurator's wizard through a throwaway Prism container in which the test class
 * itself is the region manager, so each RequestNavigate lands in _navigations. It also checks how
 * checking a camera in the counter tree spreads to its counters. The wizard test swaps the global
 * ContainerLocator container for its own Unity one before it builds BottomViewModel, and it puts
 * the previous container back in finally so other tests keep theirs. Events go through the single
 * EventAggregator registered in that container.
 */
using System;
using System.Collections.Generic;
using OCApplication.Dialogs.Types;
using OCApplication.Events;
using OCApplication.Events.Types;
using OCApplication.ViewModels;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Unity;
using Xunit;

namespace OCTests
{
    // The configurator's classes that load without WPF: its wizard (BottomViewModel, here with a recording region
    // manager) and the counter tree of the in/out counter dialog.
    public class ApplicationTests : IRegionManager
    {
        /// <summary>
        /// Navigations in the order they were requested; the wizard test reads index 0 as the first
        /// and index 1 as the second.
        /// </summary>
        private readonly List<(string View, NavigationParameters Parameters)> _navigations = new List<(string, NavigationParameters)>();

        /// <summary>
        /// Registrations are ignored and the same manager is returned, so only navigations leave a
        /// trace.
        /// </summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType) => this;

        /// <summary>
        /// Recorded as "region/view", for example "MainRegion/ConfigView", with the parameters kept
        /// unchanged for later lookup.
        /// </summary>
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters) =>
            _navigations.Add((regionName + "/" + source, navigationParameters));

        [Fact]
        public void LoginContinuesToConfigWithItsVideoXpertAndSwitchVxReturnsToLogin()
        {
            var previous = ContainerLocator.Container;
            var container = new UnityContainerExtension(new UnityContainer());
            ContainerLocator.SetContainerExtension(container);
            // A singleton, so every Resolve of IEventAggregator in this container, the test's own
            // included, gives the one aggregator that the events below are published on.
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterInstance<IRegionManager>(this);
            try
            {
                var wizard = new BottomViewModel();
                var events = container.Resolve<IEventAggregator>();
                // No VideoXpert has been offered yet, so the primary command starts disabled.
                Assert.False(wizard.PrimaryCmd.CanExecute());

                var vx = new VideoXpertItem {Host = "localhost"};
                // Publishing true with vx enables the command, and vx is the object expected back
                // in the navigation parameters under the key nameof(WizardEventArgs).
                events.GetEvent<CanPrimaryEvent>().Publish(new WizardEventArgs(true, vx));
                wizard.PrimaryCmd.Execute();
                Assert.Equal("MainRegion/ConfigView", _navigations[0].View);
                Assert.True(_navigations[0].Parameters.TryGetValue(nameof(WizardEventArgs), out WizardEventArgs args) && args.Data == vx);
                // Once it has navigated to ConfigView, the command is disabled again.
                Assert.False(wizard.PrimaryCmd.CanExecute());

                // A LoginEvent carrying false must send the wizard back to LoginView and to its
                // first screen.
                events.GetEvent<LoginEvent>().Publish(new LoginEventArgs(false));
                Assert.Equal("MainRegion/LoginView", _navigations[1].View);
                Assert.True(wizard.FirstScreen);
            }
            finally
            {
                ContainerLocator.SetContainerExtension(previous);
            }
        }

        [Fact]
        public void CheckingACameraChecksOnlyItsAvailableCounters()
        {
            // The second argument separates the counter that may be checked ("free") from the one
            // that may not ("taken"). Checking the camera checks only the first.
            var free = new TreeItem("free", true, null);
            var taken = new TreeItem("taken", false, null);
            new TreeItem("camera", true, null) {Children = {free, taken}}.IsChecked = true;
            Assert.True(free.IsChecked);
            Assert.False(taken.IsChecked);
        }
    }
}
