/*
 * Modal dialog that shows the machine number and collects the typed activation code; dr is true
 * only after OK, and closing the window any other way leaves dr false.
 */
using DordeVan;
using System.Windows;
using System.Windows.Controls;

namespace DordeVan {
    /// <summary>
    /// Interaction logic for NotActivated.xaml
    /// </summary>
    public partial class NotActivated : Window {
        public bool dr = false;
        public string result = "";
        public NotActivated(string s) {
            InitializeComponent();

            TxBxCode1.Text = s;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e) {
            dr = true;
            result = TxBxCode2.Text;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            dr = false;
            // Callers check dr, not this text.
            result = "Cancel";
            this.Close();
        }
    }
}
