/*
 * Shows a ProgressCtrl in a dialog: tasks are added beforehand, the run starts when the form
 * loads, and the form's own OnFinish, OnCancel and OnError events are raised before DialogResult
 * is set to OK, Cancel or Abort. When the form is shown with ShowDialog, setting DialogResult
 * closes it.
 */
using System;
using System.Windows.Forms;

namespace Talmevik.MultiThreadProgressDialog
{
    public partial class frmProgressDlg : Form
    {
        public event EventHandler OnFinish;
        public event EventHandler OnCancel;
        public event EventHandler<TaskEventArgs> OnError;

        public frmProgressDlg() : base()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
            progressCtrl1.OnFinish += new EventHandler(progressCtrl1_OnFinish);
            progressCtrl1.OnCancel += new EventHandler(progressCtrl1_OnCancel);
            progressCtrl1.OnError += new EventHandler<TaskEventArgs>(progressCtrl1_OnError);
        }

        /// <summary>
        /// Abort marks failure; the args carry the failed task and its exception.
        /// </summary>
        private void progressCtrl1_OnError(object sender, TaskEventArgs e)
        {
            if (OnError != null)
            {
                OnError(sender, e);
            }
            DialogResult = DialogResult.Abort;
        }

        public void AddTask(BaseTask t)
        {
            progressCtrl1.AddTask(t);
        }

        /// <summary>
        /// The dialog closes at once while the task already running continues in the background; at
        /// the next hand-off the manager raises OnCancel, which sets Cancel again.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            progressCtrl1.Cancel();
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The run is tied to the form loading, so the first task is dequeued and started from the
        /// UI thread.
        /// </summary>
        private void frmProgressDlg_Load(object sender, EventArgs e)
        {
            progressCtrl1.Start();
        }

        public void Cancel()
        {
            progressCtrl1.Cancel();
        }

        public void ClearTasks()
        {
            progressCtrl1.ClearTasks();
        }

        private void progressCtrl1_OnFinish(object sender, EventArgs e)
        {
            if (OnFinish != null)
            {
                OnFinish(this, EventArgs.Empty);
            }
            DialogResult = DialogResult.OK;
        }

        private void progressCtrl1_OnCancel(object sender, EventArgs e)
        {
            if (OnCancel != null)
            {
                OnCancel(this, EventArgs.Empty);
            }
            DialogResult = DialogResult.Cancel;
        }
    }
}
