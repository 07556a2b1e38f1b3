/*
 * A WPF dialog control that collects an old and a new password. Each one can be typed into a
 * masked PasswordBox or a plain TextBox, depending on its show checkbox, and the two editors are
 * kept in sync when that mode toggles or when input is read. Callers read Password, NewPassword
 * and Canceled once the hosting window has closed. Canceled starts true and becomes false only
 * through GetPasswordFromInput or the Enter key on the old-password field. The result of the
 * change comes back through PasswordChangeDone: 1 closes the window, a negative value shows a
 * localized failure message, and any change hides the waiting panel.
 */
namespace Thorlabs.PMGUI.Devices.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Thorlabs.PMGUI.SharedResources;


    /// <summary>
    /// Interaction logic for PasswordSetup.xaml
    /// </summary>
    public partial class PasswordSetup : UserControl
    {
        /// <summary>
        /// Registered with a change callback, so every new value runs the result handling below; no
        /// default is given, so the value starts at 0.
        /// </summary>
        public static readonly DependencyProperty PasswordChangeDoneProperty = DependencyProperty.Register(nameof(PasswordChangeDone), typeof(int), typeof(PasswordSetup), new FrameworkPropertyMetadata(OnPasswordChangeDoneChanged));

        public int PasswordChangeDone
        {
            get { return (int)GetValue(PasswordChangeDoneProperty); }
            set { SetValue(PasswordChangeDoneProperty, value); }
        }

        private static void OnPasswordChangeDoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Returns early when there is no running Application, which skips the window lookup
            // and the localization call.
            if (Application.Current == null) { return; }
            if (d is PasswordSetup)
            {
                PasswordSetup instance = (d as PasswordSetup);
                instance.waitingPanel.Visibility = Visibility.Hidden;
                // A value of 1 means success: bindings are cleared before the hosting window
                // closes. Zero or values above 1 only hide the waiting panel and leave the dialog
                // open.
                if (instance.PasswordChangeDone == 1)
                {
                    BindingOperations.ClearAllBindings(instance);
                    Window parentWindow = Window.GetWindow(instance);
                    parentWindow.Close();
                }
                else if (instance.PasswordChangeDone < 0)
                {
                    // A negative value means failure, so Canceled is forced back to true and a
                    // caller reading it after close treats the change as not applied.
                    instance.Canceled = true;
                    instance.errorBox.Visibility = Visibility.Visible;
                    instance.errorMessage.Text = LocalizationProvider.GetLocalizedValue("PasswordChangeFailed");
                }
            }
        }

        /// <summary>
        /// Defaults to true, so a window closed any way other than the accept paths reports
        /// cancellation.
        /// </summary>
        public bool Canceled { get; set; } = true;
        public string Password { get; set; } = "";
        public string NewPassword { get; set; } = "";

        public PasswordSetup(string resourceName)
        {
            InitializeComponent();
            // The warning is shown only when the resource name contains "TCPIP", using a
            // case-sensitive match; otherwise it is collapsed and takes no layout space.
            this.warningBox.Visibility = resourceName.Contains("TCPIP") ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Clear()
        {
            BindingOperations.ClearAllBindings(this);
        }

        /// <summary>
        /// Writes the value into both editors, so whichever one is currently visible shows the same
        /// text.
        /// </summary>
        public void SetPassword(string pass)
        {
            Password = pass;
            this.passwordTextBox.Text = pass;
            this.passwordBox.Password = pass;
        }

        /// <summary>
        /// Takes each value from the editor that is visible according to its checkbox and copies it
        /// into the hidden editor, so a later toggle shows the same text.
        /// </summary>
        public void GetPasswordFromInput() {
            if (this.showPassword.IsChecked.Value)
            {
                Password = this.passwordTextBox.Text;
                this.passwordBox.Password = this.passwordTextBox.Text;
            }
            else
            {
                Password = this.passwordBox.Password;
                this.passwordTextBox.Text = this.passwordBox.Password;
            }

            if (this.newShowPassword.IsChecked.Value)
            {
                NewPassword = this.newPasswordTextBox.Text;
                this.newPasswordBox.Password = this.newPasswordTextBox.Text;
            }
            else
            {
                NewPassword = this.newPasswordBox.Password;
                this.newPasswordTextBox.Text = this.newPasswordBox.Password;
            }

            Canceled = false;
        }
        /// <summary>
        /// Both passwords are blanked, so a caller that ignores Canceled still gets no stale input.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Password = "";
            NewPassword = "";
            Canceled = true;
            BindingOperations.ClearAllBindings(this);
            Window parentWindow = Window.GetWindow(this);
            parentWindow.Close();
        }

        /// <summary>
        /// Showing the password copies the masked value into the text box, so typed characters
        /// survive the switch.
        /// </summary>
        private void CheckedShoOldwPassword(object sender, RoutedEventArgs e)
        {
            this.passwordTextBox.Text = this.passwordBox.Password;
        }

        /// <summary>
        /// Hiding it copies the plain text back into the masked box.
        /// </summary>
        private void UncheckedShowOldPassword(object sender, RoutedEventArgs e)
        {
            this.passwordBox.Password = this.passwordTextBox.Text;
        }
        /// <summary>
        /// Enter here accepts and closes directly without reading the new-password editors, so
        /// NewPassword keeps its previous value, unlike PressEnterDown, which goes through the OK
        /// button.
        /// </summary>
        private void PressOldEnterDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (this.showPassword.IsChecked.Value)
                {
                    Password = this.passwordTextBox.Text;
                    this.passwordBox.Password = this.passwordTextBox.Text;
                }
                else
                {
                    Password = this.passwordBox.Password;
                    this.passwordTextBox.Text = this.passwordBox.Password;
                }
                Canceled = false;
                Window parentWindow = Window.GetWindow(this);
                parentWindow.Close();
            }
        }

        private void CheckedShowPassword(object sender, RoutedEventArgs e)
        {
            this.newPasswordTextBox.Text = this.newPasswordBox.Password;
        }

        private void UncheckedShowPassword(object sender, RoutedEventArgs e)
        {
            this.newPasswordBox.Password = this.newPasswordTextBox.Text;
        }

        private void PressEnterDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising Click runs the same handler the OK button would run on a mouse click.
                OkayButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
    }
}
