/*
 * Report view that takes its AdminGeneralReportViewModel from the Unity container and forwards
 * parameter combo box changes to that view model.
 */
using System.Windows.Controls;
using Unity;
using Welronia.Fpsico.ViewModels;

namespace Welronia.Fpsico.Views
{
    public partial class AdminGeneralReport : ContentControl
    {
        public AdminGeneralReport(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<AdminGeneralReportViewModel>();
        }

        private void ReportParamComboBox_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The combo box's own DataContext is passed as the parameter; if it is not an
            // AdminGeneralReportParam, null is passed.
            ComboBox cb = sender as ComboBox;
            (DataContext as AdminGeneralReportViewModel).ExecuteChangeReportParamCommand(cb.DataContext as AdminGeneralReportParam);
        }
    }
}
