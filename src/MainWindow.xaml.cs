/*
 * Lets the user pick files and opens the encryption dialogs for them. Picking one file shows its
 * text in the text box. Picking several lists their names, and the list selection sets fileInfo.
 * The controls and chosen files are kept in static fields, and the two buttons check that state
 * before opening their dialogs.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace EncryptionTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts true, so the text dialog can open before any file is chosen; it is false while
        /// several files are listed.
        /// </summary>
        public static bool hasTextBox = true;
        public static TextBox tb;
        public static ListBox lb;
        public static FileInfo[] filesInfo;
        public static FileInfo fileInfo;

        public MainWindow()
        {
            InitializeComponent();

            tb = this.textBox1;
            lb = this.listBox1;
        }

        private void openBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = true;

            if (ofd.ShowDialog() != true)
                return;

            hasTextBox = ofd.FileNames.Length == 1;
            this.textBox1.Visibility = hasTextBox ? Visibility.Visible : Visibility.Collapsed;
            this.listBox1.Visibility = hasTextBox ? Visibility.Collapsed : Visibility.Visible;

            if (hasTextBox)
            {
                fileInfo = new FileInfo(ofd.FileName);
                tb.Text = File.ReadAllText(fileInfo.FullName);
                return;
            }

            // filesInfo must be set before SelectedIndex changes, because the selection handler
            // indexes into it; setting index 0 makes fileInfo the first file.
            filesInfo = ofd.FileNames.Select(name => new FileInfo(name)).ToArray();
            lb.Items.Clear();
            foreach (FileInfo file in filesInfo)
            {
                StackPanel panel = new StackPanel();
                panel.Children.Add(new Label { Content = file.Name });
                lb.Items.Add(new ListBoxItem { Content = panel });
            }
            lb.SelectedIndex = 0;
        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items gives index -1, which resets fileInfo to null.
            fileInfo = lb.SelectedIndex < 0 ? null : filesInfo[lb.SelectedIndex];
        }

        private void encDecTextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (hasTextBox || lb.SelectedIndex >= 0)
                new EncryptionWindow().ShowDialog();
        }

        private void encDecBytesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (fileInfo != null)
                new EncryptBytesWindow().ShowDialog();
        }
    }
}
