/*
 * Shows a progress window while a BackgroundWorker copies a folder tree. Dzialaj stores the source
 * and destination and starts the worker. worker_DoWork runs the recursive copy off the UI thread,
 * and each ReportProgress call moves the progress bar through worker_ProgressChanged.
 * worker_RunWorkerCompleted then shows the completion message and closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.IO;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : Window
    {
        private string source, destination;

        public BackgroundWorker worker = new BackgroundWorker();

        public LoadingWindow()
        {
            InitializeComponent();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.WorkerSupportsCancellation = true;
        }
        public StartWindow startWindow;
        /// <summary>
        /// Raised through the synchronization context captured when RunWorkerAsync was called from
        /// the UI thread, so the bar can be set directly.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressBar.Value = e.ProgressPercentage;
        }


        /// <summary>
        /// Runs after DoWork returns, whether or not the copy hit an error, since DoWork catches
        /// exceptions itself.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //zerujemy label
            this.KomunikatLabel.Refresh();
            KomunikatLabel2.Content = "";
            this.KomunikatLabel2.Refresh();

            this.KomunikatLabel.Content = "Dostosowano program do podmiotu.";

            MessageBox.Show("Dostosowano program do podmiotu.", "Dostosowano", MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        /// <summary>
        /// A copy error stops the remaining copy, is shown in a message box and goes no further.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                DirectoryCopy(source, destination, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie można dostosować, ponieważ: \n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
        /// <summary>
        /// Unlike the copy in Dostosowywacz, nothing is recorded per file here: the first failing
        /// file or folder ends the whole copy.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();


            // Decimal keeps the division fractional: 4 files report 25, 50, 75 and 100, where
            // integer 1/4 would give 0. An empty folder skips the loop, so nothing is divided by
            // zero.
            decimal iLoop = files.Count();
            decimal pr = 0;

            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);

                pr++;

                worker.ReportProgress((int)((pr / iLoop) * 100));
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {

                // After each subfolder's own file reports, the bar jumps to the share of
                // subfolders done at this level, so it can move backwards.
                iLoop = dirs.Count();
                pr = 0;

                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);

                    pr++;
                    worker.ReportProgress((int)((pr / iLoop) * 100));
                }
            }
        }

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException while the worker is still busy, so a
        /// second call must wait for the first to finish.
        /// </summary>
        public void Dzialaj(string s, string d)
        {
            source = s;
            destination = d;
            worker.RunWorkerAsync();
        }
    }
}
