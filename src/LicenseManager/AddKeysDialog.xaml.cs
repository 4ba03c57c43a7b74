/*
 * Asks for a product and the licence keys to add to it, one a line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for AddKeysDialog.xaml
    /// </summary>
    public partial class AddKeysDialog : Window
    {
        public AddKeysDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The product of the keys
        /// </summary>
        public string ProductName
        {
            get { return (string)((ComboBoxItem)cbProduct.SelectedItem).Content; }
        }

        /// <summary>
        /// The keys entered, empty lines left out
        /// </summary>
        public List<string> LicenseKeys
        {
            get
            {
                return txtKeys.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(k => k.Trim()).Where(k => k.Length > 0).ToList();
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
