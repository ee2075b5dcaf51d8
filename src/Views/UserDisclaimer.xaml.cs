/*
 * Code-behind for the disclaimer view: after loading its XAML, it takes a UserDisclaimerViewModel
 * from the Unity container as data context.
 */
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for UserDisclaimer.xaml
    /// </summary>
    public partial class UserDisclaimer : ContentControl
    {
        public UserDisclaimer(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<UserDisclaimerViewModel>();
        }
    }
}
