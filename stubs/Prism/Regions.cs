// Stand-in for Prism.Regions (Prism is not served): regions named on a ContentControl through the
// attached RegionName/RegionManager properties, navigation to the view registered in the Unity
// container under the requested name, and a journal that goes back.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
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
        public new object this[string key] => TryGetValue(key, out var value) ? value : null;
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters;
        }

        public NavigationParameters Parameters { get; }
    }

    public class RegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(RegionManager), typeof(RegionManager), new PropertyMetadata(OnRegionManagerChanged));

        private readonly IUnityContainer _container;

        public RegionManager(IUnityContainer container)
        {
            _container = container;
        }

        public Dictionary<string, Region> Regions { get; } = new Dictionary<string, Region>();

        public static void SetRegionName(DependencyObject target, string regionName)
        {
            target.SetValue(RegionNameProperty, regionName);
        }

        public static void SetRegionManager(DependencyObject target, RegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        private static void OnRegionManagerChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var manager = (RegionManager)e.NewValue;
            manager.Regions[(string)target.GetValue(RegionNameProperty)] = new Region((ContentControl)target, manager._container);
        }

        public void RequestNavigate(string regionName, string source)
        {
            Regions[regionName].RequestNavigate(source);
        }

        public void RequestNavigate(string regionName, Uri source, NavigationParameters parameters)
        {
            Regions[regionName].RequestNavigate(source.OriginalString, parameters);
        }
    }

    public class Region
    {
        private readonly ContentControl _host;
        private readonly IUnityContainer _container;

        public Region(ContentControl host, IUnityContainer container)
        {
            _host = host;
            _container = container;
            NavigationService = new RegionNavigationService(this);
        }

        public RegionNavigationService NavigationService { get; }

        public void Add(object view)
        {
            _host.Content = view;
        }

        public void RequestNavigate(string source)
        {
            RequestNavigate(source, new NavigationParameters());
        }

        public void RequestNavigate(string source, NavigationParameters parameters)
        {
            Show(source, parameters);
            NavigationService.Journal.Record(source, parameters);
        }

        /// <summary>
        /// Every navigation resolves a new view from the container and never calls
        /// IsNavigationTarget, and only a DataContext is notified. Prism can reuse a view whose
        /// IsNavigationTarget returns true, and it also notifies a view that implements
        /// INavigationAware itself.
        /// </summary>
        internal void Show(string source, NavigationParameters parameters)
        {
            var context = new NavigationContext(parameters);
            ((_host.Content as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedFrom(context);

            var view = _container.Resolve<object>(source);
            _host.Content = view;
            ((view as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedTo(context);
        }
    }

    public class RegionNavigationService
    {
        public RegionNavigationService(Region region)
        {
            Journal = new RegionNavigationJournal(region);
        }

        public RegionNavigationJournal Journal { get; }
    }

    public class RegionNavigationJournal
    {
        private readonly Region _region;
        private readonly Stack<KeyValuePair<string, NavigationParameters>> _backStack = new Stack<KeyValuePair<string, NavigationParameters>>();
        private KeyValuePair<string, NavigationParameters>? _current;

        public RegionNavigationJournal(Region region)
        {
            _region = region;
        }

        public bool CanGoBack => _backStack.Count > 0;

        internal void Record(string source, NavigationParameters parameters)
        {
            if (_current != null)
                _backStack.Push(_current.Value);
            _current = new KeyValuePair<string, NavigationParameters>(source, parameters);
        }

        public void GoBack()
        {
            // With an empty journal, Stack.Pop throws here, whereas Prism's GoBack does nothing
            // when CanGoBack is false. This stub keeps no entries for going forward.
            _current = _backStack.Pop();
            _region.Show(_current.Value.Key, _current.Value.Value);
        }
    }
}
