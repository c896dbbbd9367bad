// Stand-in for Prism.Wpf's regions (Prism.Regions): a region is a ContentControl named by the RegionName attached
// property; it joins the region manager set on it or an ancestor (else the container's) once loaded, shows the first
// view registered with it, and navigation shows a view by name, reusing one already there that accepts it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Unity;

namespace Prism.Regions
{
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationParameters : Dictionary<string, object>
    {
        public bool TryGetValue<T>(string key, out T value)
        {
            var found = base.TryGetValue(key, out var item) && item is T;
            value = found ? (T) item : default;
            return found;
        }
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters) => Parameters = parameters;

        public NavigationParameters Parameters { get; }
    }

    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        private class Region
        {
            public ContentControl Host;
            public readonly List<object> Views = new List<object>();
            public readonly Queue<Type> Pending = new Queue<Type>();
        }

        private readonly IUnityContainer _container;
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

        public RegionManager(IUnityContainer container) => _container = container;

        public static string GetRegionName(DependencyObject d) => (string) d.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject d, string value) => d.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject d) => (IRegionManager) d.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject d, IRegionManager value) => d.SetValue(RegionManagerProperty, value);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a ContentControl becomes a region host; other controls given a region name are
            // ignored, unlike Prism, which also adapts ItemsControl and Selector.
            if (d is ContentControl host)
                host.Loaded += (s, a) => ((RegionManager) (GetRegionManager(host) ?? ContainerLocator.Container.Resolve<IRegionManager>())).Attach(GetRegionName(host), host);
        }

        private Region Get(string name) => _regions.TryGetValue(name, out var region) ? region : _regions[name] = new Region();

        private void Attach(string name, ContentControl host)
        {
            var region = Get(name);
            region.Host = host;
            Fill(region);
        }

        private void Fill(Region region)
        {
            while (region.Host != null && region.Pending.Count > 0)
            {
                var view = _container.Resolve(region.Pending.Dequeue());
                region.Views.Add(view);
                if (region.Host.Content == null) region.Host.Content = view;
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            var region = Get(regionName);
            region.Pending.Enqueue(viewType);
            Fill(region);
            return this;
        }

        /// <summary>
        /// Navigation happens at once, with no callback, no confirmation step and no lifetime
        /// handling, and it needs the region's host to have loaded.
        /// </summary>
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            var region = Get(regionName);
            var context = new NavigationContext(navigationParameters ?? new NavigationParameters());
            var view = region.Views.FirstOrDefault(v => v.GetType().Name == source && Aware(v).All(a => a.IsNavigationTarget(context)));
            if (view == null) region.Views.Add(view = _container.Resolve<object>(source));
            foreach (var aware in Aware(region.Host.Content)) aware.OnNavigatedFrom(context);
            region.Host.Content = view;
            foreach (var aware in Aware(view)) aware.OnNavigatedTo(context);
        }

        private static IEnumerable<INavigationAware> Aware(object view) =>
            new[] {view, (view as FrameworkElement)?.DataContext}.OfType<INavigationAware>().Distinct();
    }
}

namespace Prism.Ioc
{
    public static class NavigationRegistrationExtensions
    {
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) =>
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
    }
}
