/*
 * Code-behind for the login view; it only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace OCApplication.Views
{
    internal partial class LoginView: UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
