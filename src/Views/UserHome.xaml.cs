/*
 * Code-behind for the user home view: after loading its XAML, it takes a UserHomeViewModel from
 * the Unity container as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using Welronia.Fpsico.ViewModels;
using Welronia.Fpsico.Models;
using Unity;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for UserHome.xaml
    /// </summary>
    public partial class UserHome : ContentControl
    {
        public UserHome(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<UserHomeViewModel>();
        }
    }
}
