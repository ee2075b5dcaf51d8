/*
 * Code-behind for the admin password form; it takes an AdminPasswordViewModel from Unity as data
 * context. On Change it hashes the old and both new passwords with SHA-1 over their ASCII bytes,
 * encodes each digest as Base64 and passes them in an AdminPasswordModel to ChangeCommand. Both
 * buttons clear all three boxes before running their command.
 */
using Welronia.Fpsico.Models;
using Welronia.Fpsico.ViewModels;
using Unity;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for AdminPassword.xaml
    /// </summary>
    public partial class AdminPassword : ContentControl
    {
        public AdminPassword(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<AdminPasswordViewModel>();
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            using var hash = SHA1.Create();
            var encoder = new ASCIIEncoding();
            var model = new AdminPasswordModel();
            // ComputeHash leaves its result in hash.Hash, which is read here before the next call
            // overwrites it.
            hash.ComputeHash(encoder.GetBytes(Previous.Password));
            model.Previous = Convert.ToBase64String(hash.Hash);

            hash.ComputeHash(encoder.GetBytes(New1.Password));
            // An empty new password is sent as an empty string rather than as the digest of no
            // bytes, so a blank box differs from any typed password.
            model.New1 = New1.Password.Length == 0 ? string.Empty : Convert.ToBase64String(hash.Hash);

            hash.ComputeHash(encoder.GetBytes(New2.Password));
            model.New2 = New2.Password.Length == 0 ? string.Empty : Convert.ToBase64String(hash.Hash);

            Previous.Password = string.Empty;
            New1.Password = string.Empty;
            New2.Password = string.Empty;
            ((AdminPasswordViewModel)DataContext).ChangeCommand.Execute(model);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Previous.Password = string.Empty;
            New1.Password = string.Empty;
            New2.Password = string.Empty;
            ((AdminPasswordViewModel)DataContext).CancelCommand.Execute();
        }
    }
}
