/*
 * Shows the name of the running task and a progress bar for a private TaskManager, and passes that
 * manager's finish, cancel and error events on to its own subscribers. Tasks are added, started
 * and cancelled through this control's methods. Property changes can arrive from a task's worker
 * thread, so updates from there are posted to the UI thread with BeginInvoke, while updates
 * already on the UI thread set the controls directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talmevik.MultiThreadProgressDialog
{
    public class ProgressCtrl : UserControl
    {
        private TaskManager _manager;

        public event EventHandler OnFinish;
        public event EventHandler OnCancel;
        public event EventHandler<TaskEventArgs> OnError;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbTaskName;
        private ProgressBar progressBar1;

        public ProgressCtrl() : base()
        {
            InitializeComponent();
            _manager = new TaskManager();
            _manager.PropertyChanged += new PropertyChangedEventHandler(Manager_PropertyChanged);
            _manager.OnFinish += new EventHandler(manager_OnFinish);
            _manager.OnCancel += new EventHandler(manager_OnCancel);
            _manager.OnError += new EventHandler<TaskEventArgs>(manager_OnError);
        }

        /// <summary>
        /// The manager is forwarded as sender, so handlers see the TaskManager rather than this
        /// control.
        /// </summary>
        private void manager_OnError(object sender, TaskEventArgs e)
        {
            if (OnError != null)
            {
                OnError(sender, e);
            }
        }

        private void manager_OnCancel(object sender, EventArgs e)
        {
            if (OnCancel != null)
            {
                OnCancel(sender, EventArgs.Empty);
            }
        }

        private void manager_OnFinish(object sender, EventArgs e)
        {
            if (OnFinish != null)
            {
                OnFinish(sender, EventArgs.Empty);
            }
        }

        private void SetProgressValue(byte val)
        {
            progressBar1.Value = val;
        }

        private void SetTaskName(string name)
        {
            lbTaskName.Text = name;
        }

        /// <summary>
        /// PercentCompleted is raised from a task's worker thread in BaseTask.OnDoWork, while
        /// CurrentTask is raised both there and from the manager's ThreadProc, so this handler can
        /// run on either thread.
        /// </summary>
        private void Manager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TaskManager manager = sender as TaskManager;
            if (e.PropertyName == "PercentCompleted")
            {
                if (progressBar1.InvokeRequired)
                {
                    Action<byte> setProgressValue = this.SetProgressValue;
                    // The percentage is read now and passed as the delegate's argument, so the bar
                    // shows the value at the time of this change even if it moves again before the
                    // UI thread runs the delegate.
                    progressBar1.BeginInvoke(setProgressValue, manager.PercentCompleted);
                }
                else
                {
                    // The bar keeps its default 0 to 100 range, which matches the manager's cap at
                    // 100.
                    progressBar1.Value = manager.PercentCompleted;
                }
            }
            else if (e.PropertyName == "CurrentTask")
            {
                if (lbTaskName.InvokeRequired)
                {
                    Action<string> setTaskName = this.SetTaskName;
                    lbTaskName.BeginInvoke(setTaskName, manager.CurrentTask.Name);
                }
                else
                {
                    lbTaskName.Text = manager.CurrentTask.Name;
                }
            }
        }

        public void AddTask(BaseTask t)
        {
            _manager.AddTask(t);
        }

        public void Start()
        {
            _manager.Start();
        }

        public void Cancel()
        {
            _manager.Cancel();
        }

        /// <summary>
        /// Empties only the queue of waiting tasks; a task already started keeps running, and at
        /// the next hand-off the manager finds the queue empty and raises OnFinish unless an error
        /// was recorded.
        /// </summary>
        public void ClearTasks()
        {
            _manager.ClearAll();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbTaskName = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lbTaskName
            // 
            this.lbTaskName.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbTaskName.Location = new System.Drawing.Point(3, 3);
            this.lbTaskName.Name = "lbTaskName";
            this.lbTaskName.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.lbTaskName.Size = new System.Drawing.Size(315, 19);
            this.lbTaskName.TabIndex = 0;
            this.lbTaskName.Text = "label1";
            this.lbTaskName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBar1.Location = new System.Drawing.Point(3, 22);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(315, 15);
            this.progressBar1.TabIndex = 1;
            // 
            // ProgressCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lbTaskName);
            this.Name = "ProgressCtrl";
            this.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.Size = new System.Drawing.Size(321, 37);
            this.ResumeLayout(false);
        }
    }
}
