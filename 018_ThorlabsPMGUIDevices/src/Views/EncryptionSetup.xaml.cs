/*
 * Dialog content for changing a resource's password. The constructor pre-fills both the hidden and
 * the plain-text password fields, and shows a warning when the resource name contains "TCPIP".
 * GetPasswordFromInput copies the visible field into Password and clears Canceled; Cancel empties
 * Password and closes the window. The bound EncryptionChangeDone value reports the outcome: 1
 * closes the window, and a negative value shows a localized error and marks the dialog as
 * canceled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for EncryptionSetup.xaml
    /// </summary>
    public partial class EncryptionSetup: UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// The change callback runs whenever the bound value changes and drives the dialog's result
        /// handling.
        /// </summary>
        public static DependencyProperty EncryptionChangeDoneProperty = DependencyProperty.Register("EncryptionChangeDone", typeof(int), typeof(EncryptionSetup), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnEncryptionChangeDoneChanged)));

        public int EncryptionChangeDone
        {
            get { return (int)GetValue(EncryptionChangeDoneProperty); }
            set { SetValue(EncryptionChangeDoneProperty, value); }
        }

        static void OnEncryptionChangeDoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(Application.Current == null)
                return;

            if(d is EncryptionSetup)
            {
                EncryptionSetup _change = d as EncryptionSetup;
                // The waiting panel is hidden for any new value, including 0, which neither closes
                // the dialog nor shows an error.
                _change.waitingPanel.Visibility = Visibility.Collapsed;
                if(_change.EncryptionChangeDone == 1)
                {
                    // Bindings are dropped before the hosting window closes, the same order
                    // CancelClick uses.
                    BindingOperations.ClearAllBindings(_change);
                    var window = Window.GetWindow(_change);
                    window.Close();
                }
                else if((_change.EncryptionChangeDone < 0))
                {
                    _change.Canceled = true;
                    _change.errorBox.Visibility = Visibility.Visible;
                    _change.errorMessage.Text = LocalizationProvider.GetLocalizedValue("EncryptionChangeFailed");
                }
            }
        }
        #endregion

        #region Constructor
        public EncryptionSetup(string resourceName, string password)
        {
            InitializeComponent();
            // Contains is case-sensitive, so only the exact upper-case text shows the warning.
            this.warningBox.Visibility = resourceName.Contains("TCPIP") ? Visibility.Visible : Visibility.Collapsed;
            this.Password = password;
            this.passwordTextBox.Text = password;
            this.passwordBox.Password = password;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Defaults to true, so the dialog counts as canceled unless GetPasswordFromInput ran.
        /// </summary>
        public bool Canceled { get; set; } = true;
        public string Password { get; set; } = "";
        #endregion

        #region Private Methods      
        public void Clear()
        {
            BindingOperations.ClearAllBindings(this);
        }

        public void GetPasswordFromInput()
        {
            // Whichever field is currently visible is the source, and its text is copied into the
            // other so both agree.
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
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.Password = "";
            this.Canceled = true;

            BindingOperations.ClearAllBindings(this);
            var window = Window.GetWindow(this);
            window.Close();
        }

        /// <summary>
        /// These two handlers copy text across when the show-password toggle changes, so the newly
        /// visible field shows what was typed.
        /// </summary>
        private void CheckedShoOldwPassword(object sender, RoutedEventArgs e)
        {
            this.passwordTextBox.Text = this.passwordBox.Password;
        }

        private void UncheckedShowOldPassword(object sender, RoutedEventArgs e)
        {
            this.passwordBox.Password = this.passwordTextBox.Text;
        }

        /// <summary>
        /// Return triggers the OK button's Click event, the same path as a mouse click.
        /// </summary>
        private void PressOldEnterDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return && e.Key == Key.Return)
            {
                this.OkayButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void PressEnterDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                this.OkayButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        #endregion
    }
}
