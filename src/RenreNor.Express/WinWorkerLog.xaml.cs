/*
 * Modal dialog that runs a caller-built BackgroundWorker and shows its StatusMessage reports as a
 * styled, scrolling log. The caller attaches DoWork and enables progress reporting but does not
 * start the worker; this window starts it on Loaded. On completion the Abort button is swapped for
 * Close and Success records whether the work finished normally. The four message styles are looked
 * up once in the constructor and applied per line.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.Express.Properties;

namespace RenreNor.Express
{
    /// <summary>
    /// Interaction logic for WinWorkerLog.xaml
    /// </summary>
    public partial class WinWorkerLog : Window
    {
        #region Properties

        Style styError;
        Style stySuccess;
        Style styStatus;
        Style styOther;

        BackgroundWorker worker;
        bool success;

        /// <summary>
        /// True only when the worker finished without an exception and was not cancelled.
        /// </summary>
        public bool Success { get { return this.success; } }
        #endregion
        #region Constructor

        public WinWorkerLog(string caption, BackgroundWorker worker)
        {
            InitializeComponent();
            
            this.Title = caption;

            this.worker = worker;
            // Handlers are attached before the worker starts, so no report is missed; user states
            // other than StatusMessage are ignored.
            this.worker.ProgressChanged += new ProgressChangedEventHandler((s, pce) =>
            {
                if (pce.UserState is StatusMessage)
                {
                    StatusMessage message = pce.UserState as StatusMessage;
                    LogText(message.Message, message.MessageType);
                }
            });
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, rwe) =>
            {
                // An error leaves success false, and so does a cancelled run.
                if (rwe.Error != null)
                {
                    DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
                }
                else if (!rwe.Cancelled)
                {
                    success = true;
                }

                this.prgStatus.Visibility = Visibility.Collapsed;
                this.btnAbort.Visibility = Visibility.Hidden;
                this.btnClose.Visibility = Visibility.Visible;

                txtProgress.Focus();
                // Forces command re-evaluation so Abort reflects the finished worker immediately.
                CommandManager.InvalidateRequerySuggested();
            });

            // FindResource throws if a key is missing; a resource that is not a Style yields null.
            styError = FindResource("ErrorStyle") as Style;
            stySuccess = FindResource("SuccessStyle") as Style;
            styStatus = FindResource("StatusStyle") as Style;
            styOther = FindResource("OtherStyle") as Style;
        }
        #endregion

        #region Controls

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtProgress.Inlines.Clear();
            prgStatus.Visibility = Visibility.Visible;
            btnClose.Visibility = Visibility.Hidden;
            btnAbort.Visibility = Visibility.Visible;

            // Start Worker
            worker.RunWorkerAsync();
        }

        private void CanExecuteAbort(object sender, CanExecuteRoutedEventArgs e)
        {
            // Abort is available only when the worker opted into cancellation and no cancel
            // request is pending.
            e.CanExecute = worker != null && worker.IsBusy && worker.WorkerSupportsCancellation && !worker.CancellationPending;
        }

        private void Abort(object sender, RoutedEventArgs e)
        {
            if (worker != null && worker.IsBusy && worker.WorkerSupportsCancellation)
            {
                try
                {
                    // CancelAsync only sets CancellationPending; the DoWork code must check it to
                    // stop. Any exception here is ignored.
                    worker.CancelAsync();
                }
                catch { }
            }
        }

        #endregion
        
        #region Methods

        private void LogText(string text, StatusMessage.StatusMessageType type)
        {
            // Each message becomes one line; a type matching no case keeps the default style.
            Run message = new Run(text + "\n");

            switch (type)
            {
                case StatusMessage.StatusMessageType.Error:
                    message.Style = styError;
                    break;
                case StatusMessage.StatusMessageType.Success:
                    message.Style = stySuccess;
                    break;
                case StatusMessage.StatusMessageType.Status:
                    message.Style = styStatus;
                    break;
                case StatusMessage.StatusMessageType.Other:
                    message.Style = styOther;
                    break;
            }
            txtProgress.Inlines.Add(new Span(message));
            // Keeps the newest line in view.
            rtbProgress.ScrollToEnd();
        }
        #endregion

        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
