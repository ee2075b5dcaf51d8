/*
 * Backs the thanks screen shown after a survey is saved; its single command, CloseCommand, ends
 * the whole WPF application by calling Application.Current.Shutdown.
 */
using System.Windows;
using Welronia.Fpsico.Data;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Welronia.Fpsico.ViewModels
{
    public class UserThanksViewModel : BindableBase
    {
        #region [CONSTRUCTORES Y METODOS]

        public UserThanksViewModel()
        {
            // The command is created once here and has no can-execute check, so it is always
            // available.
            CloseCommand = new DelegateCommand(ExecuteCloseCommand);
        }

        #endregion

        #region [PROPIEDADES]

        public DelegateCommand CloseCommand { get; set; }

        #endregion

        #region [METODOS PRIVADOS]

        private void ExecuteCloseCommand()
        {
            Application.Current.Shutdown();
        }

        #endregion
    }
}
