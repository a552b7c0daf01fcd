/*
 * A password prompt: OK copies the box's text into s and clears canceled, while Cancel or closing
 * the window leaves canceled true, so callers should read s only when canceled is false.
 */
using System.Windows;

namespace DordeVan {
    /// <summary>
    /// Interaction logic for EnterPassword.xaml
    /// </summary>
    public partial class EnterPassword : Window {
        public string s = "";
        public bool canceled = true;
        public EnterPassword() {
            InitializeComponent();
            PwBx.Focus();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e) {
            canceled = false;
            s = PwBx.Password;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            canceled = true;
            this.Close();
        }
    }
}
