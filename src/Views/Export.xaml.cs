/*
 * Code-behind for the export view: after loading its XAML, it takes an ExportViewModel from the
 * Unity container as its data context.
 */
using Welronia.Fpsico.Helpers;
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for Export.xaml
    /// </summary>
    public partial class Export : ContentControl
    {
        public Export(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<ExportViewModel>();
        }
    }
}
