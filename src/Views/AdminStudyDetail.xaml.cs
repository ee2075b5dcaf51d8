/*
 * Code-behind for the study detail view: it loads its XAML and takes an AdminStudyDetailViewModel
 * from the Unity container as data context; a tab validation error handler is attached.
 */
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for AdminStudyDetail.xaml
    /// </summary>
    public partial class AdminStudyDetail : ContentControl
    {
        public AdminStudyDetail(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<AdminStudyDetailViewModel>();
        }

        private void tab_Error(object sender, ValidationErrorEventArgs e)
        {

        }
    }
}
