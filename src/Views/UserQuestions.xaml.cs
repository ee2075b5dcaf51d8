/*
 * Code-behind for the questions view: after loading its XAML, it takes a UserQuestionsViewModel
 * from Unity as data context.
 */
using Welronia.Fpsico.ViewModels;
using Unity;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for UserQuestions.xaml
    /// </summary>
    public partial class UserQuestions : ContentControl
    {
        public UserQuestions(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<UserQuestionsViewModel>();
        }
    }
}
