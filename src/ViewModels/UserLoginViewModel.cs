/*
 * Checks the password passed in by the login view against the Password value in the Parameter
 * table of the FPSICO database, then opens AdminList in the content region. Cancel returns to
 * UserHome.
 */
using System.Data.OleDb;
using System.Windows;
using System.Windows.Input;
using Welronia.Fpsico.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using WPFSetup.Util;

namespace Welronia.Fpsico.ViewModels
{
    public class UserLoginViewModel : BindableBase
    {
        private readonly RegionManager _regionManager;

        public UserLoginViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;
            LoginCommand = new DelegateCommand<string>(ExecuteLoginCommand);            
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
        }

        public DelegateCommand<string> LoginCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        private void ExecuteLoginCommand(string param)
        {
            string providedPassword = param;
            string storedPassword;

            using (OleDbConnection cn = new OleDbConnection(Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO")))
            {
                cn.Open();
                using (OleDbCommand cmd = new OleDbCommand("SELECT ParameterValue FROM Parameter WHERE ParameterName = 'Password'", cn))
                {
                    // With no Password row, ExecuteScalar returns null, which the string cast
                    // accepts. An empty or missing value then falls back to the built-in default
                    // below.
                    storedPassword = (string)cmd.ExecuteScalar();

                    if (string.IsNullOrEmpty(storedPassword))
                        storedPassword = "<default-password-hash>";
                }
            }

            // An exact, case-sensitive string comparison. On a mismatch the method stops after the
            // error message, and no navigation happens.
            if (providedPassword != storedPassword)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(Application.Current.MainWindow);
                MessageBox.Show("Contraseña incorrecta.", "Acceso Administración", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Cuenta administración
            try
            {
                // The finally block always restores the wait cursor, even if navigation throws.
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns to the home view with the same cursor handling.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "UserHome");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
