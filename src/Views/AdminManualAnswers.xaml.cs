/*
 * Manual answers view. Its constructor resolves AdminManualAnswersViewModel from the Unity
 * container as its DataContext, so the shared RegionManager is injected.
 */
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for AdminManualAnswers.xaml
    /// </summary>
    public partial class AdminManualAnswers : ContentControl
    {
        public AdminManualAnswers(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<AdminManualAnswersViewModel>();
        }
    }
}
