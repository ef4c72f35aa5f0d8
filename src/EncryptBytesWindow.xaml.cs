/*
 * XOR-transforms the file in MainWindow.fileInfo into a sibling file, adding a .enc extension or
 * removing an existing one. Because XOR undoes itself, running it again with the same value,
 * buffer size and step restores the original. A click runs InitializeWorkerVars, which opens the
 * shared BinaryReader and sizes the shared buffer. A BackgroundWorker then reads the file chunk by
 * chunk, lets EncBuffer XOR every Increments-th byte, and appends each chunk to the output.
 * EncBuffer also sets the limit field the writer uses as its byte count, and reports 1% steps for
 * the bar. On success PrepareToClose closes the reader, optionally deletes the source and updates
 * the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EncryptionTool
{
    public partial class EncryptBytesWindow : Window
    {
        /// <summary>
        /// Output path chosen by ManageFileExt; it is either the source path plus .enc or the
        /// source path with .enc removed.
        /// </summary>
        private string managedFileExt;
        private string FileFullName;
        private BinaryReader binReader;
        private int Increments; //How many bytes to increment upon each step.
        /// <summary>
        /// Starts at 1 and is the multiple of 1% of the file that must be reached before the next
        /// progress report.
        /// </summary>
        private Int16 nOfTotal; //How many percentage steps have been done.
        private Byte bXorValue;
        private Int64 bufferSize; //How many bytes to read every pass
        private byte[] buffer;
        private byte[] smallBuffer;
        /// <summary>
        /// Rewritten by EncBuffer on every pass to the number of valid bytes in the current chunk.
        /// </summary>
        private Int64 limit = 0; //What will be the size of the last encryption round. 
        private Int64 fileSize;
        /// <summary>
        /// Despite its name, this counts bytes stepped over by EncBuffer, not a percent.
        /// </summary>
        private Int64 percentage;
        private bool toggleFileName = true;
        private BackgroundWorker worker = new BackgroundWorker();
        private BackgroundWorker workerEasy = new BackgroundWorker();

        public EncryptBytesWindow()
        {
            InitializeComponent();

            tbG.Text = "0";

            // An empty file leaves the button disabled, so nothing can be processed.
            if (MainWindow.fileInfo.Length != 0)
            {
                btnEncDec.IsEnabled = true;
            }

            // Splits the length into base-1024 units, e.g. 3,146,752 bytes shows as G=0, M=3, K=1,
            // B=0.
            tbBFileSize.Text = (MainWindow.fileInfo.Length % 1024).ToString();
            tbKFileSize.Text = ((MainWindow.fileInfo.Length / 1024) % 1024).ToString();
            tbMFileSize.Text = ((MainWindow.fileInfo.Length / (1024 * 1024)) % 1024).ToString();
            tbGFileSize.Text = ((MainWindow.fileInfo.Length / (1024 * 1024 * 1024)) % 1024).ToString();

            this.tb_fileName.Text = MainWindow.fileInfo.Name;

            worker.DoWork += new DoWorkEventHandler(worker_doWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_progressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // ReportProgress throws unless this is set, so EncBuffer's progress calls depend on
            // it.
            worker.WorkerReportsProgress = true;
        }

        /// <summary>
        /// Any parse failure (e.g. an XOR value outside 0–255) or a failure to open the file throws
        /// here, and btnEncDec_Click shows it and aborts.
        /// </summary>
        private void InitializeWorkerVars(bool easyMode)
        {
            if (easyMode == true)
            {
                managedFileExt = ManageFileExt();

                FileFullName = MainWindow.fileInfo.FullName;
                nOfTotal = 1;
                bXorValue = Byte.Parse(xorValue.Text);
                fileSize = limit = (Int64)MainWindow.fileInfo.Length;
                // Easy mode sizes the buffer in thousandths of the file: a 10,000-byte file with
                // 100 in the box gives a 1,000-byte buffer.
                bufferSize = (Int32)(Math.Ceiling((double)(fileSize / 1000f * Int16.Parse(tb_bufferSize.Text))));
                buffer = new byte[bufferSize];
                // The step is thousandths of the buffer: a 1,000-byte buffer with 5 in the box
                // XORs every 5th byte.
                Increments = (int)(Math.Ceiling((double)(bufferSize / 1000f * Int16.Parse(tb_incStep.Text)))); 
                binReader = new BinaryReader(File.Open(FileFullName, FileMode.Open, FileAccess.Read));
                percentage = 0;
            }
            else
            {
                managedFileExt = ManageFileExt();

                FileFullName = MainWindow.fileInfo.FullName;
                Increments = Int32.Parse(tbIncrements.Text);
                nOfTotal = 1;
                bXorValue = Byte.Parse(xorValue.Text);
                // The manual buffer size is assembled from the unit boxes: K=4 and M=1 give 4,096
                // + 1,048,576 = 1,052,672 bytes.
                bufferSize = Int32.Parse(tbB.Text) + Int32.Parse(tbK.Text) * 1024 + Int32.Parse(tbM.Text) * 1024 * 1024 + Int32.Parse(tbG.Text) * 1024 * 1024 * 1024;
                buffer = new byte[bufferSize];
                binReader = new BinaryReader(File.Open(FileFullName, FileMode.Open, FileAccess.Read));
                fileSize = limit = (Int64)MainWindow.fileInfo.Length;
                percentage = 0;
            }
        }

        private void worker_doWork(object sender, DoWorkEventArgs e)
        {
            binReader.BaseStream.Position = 0;
            // We should tell the BinaryReader to start from the beginning of the file. 
            try
            {
                do
                {
                    binReader.Read(buffer, 0, (Int32)bufferSize);

                    using (FileStream newFile = new FileStream(managedFileExt, FileMode.Append))
                    {
                        // Arguments are evaluated left to right, so EncBuffer updates limit before
                        // it is read as the write count; the last, shorter chunk is written
                        // without trailing zeros.
                        newFile.Write(this.EncBuffer(buffer, Increments), 0, (Int32)limit);
                    }
                    // Clearing the buffer for the new pass.
                    Array.Clear(buffer, 0, (Int32)bufferSize);
                } while (binReader.BaseStream.Position < fileSize);
                // As long as we do not reach the end of the file keep Reading.
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception caught: \n" + ex);
                // Marking the run cancelled makes the completion handler only close the reader, so
                // the source is never deleted after a failure.
                e.Cancel = true;
            }

            buffer = null;
            smallBuffer = null;
            // We should tell the GC to clear the unused memory as soon as possible
            GC.Collect();
        }

        private void worker_progressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Each report carries 1, so the bar advances one percent per report.
            this.progressBar01.Value += e.ProgressPercentage;
            this.lProgressBarProcentage.Content = this.progressBar01.Value.ToString() + "%";
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                this.binReader.Close();
            else
                PrepareToClose();
        }

        private void btnEncDec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeWorkerVars(checkBox_EasyMode.IsChecked == true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
                return;
            }
            FileAttributes attributes;
            try
            {
                // The worker opens the output with FileMode.Append, so any old output is removed
                // first. Otherwise new data would follow the old bytes. A missing file makes
                // GetAttributes throw, and the empty catch ignores that.
                attributes = File.GetAttributes(managedFileExt);

                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attributes = attributes & ~FileAttributes.ReadOnly;
                    File.SetAttributes(managedFileExt, attributes);
                }
                File.Delete(managedFileExt);
            }
            catch { }
            worker.RunWorkerAsync();
        }

        private void PrepareToClose()
        {
            FileAttributes attributes;

            if (this.checkBox_DeleteFileAfterwards.IsChecked == true)
            {

                attributes = File.GetAttributes(MainWindow.fileInfo.FullName);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attributes = attributes & ~FileAttributes.ReadOnly;
                    File.SetAttributes(MainWindow.fileInfo.FullName, attributes);
                }
                // The reader is closed first so the source is no longer held open when it is
                // deleted.
                binReader.Close();
                File.Delete(MainWindow.fileInfo.FullName);


            }
            else
            {
                this.binReader.Close();
            }

            MessageBoxImage msgImg = MessageBoxImage.Information;
            MessageBoxButton msgBtn = MessageBoxButton.OK;
            MessageBox.Show("Encryption/Decryption Completed.", "Attention!", msgBtn, msgImg);
            if (MainWindow.hasTextBox)
            {
                MainWindow.tb.Text = "#File Processed!#\nFile Name: " + MainWindow.fileInfo.Name;
            }
            else
            {
                // Assumes the selected list item holds a StackPanel whose first child is the
                // file's Label.
                Label tmpLabel = (Label)((StackPanel)((ListBoxItem)(MainWindow.lb.SelectedItem)).Content).Children[0];
                tmpLabel.Content += " Saved!";

            }
            this.Close();
        }

        /// <summary>
        /// Works in place on the full buffer, or on a trimmed copy when the chunk is short. The XOR
        /// index restarts at 0 in every chunk.
        /// </summary>
        private byte[] EncBuffer(byte[] buffer, int Increments)
        {
            // Currently:
            //  XOR with: 255 = Inverted
            //  XOR with: 0 = intact buffer
            limit = (binReader.BaseStream.Position % buffer.Length) == 0 ? (Int64)buffer.Length : (binReader.BaseStream.Position % buffer.Length);
            // E.g. a 2,500-byte file with a 1,000-byte buffer gives limits 1,000, 1,000 and 500;
            // only the last pass uses a trimmed copy.
            bool useSmallBuffer = false;
            if (limit < buffer.Length)
            {
                smallBuffer = new byte[limit];
                Array.Copy(buffer, smallBuffer, limit);
                useSmallBuffer = true;
                buffer = null; // Enable the GC to come and clean
                GC.Collect();
            }

            for (Int64 i = 0; i < limit; i += Increments)
            {
                if (!useSmallBuffer)
                {
                    buffer[i] = (byte)(buffer[i] ^ bXorValue);
                }
                else
                {
                    smallBuffer[i] = (byte)(smallBuffer[i] ^ bXorValue);
                }
                percentage = percentage + Increments;
                // Reports once each time another 1% of the file is passed; with a 10,000-byte file
                // and step 5, that is after 20 steps, then after 40, and so on.
                if ((Int64)(percentage / (Math.Max(fileSize / 100, 1) * nOfTotal)) >= 1)
                {
                    nOfTotal++;
                    worker.ReportProgress(1);
                }
            }
            if (useSmallBuffer)
                return smallBuffer;
            else
                return buffer;
        }

        /* This is the simple Encryption method */
        private byte[] EncBufferSimple(byte[] buffer, int Increments)
        {
            // Same chunk-trimming and XOR as EncBuffer, but without progress reports or shared
            // state. The XOR value is parsed from the text box for every byte.
            limit = (binReader.BaseStream.Position % buffer.Length) == 0 ? (Int64)buffer.Length : (binReader.BaseStream.Position % buffer.Length);
            byte[] smallBuffer = null;
            bool useSmallBuffer = false;
            if (limit < buffer.Length)
            {
                smallBuffer = new byte[limit];
                Array.Copy(buffer, smallBuffer, limit);
                useSmallBuffer = true;
            }

            for (int i = 0; i < limit; i += Increments)
            {
                if (!useSmallBuffer)
                {
                    buffer[i] = (byte)(buffer[i] ^ Byte.Parse(this.xorValue.Text));
                }
                else
                {
                    smallBuffer[i] = (byte)(smallBuffer[i] ^ Byte.Parse(this.xorValue.Text));
                }
            }
            if (useSmallBuffer)
                return smallBuffer;
            else
                return buffer;
        }

        private string ManageFileExt()
        {
            // Conditions
            // 1: If File has .enc Extention : Remove this .enc ext.
            // 2: Else : Add .enc ext to current file.
            StringBuilder tmpName= new StringBuilder();
            int count = 1;

            // Walks back from the end of the name, collecting characters until a dot. count ends
            // at the extension length plus one, or past the name length when there is no dot.
            for (; count <= MainWindow.fileInfo.Name.Length && MainWindow.fileInfo.Name[MainWindow.fileInfo.Name.Length - count] != '.'; ++count)
            {
                tmpName.Insert(0, MainWindow.fileInfo.Name[MainWindow.fileInfo.Name.Length - count]);
            }

            // The comparison is case-sensitive, so "a.ENC" gets .enc appended rather than removed.
            if (count > MainWindow.fileInfo.Name.Length || tmpName.ToString() != "enc")
            {
                tmpName.Clear();
                tmpName.Insert(0, MainWindow.fileInfo.FullName);
                tmpName.Append(".enc");

                return tmpName.ToString();
            }
            else // If it is.enc then we remove it from the Full Name!
            {
                tmpName.Clear();
                tmpName.Insert(0, MainWindow.fileInfo.FullName);
                // For "a.txt.enc", count is 4, so exactly ".enc" is cut from the full path,
                // leaving "a.txt".
                tmpName.Remove(MainWindow.fileInfo.FullName.Length - count, count);
                
                return tmpName.ToString();
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Alternates the box between the bare name and the full path; button2_Click copies
            // whichever is shown.
            if (this.toggleFileName == true)
            {
                this.tb_fileName.Text = MainWindow.fileInfo.FullName;
                this.toggleFileName = false;
            }
            else
            {
                this.tb_fileName.Text = MainWindow.fileInfo.Name;
                this.toggleFileName = true;
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetData(System.Windows.DataFormats.Text, this.tb_fileName.Text.ToString());
            System.Windows.MessageBox.Show("Saved To Clipboard!");
        }

        private void checkBox_EasyMode_Checked(object sender, RoutedEventArgs e)
        {
            tbG.IsEnabled =
            tbM.IsEnabled =
            tbK.IsEnabled =
            tbB.IsEnabled =
            tbIncrements.IsEnabled = false;
            // Easy mode replaces the manual byte counts with the thousandths-based buffer and step
            // boxes.
            tb_bufferSize.IsEnabled = tb_incStep.IsEnabled = true;

        }

        private void checkBox_EasyMode_Unchecked(object sender, RoutedEventArgs e)
        {
            tbG.IsEnabled =
            tbM.IsEnabled =
            tbK.IsEnabled =
            tbB.IsEnabled =
            tbIncrements.IsEnabled = true;
        }

        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }


    }
}
