/*
 * Progress window whose bar shows CurrentIteration as a percentage of the count given to the
 * constructor. Callers update CurrentIteration, and a background thread pushes the value to the
 * bar every 200 ms.
 */
using System;
using System.Threading;
using System.Windows;

namespace telsaVan.View
{
    public partial class W_ProgressBar : Window
    {
        private int vrcTotalCount;
        private Thread vrlThread;

        public W_ProgressBar(int vrpCount)
        {
            InitializeComponent();
            vrcTotalCount = vrpCount;
            CurrentIteration = 0;
            vrlThread = new Thread(new ThreadStart(worker_DoWork));
            // As a background thread, the refresh loop does not keep the process alive after the
            // foreground threads end.
            vrlThread.IsBackground = true;
            vrlThread.Start();
        }

        public int CurrentIteration { get; set; }
       
        private void worker_DoWork()
        {
            while (true) 
            {
                // pbStatus belongs to the UI thread, so the update is marshalled there through the
                // dispatcher.
                pbStatus.Dispatcher.Invoke(
                    new UpdateProgressCallback(this.SetProgress));
                Thread.Sleep(200);
            }
        }

        private void SetProgress()
        {
            // The percentage is rounded down: 3 of 8 gives 37.5, shown as 37.
            pbStatus.Value = Convert.ToInt32(Math.Floor(((float)CurrentIteration / (float)vrcTotalCount) * 100));
        }
    }
}
