/*
 * Password prompt hosted in its own window. OK or Return takes the password from whichever field
 * is visible, syncs it into the other, sets Canceled to false and closes the window. Cancel clears
 * Password, sets Canceled to true and closes it. The caller reads Canceled and Password after the
 * window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for EthernetPassword.xaml
    /// </summary>
    public partial class EthernetPassword : UserControl
    {
        #region Constructor
        public EthernetPassword()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Defaults to false, so a window closed by other means reports not canceled with an empty
        /// Password.
        /// </summary>
        public bool Canceled { get; set; }
        public string Password { get; set; } = "";
        #endregion

        #region  Event Handlers
        /// <summary>
        /// With the box checked the plain-text field is the source; otherwise the masked box is.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (this.showPassword.IsChecked.Value)
            {
                this.Password = this.passwordTextBox.Text;
                this.passwordBox.Password = this.passwordTextBox.Text;
            }
            else
            {
                this.Password = this.passwordBox.Password;
                this.passwordTextBox.Text = this.passwordBox.Password;
            }

            this.Canceled = false;
            var window = Window.GetWindow(this);
            window.Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.Password = "";
            this.Canceled = true;
            var window = Window.GetWindow(this);
            window.Close();
        }

        /// <summary>
        /// Copies the masked text into the plain-text field when it becomes visible, and back again
        /// on uncheck.
        /// </summary>
        private void CheckedShowPassword(object sender, RoutedEventArgs e)
        {
            this.passwordTextBox.Text = this.passwordBox.Password;
        }

        private void UncheckedShowPassword(object sender, RoutedEventArgs e)
        {
            this.passwordBox.Password = this.passwordTextBox.Text;
        }

        /// <summary>
        /// Repeats OkClick's logic for the Return key so Enter confirms the dialog.
        /// </summary>
        private void PressEnterDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                if(this.showPassword.IsChecked.Value)
                {
                    this.Password = this.passwordTextBox.Text;
                    this.passwordBox.Password = this.passwordTextBox.Text;
                }
                else
                {
                    this.Password = this.passwordBox.Password;
                    this.passwordTextBox.Text = this.passwordBox.Password;
                }

                this.Canceled = false;
                var window = Window.GetWindow(this);
                window.Close();
            }
        }
        #endregion
    }
}
