/*
 * Main window: it centers on screen, names the Main element's region ContentRegion and attaches
 * the injected region manager, then resolves the view registered as "UserHome" and adds it to that
 * region. The name and manager are set before the region lookup, which needs them; any failure is
 * shown in a message box.
 */
using Welronia.Fpsico.Views;
using Unity;
using Prism.Regions;
using System.Windows;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(RegionManager regionManager, IUnityContainer container)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            try
            {
                RegionManager.SetRegionName(Main, "ContentRegion");
                RegionManager.SetRegionManager(Main, regionManager);
                var region = regionManager.Regions["ContentRegion"];
                var home = container.Resolve<UserHome>("UserHome");
                region.Add(home);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
