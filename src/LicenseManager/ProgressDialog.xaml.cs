/*
 * Shows a modal wait dialog while a BackgroundWorker runs the caller's method, and hides it when
 * the work ends. A 500 ms timer sets a minimum display time. If the work completes before the
 * timer fires, HideDialog only records closePending and the timer handler hides the window later;
 * otherwise the window is hidden at once. The flags initialized and closePending are shared by the
 * timer thread and the UI thread, so they are read and written under lockObject. The completion
 * event is raised on the UI thread before the dialog hides.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace LicenseManager
{
   /// <summary>
   /// Interaction logic for ProgressDialog.xaml
   /// </summary>
   public partial class ProgressDialog : Window
   {
      /// <summary>
      /// Construct a new instance of the dialog
      /// </summary>
      public ProgressDialog()
      {
         InitializeComponent();

         // initialize the hide timer
         hideTimer = new System.Timers.Timer();
         // The interval is in milliseconds, and System.Timers.Timer raises Elapsed on a
         // thread-pool thread, not the UI thread.
         hideTimer.Interval = 500;
         hideTimer.Elapsed += new ElapsedEventHandler(hideTimer_Elapsed);
      }

      /// <summary>
      /// Raised when the background work is completed
      /// </summary>
      public event RunWorkerCompletedEventHandler WorkCompleted;

      /// <summary>
      /// Handle expiration of hide timer - hide the dialog
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void hideTimer_Elapsed(object sender, ElapsedEventArgs e)
      {
         hideTimer.Stop();
         lock(lockObject)
         {
            initialized = true;
            if (closePending)
            {
               // Hide must run on the UI thread; the timer thread queues it with
               // Dispatcher.BeginInvoke, so it never waits there while holding the lock.
               this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                       this.Hide();
                    }));
            }
         }
      }

      /// <summary>
      /// Show the dialog - and start the background worker
      /// </summary>
      /// <param name="owner"></param>
      /// <param name="message"></param>
      /// <param name="workerMethod"></param>
      /// <param name="argument"></param>
      public void ShowDialog(Window owner, string message, 
                              DoWorkEventHandler workerMethod, object argument)
      {
         Owner = owner;
         initialized = false;
         closePending = false;
         textBlockMessage.Text = message;
         worker = new BackgroundWorker();
         worker.DoWork += workerMethod;
         worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkCompleted);
         // The worker starts before the blocking ShowDialog call below, which does not return
         // until the window is hidden.
         worker.RunWorkerAsync(argument);
         hideTimer.Start();
         this.ShowDialog();
      }

      /// <summary>
      /// Hide the dialog after a short delay
      /// </summary>
      public void HideDialog()
      {
         lock (lockObject)
         {
            if (initialized) 
            {
               Hide();
            }
            else 
            {
               closePending = true;
            }
         }
      }

      /// <summary>
      /// Handle completion of the background work - invoke any subscribers on main thread
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      void OnWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         // Marshals to the UI thread so subscribers can touch controls; they run before
         // HideDialog, while the dialog is still shown.
         this.Dispatcher.Invoke(new System.Action(() =>
            {
               if (WorkCompleted != null)
               {
                  WorkCompleted(this, e);
               }
               HideDialog();
            }));
      }

      #region -------------------- private variables ------------------

      private Timer hideTimer;
      private bool initialized = false;
      private bool closePending = false;
      private BackgroundWorker worker;
      private readonly object lockObject = new object();

      #endregion

   }
}
