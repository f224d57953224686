/*
 * Shows a text file's whole contents, scrolled to the last line; a missing file makes the
 * constructor throw.
 */
using System.IO;
using System.Windows;

namespace PelriVan
{
    /// <summary>
    /// Interaction logic for ViewLogWindow.xaml
    /// </summary>
    public partial class ViewLogWindow : Window
    {
        public ViewLogWindow(string fileName)
        {
            InitializeComponent();
            textBoxLog.Text = File.ReadAllText(fileName);
            textBoxLog.ScrollToEnd();
        }
    }
}
