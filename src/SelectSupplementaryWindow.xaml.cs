using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PelriVan
{
    /// <summary>
    /// Interaction logic for SelectSupplementaryWindow.xaml
    /// </summary>
    public partial class SelectSupplementaryWindow : Window
    {
        /// <summary>
        /// One item a supplementary of the quote; MainPage reads the ticked ones after ShowDialog.
        /// </summary>
        public List<SupplementaryViewModel> SuppViewModel { get; private set; }

        public SelectSupplementaryWindow(string quoteNo, string[] subQuoteNos)
        {
            InitializeComponent();
            labelQuoteNo.Content = string.Format("Supplementaries of quote {0}:", quoteNo);
            SuppViewModel = subQuoteNos.Select(s => new SupplementaryViewModel { SubQuoteNo = s }).ToList();
            listBoxSupplementary.ItemsSource = SuppViewModel;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public class SupplementaryViewModel
    {
        public string SubQuoteNo { get; set; }
        public bool Selected { get; set; }
    }
}
