/*
 * Code-behind for the login form, with a UserLoginViewModel from Unity as data context. On Login
 * it hashes the typed password with SHA-1 over its ASCII bytes and passes the Base64 digest to
 * LoginCommand, so the plain text never reaches the view model. Both buttons clear the box before
 * running their command.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Welronia.Fpsico.ViewModels;
using Unity;

namespace Welronia.Fpsico.Views
{
    /// <summary>
    /// Interaction logic for UserLogin.xaml
    /// </summary>
    public partial class UserLogin : ContentControl
    {
        public UserLogin(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<UserLoginViewModel>();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            using var hash = SHA1.Create();
            var encoder = new ASCIIEncoding();

            hash.ComputeHash(encoder.GetBytes(Password.Password));

            string digest = Convert.ToBase64String(hash.Hash);

            Password.Password = string.Empty;
            ((UserLoginViewModel)DataContext).LoginCommand.Execute(digest);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Password.Password = string.Empty;
            ((UserLoginViewModel)DataContext).CancelCommand.Execute();
        }
    }
}
