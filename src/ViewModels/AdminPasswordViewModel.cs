/*
 * Changes the administrator password kept as the row named "Password" in the Parameter table. The
 * change command checks that the two new entries match and are not empty, then reads the stored
 * value and compares the previous entry with it, or with a fixed default string when none is
 * stored. Only then does it insert or update the row and return to AdminList. Cancel returns
 * without touching the database.
 */
using System.Data.OleDb;
using System.Windows;
using System.Windows.Input;
using Welronia.Fpsico.Helpers;
using Welronia.Fpsico.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using WPFSetup.Util;

namespace Welronia.Fpsico.ViewModels
{
    public class AdminPasswordViewModel : BindableBase
    {
        public DelegateCommand<object> ChangeCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        private readonly RegionManager _regionManager;
        public AdminPasswordViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;

            ChangeCommand = new DelegateCommand<object>(ExecuteChangeCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
        }

        private void ExecuteChangeCommand(object param)
        {
            // The parameter must be an AdminPasswordModel; anything else throws here, and no
            // handler in this method catches it.
            AdminPasswordModel model = (AdminPasswordModel)param;

            // Mismatch is checked before emptiness, so two empty entries pass this test and are
            // stopped by the next one.
            if (model.New1 != model.New2)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show((string)Application.Current.FindResource("NewPasswordDoesntMatch"), (string)Application.Current.FindResource("MBoxTitleChangePassword"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (string.IsNullOrEmpty(model.New1))
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show((string)Application.Current.FindResource("NewPasswordCantBeEmpty"), (string)Application.Current.FindResource("MBoxTitleChangePassword"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            using (var connection = new OleDbConnection(Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO")))
            {
                string defaultPwd;

                connection.Open();

                string password;
                using (var cmd = new OleDbCommand("SELECT ParameterValue FROM Parameter WHERE ParameterName = 'Password'", connection))
                {
                    // password keeps the raw stored value so the save step can tell whether a row
                    // exists, while defaultPwd may be replaced by the default.
                    defaultPwd = password = (string)cmd.ExecuteScalar();
                    if (string.IsNullOrEmpty(defaultPwd))
                    {
                        defaultPwd = "DEFAULT_PASSWORD_HASH_PLACEHOLDER";
                    }
                }

                // The comparison is exact and case-sensitive string equality.
                if (model.Previous != defaultPwd)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                    MessageBox.Show((string)Application.Current.FindResource("PreviousPasswordError"), (string)Application.Current.FindResource("MBoxTitleChangePassword"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                string sql;
                // A null or empty stored value leads to an INSERT; otherwise the existing row is
                // updated.
                if (string.IsNullOrEmpty(password))
                {
                    sql = "INSERT INTO Parameter (ParameterName, ParameterValue) VALUES ('Password', ?)";
                }
                else
                {
                    sql = "UPDATE Parameter SET ParameterValue = ? WHERE ParameterName = 'Password'";
                }

                using (var saveCommand = new OleDbCommand(sql, connection))
                {
                    // OleDb binds parameters by position to the ? placeholder, so the name given
                    // here is not used for matching.
                    saveCommand.Parameters.AddWithValue("@ParameterValue", model.New1);
                    saveCommand.ExecuteNonQuery();
                }
            }

            // Only the success path reaches this point; each failed check above returns and leaves
            // the user on this screen.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            finally { Mouse.OverrideCursor = null; }
        }

        private void ExecuteCancelCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            finally { Mouse.OverrideCursor = null; }
        }
    }
}
