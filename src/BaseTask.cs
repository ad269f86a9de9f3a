/*
 * Wraps one unit of work in a BackgroundWorker so it runs off the calling thread and reports its
 * outcome through events. When a TaskManager is set as Boss, the worker thread marks the task as
 * current, adds the task's Factor to the boss's progress after the action returns, and stores any
 * exception on the boss instead of letting it escape the worker. The completion handler then turns
 * the worker's result into OnCompleted, OnCanceled or OnError.
 */
using System;
using System.ComponentModel;

namespace Talmevik.MultiThreadProgressDialog
{
    public class BaseTask
    {
        private Action _task;

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        protected BackgroundWorker _worker;
        /// <summary>
        /// Share of the overall percentage this task adds when its action returns normally; the
        /// manager stores any total of 100 or more as 100.
        /// </summary>
        protected byte _factor;

        public byte Factor
        {
            get { return _factor; }
        }
        private TaskManager _boss;

        public TaskManager Boss
        {
            get { return _boss; }
            set { _boss = value; }
        }
		public event EventHandler OnCanceled;
        public event EventHandler OnCompleted;
        public event EventHandler OnError;

        public BaseTask(string name, byte factor, Action task)
        {
            _boss = null;
            _factor = factor;
            _name = name;
            _task = task;
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(OnDoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
        }



		/// <summary>
		/// Runs on the thread that started the worker when that thread has a synchronization
		/// context. Because OnDoWork catches exceptions, a failed action still arrives here as not
		/// cancelled and raises OnCompleted; the failure shows only through the boss's Error flag.
		/// </summary>
		protected virtual void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				if (e.Error != null)
				{
					if (OnError != null)
					{
						OnError(this, EventArgs.Empty);
					}
				}
				else if (OnCanceled != null)
				{
					OnCanceled(this, EventArgs.Empty);
				}
			}
			else if (OnCompleted != null)
			{
				OnCompleted(this, EventArgs.Empty);
			}
		}
		
		protected virtual void OnDoWork(object sender, DoWorkEventArgs e)
        {
			// Cancellation is checked only before the action begins; once _task is running it is
			// not interrupted.
			if (_worker.CancellationPending)
			{
				e.Cancel = true;
				return;
			}
            if (_boss != null)
            {
                _boss.CurrentTask = this;
            }
            try {
                _task();
                if (_boss != null)
                {
                    _boss.PercentCompleted += this.Factor;
                }
            }
            catch(Exception ex)
            {
                if (_boss != null)
                {
                    _boss.Error = true;
                    _boss.Exception = ex;
                }
            }
        }

        public virtual void Start()
        {
            _worker.RunWorkerAsync();
        }
		
		public virtual void Cancel()
		{
			_worker.CancelAsync();
		}

        public override string ToString()
        {
            return this.Name;
        }
    }
}
