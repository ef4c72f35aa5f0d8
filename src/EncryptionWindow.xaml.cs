/*
 * Lets the user encrypt or decrypt text taken either from the main window's text box or from the
 * file selected in its list, then hands the result back when the window closes. Window_Loaded
 * fills textBox1 from MainWindow's shared static state. The encrypt and decrypt handlers rewrite
 * textBox1 in place through MainWindow.Encrypt and Decrypt and set wasEncDec. Window_Closed then
 * sends the text straight back to MainWindow.tb in text-box mode, or, in file mode after a
 * successful operation, to a file chosen in a save dialog. MainWindow.lb.SelectedIndex must stay
 * unchanged while this window is open, because every file access indexes filesInfo with it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;

namespace EncryptionTool
{
    /// <summary>
    /// Interaction logic for EncryptionWindow.xaml
    /// </summary>
    public partial class EncryptionWindow : Window
    {
        /// <summary>
        /// Set only after an Encrypt or Decrypt call returns without throwing; in file mode it
        /// decides whether closing offers to save.
        /// </summary>
        bool wasEncDec = false;

        public EncryptionWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In file mode the selected list index picks the FileInfo whose whole content is
            // loaded.
            if (MainWindow.hasTextBox)
                textBox1.Text = MainWindow.tb.Text;

            else
                textBox1.Text = File.ReadAllText(MainWindow.filesInfo[MainWindow.lb.SelectedIndex].FullName);
        }

        private void encryptBtn_Click(object sender, RoutedEventArgs e) // These two codes are deliberatly set separately. Cause if you take MainWindow.Encrypt to a method it will inconvenience you while trying to show error message.
        {
            string plainText = this.textBox1.Text;
            string passPhrase = this.passWordBox.Text;
            string saltValue = this.passWordBox.Text;
            string hashAlgorithm = this.hashAlgorithmDBox.Text;
            string initVector = this.initVectorBox.Text;
            try
            {
                // int.Parse throws on non-numeric input, and the catch below then shows the
                // exception and leaves textBox1 unchanged.
                int passwordIterations = int.Parse(this.iterations.Text);
                int keySize = int.Parse(this.keySizeDBox.Text);
                // The ciphertext replaces the plaintext in the same box, so pressing Encrypt twice
                // encrypts the already encrypted text.
                this.textBox1.Text = MainWindow.Encrypt(plainText, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                this.wasEncDec = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        private void decryptBtn_Click(object sender, RoutedEventArgs e) // These two codes are deliberatly set separately. Cause if you take MainWindow.Encrypt to a method it will inconvenience you while trying to show error message.
        {
            string cipherText = this.textBox1.Text;
            string passPhrase = this.passWordBox.Text;
            string saltValue = this.passWordBox.Text;
            string hashAlgorithm = this.hashAlgorithmDBox.Text;
            string initVector = this.initVectorBox.Text;

            try
            {
                int passwordIterations = int.Parse(this.iterations.Text);
                int keySize = int.Parse(this.keySizeDBox.Text);
                // On any failure the catch below clears textBox1, so the ciphertext is gone from
                // this window.
                this.textBox1.Text = MainWindow.Decrypt(cipherText, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                this.wasEncDec = true;
            }
            catch (Exception)
            {
                MessageBox.Show("Error!\n\tSince you don't know what you are doing\n\tI'm gonna delete your entry!");
                this.textBox1.Text = "";

            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Copies unconditionally; Window_Closed, which this Close call triggers, repeats the
            // copy in text-box mode.
            MainWindow.tb.Text = textBox1.Text;
            
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (MainWindow.hasTextBox)
            {
                MainWindow.tb.Text = textBox1.Text;
                return;
            }

            // Without a successful operation nothing is saved, even if the text was edited by
            // hand.
            if (wasEncDec)
            {
                FileAttributes att = File.GetAttributes(MainWindow.filesInfo[MainWindow.lb.SelectedIndex].FullName);
                bool wasReadOnly = (att & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

                // The read-only flag is cleared on the selected source file before the dialog and
                // set again afterwards on the file's current attributes.
                if (wasReadOnly)
                {
                    att &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(MainWindow.filesInfo[MainWindow.lb.SelectedIndex].FullName, att);
                }

                // file is not read-only now! You can save!

                SaveFileDialog sfd = new SaveFileDialog();

                sfd.FileName = MainWindow.filesInfo[MainWindow.lb.SelectedIndex].Name;
                sfd.DefaultExt = ".txt";
                sfd.Filter = "Text Documents|*.txt|All Files|*.*";

                bool? result = sfd.ShowDialog();

                // True only when the dialog returned true; cancelling or closing it yields false
                // or null.
                if (result.GetValueOrDefault() && result.HasValue)
                {
                    File.WriteAllText(sfd.FileName, textBox1.Text);
                    // Expects the selected ListBoxItem to hold a StackPanel whose first child is a
                    // Label, otherwise a cast throws here; each save appends another " Saved!".
                    Label tmpLabel = (Label)((StackPanel)((ListBoxItem)MainWindow.lb.SelectedItem).Content).Children[0];
                    tmpLabel.Content = tmpLabel.Content + " Saved!";
                }

                if (wasReadOnly)
                {
                    File.SetAttributes(MainWindow.filesInfo[MainWindow.lb.SelectedIndex].FullName, File.GetAttributes(MainWindow.filesInfo[MainWindow.lb.SelectedIndex].FullName) | FileAttributes.ReadOnly);
                }
            }
        }

        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            // Escape closes the window, which runs Window_Closed just as the Close button does.
            if (e.Key == Key.Escape)
                this.Close();
        }

    }
}
