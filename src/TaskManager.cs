/*
 * Runs queued tasks one after another, starting the next only when the previous one raises
 * OnCompleted, and publishes progress and the current task through PropertyChanged. Tasks write
 * PercentCompleted, CurrentTask, Error and Exception back into this object from their worker
 * threads. Each completion re-enters ThreadProc, which either starts the next task or ends the run
 * by raising one of OnFinish, OnCancel or OnError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Talmevik.MultiThreadProgressDialog
{
    public class TaskManager : INotifyPropertyChanged
	{
        private bool _cancel;
        private byte _percentCompleted;
        private BaseTask _currentTask;
        private Queue<BaseTask> _tasks;

        /// <summary>
        /// Values of 100 or more are stored as 100. Example: factors 30, 30 and 50 give totals of
        /// 30, 60 and then 110, which is stored as 100.
        /// </summary>
        public byte PercentCompleted
        {
            get { return _percentCompleted; }
            set { 
                if (value < 100) {
                    _percentCompleted = value;
                }
                else 
                {
                    _percentCompleted = 100;
                }

                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PercentCompleted"));
            }
        }

        public BaseTask CurrentTask
        {
            get { return _currentTask; }
            set { 
                _currentTask = value;

                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentTask"));
            }
        }

        public event EventHandler OnFinish;
        public event EventHandler OnCancel;
        public event EventHandler<TaskEventArgs> OnError;

        private bool _error;
        private Exception _exception;

        public bool Error
        {
            get { return _error; }
            set { _error = value; }
        }

        public Exception Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }
        
        public TaskManager() 
        {
            _cancel = false;
            _error = false;
            PercentCompleted = 0;
            _tasks = new Queue<BaseTask>();
            _error = false;
            _exception = null;
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_tasks.Count == 0)
            {
                if (OnFinish != null)
                {
                    OnFinish(this, EventArgs.Empty);
                }
            }
            else 
            {
                if (_cancel && OnCancel != null)
                {
                    OnCancel(this, EventArgs.Empty);
                }
            }
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            if (_tasks.Count > 0)
            {
                BaseTask t = _tasks.Dequeue();
                t.OnCompleted += new EventHandler(OnCompleted);
                t.Start();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public void AddTask(BaseTask task)
        {
            task.Boss = this;
            _tasks.Enqueue(task);
        }

        public void ClearAll()
        {
            _tasks.Clear();
        }


        private void ThreadProc()
        {
            // A new task starts only while tasks remain and neither Cancel nor a task failure has
            // been recorded, so Cancel lets the running task finish and takes effect at this next
            // hand-off.
            if (_tasks.Count > 0 && _cancel == false && _error == false)
            {
                BaseTask t = _tasks.Dequeue();
                // Removing the handler first keeps a task that is queued and run again from
                // calling OnCompleted on this manager twice; delegate removal matches on target
                // and method.
                t.OnCompleted -= new EventHandler(OnCompleted);
                t.OnCompleted += new EventHandler(OnCompleted);
                this.CurrentTask = t;
                t.Start();
            }
            else 
            {
                // An empty queue without an error counts as finished even if Cancel was called,
                // for example when Cancel arrives while the last task is running.
                if (_tasks.Count == 0 && _error == false)
                {

                    if (OnFinish != null)
                    {
                        OnFinish(this, EventArgs.Empty);
                    }

                }
                else
                {
                    // When a cancel and an error are both recorded, OnCancel is raised.
                    if (_cancel)
                    {
                        if (OnCancel != null)
                        {
                            OnCancel(this, EventArgs.Empty);
                        }
                    }
                    else if (_error)
                    {
                        if (OnError != null)
                        {
                            // CurrentTask still refers to the failed task here, because that
                            // task's completion is what led to this call.
                            OnError(this, new TaskEventArgs(this.CurrentTask) { Exception = _exception });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cancel and error state of a previous run before the first task is dequeued;
        /// PercentCompleted keeps its last value.
        /// </summary>
        public void Start()
        {
            _cancel = false;
            _error = false;
            _exception = null;
            this.ThreadProc();
        }

        private void OnCompleted(object sender, EventArgs e)
        {
            this.ThreadProc();
        }

        public void Cancel()
        {
            _cancel = true;
        }

    }
}
