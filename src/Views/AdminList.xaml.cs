/*
 * Code-behind for the admin study list view: after loading its XAML, it takes an
 * AdminListViewModel from the Unity container as its data context.
 */
using Welronia.Fpsico.Models;
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for AdminList.xaml
    /// </summary>
    public partial class AdminList : ContentControl
    {
        public AdminList(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<AdminListViewModel>();
        }
    }
}
