/*
 * Code-behind for the import view: after loading its XAML, it takes an ImportViewModel from Unity
 * as data context.
 */
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for Import.xaml
    /// </summary>
    public partial class Import : ContentControl
    {
        public Import(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<ImportViewModel>();
        }
    }
}
