/*
 * Code-behind for the thanks view: after loading its XAML, it takes a UserThanksViewModel from
 * Unity as data context.
 */
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for UserThanks.xaml
    /// </summary>
    public partial class UserThanks : ContentControl
    {
        public UserThanks(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<UserThanksViewModel>();
        }
    }
}
