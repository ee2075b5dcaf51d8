/*
 * Code-behind for the PDF report view: after loading its XAML, it takes an AdminPdfReportViewModel
 * from the Unity container as its data context.
 */
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for AdminPdfReport.xaml
    /// </summary>
    public partial class AdminPdfReport : ContentControl
    {
        public AdminPdfReport(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<AdminPdfReportViewModel>();
        }
    }
}
