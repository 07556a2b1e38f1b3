// Stands in for Prism (Prism.Regions), which no registry serves: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Unity;

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }

        IRegionManager Add(object view);

        void Activate(object view);

        void Remove(object view);
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>
        /// The view is created through the container and added when the region appears (at once if it exists).
        /// </summary>
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>
    /// A named place in the UI holding views; its host control shows them: a ContentControl shows
    /// the active view, a Selector (TabControl) lists all and selects the active one, any other
    /// ItemsControl lists all.
    /// </summary>
    public class Region : IRegion
    {
        private readonly List<object> views = new List<object>();
        private readonly DependencyObject host;
        private readonly IRegionManager regionManager;

        public Region(string name, DependencyObject host, IRegionManager regionManager)
        {
            if (!(host is ContentControl) && !(host is ItemsControl))
                throw new InvalidOperationException("No region adapter for " + host.GetType().FullName + " (region " + name + ").");
            this.Name = name;
            this.host = host;
            this.regionManager = regionManager;
        }

        public string Name { get; private set; }

        public IRegionManager Add(object view)
        {
            if (this.views.Contains(view))
                throw new InvalidOperationException("The view is already in region " + this.Name + ".");
            this.views.Add(view);
            // In this stub, the view is added straight to the Items of a host that is not a
            // ContentControl, whatever those Items already hold. Prism instead binds the host's
            // ItemsSource to the region's views.
            if (this.host is ContentControl contentControl)
            {
                if (contentControl.Content == null)
                    Activate(view);
            }
            else
            {
                ((ItemsControl)this.host).Items.Add(view);
            }
            return this.regionManager;
        }

        public void Activate(object view)
        {
            if (!this.views.Contains(view))
                throw new ArgumentException("The view is not in region " + this.Name + ".", nameof(view));
            // This stub only pushes the active view into a Selector's SelectedItem, and nothing
            // listens for changes going the other way. In Prism, the Selector adapter also
            // activates the view a user selects in the control, so there the region's active view
            // follows the selection.
            if (this.host is ContentControl contentControl)
                contentControl.Content = view;
            else if (this.host is Selector selector)
                selector.SelectedItem = view;
        }

        public void Remove(object view)
        {
            if (!this.views.Remove(view))
                throw new ArgumentException("The view is not in region " + this.Name + ".", nameof(view));
            if (this.host is ContentControl contentControl)
            {
                if (contentControl.Content == view)
                    contentControl.Content = null;
                if (contentControl.Content == null && this.views.Count > 0)
                    Activate(this.views[0]);
            }
            else
            {
                ((ItemsControl)this.host).Items.Remove(view);
            }
        }
    }

    public class RegionCollection : IRegionCollection
    {
        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

        public IRegion this[string regionName]
        {
            get
            {
                IRegion region;
                if (!this.regions.TryGetValue(regionName, out region))
                    throw new KeyNotFoundException("The region manager does not contain the " + regionName + " region.");
                return region;
            }
        }

        public bool ContainsRegionWithName(string regionName)
        {
            return this.regions.ContainsKey(regionName);
        }

        public void Add(IRegion region)
        {
            if (this.regions.ContainsKey(region.Name))
                throw new ArgumentException("Region with the given name is already registered: " + region.Name);
            this.regions.Add(region.Name, region);
        }
    }

    /// <summary>
    /// Keeps the regions and the views registered for them. A control becomes a region when
    /// RegionName is set on it and a RegionManager is found on it or one of its parents.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionManagerChanged));

        private static readonly List<FrameworkElement> pendingHosts = new List<FrameworkElement>();

        private readonly IUnityContainer container;
        private readonly RegionCollection regions = new RegionCollection();
        private readonly Dictionary<string, List<Type>> registeredViews = new Dictionary<string, List<Type>>();

        public RegionManager(IUnityContainer container)
        {
            this.container = container;
        }

        public IRegionCollection Regions
        {
            get { return this.regions; }
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        /// <summary>
        /// Creates the regions whose controls could not find a RegionManager before.
        /// </summary>
        public static void UpdateRegions()
        {
            foreach (FrameworkElement host in pendingHosts.ToArray())
                TryCreateRegion(host);
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            List<Type> viewTypes;
            if (!this.registeredViews.TryGetValue(regionName, out viewTypes))
            {
                viewTypes = new List<Type>();
                this.registeredViews.Add(regionName, viewTypes);
            }
            viewTypes.Add(viewType);
            if (this.regions.ContainsRegionWithName(regionName))
                this.regions[regionName].Add(this.container.Resolve(viewType));
            return this;
        }

        private void CreateRegion(string regionName, DependencyObject host)
        {
            Region region = new Region(regionName, host, this);
            this.regions.Add(region);
            List<Type> viewTypes;
            if (this.registeredViews.TryGetValue(regionName, out viewTypes))
            {
                foreach (Type viewType in viewTypes.ToArray())
                    region.Add(this.container.Resolve(viewType));
            }
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null || !(d is FrameworkElement host))
                return;
            if (!TryCreateRegion(host))
            {
                pendingHosts.Add(host);
                host.Loaded += HostLoaded;
            }
        }

        private static void OnRegionManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateRegions();
        }

        private static void HostLoaded(object sender, RoutedEventArgs e)
        {
            TryCreateRegion((FrameworkElement)sender);
        }

        private static bool TryCreateRegion(FrameworkElement host)
        {
            RegionManager manager = FindRegionManager(host) as RegionManager;
            if (manager == null)
                return false;
            pendingHosts.Remove(host);
            host.Loaded -= HostLoaded;
            manager.CreateRegion(GetRegionName(host), host);
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                IRegionManager manager = GetRegionManager(element);
                if (manager != null)
                    return manager;
                DependencyObject parent = LogicalTreeHelper.GetParent(element);
                if (parent == null && (element is Visual || element is System.Windows.Media.Media3D.Visual3D))
                    parent = VisualTreeHelper.GetParent(element);
                element = parent;
            }
            return null;
        }
    }
}
