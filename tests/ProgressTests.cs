/*
 * Exercises the progress dialog, the progress control, the task manager and single tasks by
 * running small named tasks and checking which ran, in what order, and how each run ended. Every
 * form is run through one shared STA thread that takes bodies from a queue one after another, and
 * parallel test runs are switched off for the assembly. The test thread and that UI thread meet on
 * ManualResetEvents, and every wait is bounded by Wait, so a hang fails the test instead of
 * blocking. Manager-only tests skip the UI thread and use Run, which waits for whichever end event
 * fires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talmevik.MultiThreadProgressDialog.Tests
{
    public class ProgressTests
    {
        /// <summary>
        /// A hang in a dialog or task turns into a failed assertion after this long.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Task actions run on worker threads, so writes to this list are locked. xUnit builds a
        /// new instance per test, so the list starts empty each time.
        /// </summary>
        private readonly List<string> _ran = new List<string>();

        private BaseTask Task(string name, byte factor)
        {
            return new BaseTask(name, factor, delegate { lock (_ran) { _ran.Add(name); } });
        }

        /// <summary>
        /// Mono's WinForms marshals to the first thread that ran a message loop, so every form of
        /// these tests runs on one STA thread, one body after another.
        /// </summary>
        private static readonly BlockingCollection<ThreadStart> UiQueue = StartUiThread();

        /// <summary>
        /// The loop blocks while the queue is empty and runs bodies strictly in arrival order. The
        /// thread is a background thread so it does not keep the process alive, and it is STA
        /// because WinForms needs that.
        /// </summary>
        private static BlockingCollection<ThreadStart> StartUiThread()
        {
            BlockingCollection<ThreadStart> queue = new BlockingCollection<ThreadStart>();
            Thread thread = new Thread(delegate ()
            {
                foreach (ThreadStart body in queue.GetConsumingEnumerable())
                {
                    body();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        /// <summary>
        /// The finally sets the event even when the body throws, so the caller's WaitOne still
        /// returns.
        /// </summary>
        private static ManualResetEvent OnUi(ThreadStart body)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            UiQueue.Add(delegate { try { body(); } finally { done.Set(); } });
            return done;
        }

        /// <summary>
        /// Starts the manager and returns the name of the event it ended with.
        /// </summary>
        private static string Run(TaskManager manager)
        {
            string outcome = null;
            ManualResetEvent ended = new ManualResetEvent(false);
            // Each handler stores its outcome before setting the event, so the value is already in
            // place when WaitOne returns.
            manager.OnFinish += new EventHandler(delegate { outcome = "finish"; ended.Set(); });
            manager.OnCancel += new EventHandler(delegate { outcome = "cancel"; ended.Set(); });
            manager.OnError += new EventHandler<TaskEventArgs>(delegate { outcome = "error"; ended.Set(); });
            manager.Start();
            Assert.True(ended.WaitOne(Wait), "the manager did not end");
            return outcome;
        }

        [Fact]
        public void DialogRunsEveryTaskInOrderAndClosesWithOk()
        {
            bool finished = false;
            DialogResult result = DialogResult.None;
            // ShowDialog blocks the UI thread until the dialog closes, so WaitOne returns only
            // after the run has ended, and the captured locals can then be read.
            Assert.True(OnUi(delegate
            {
                frmProgressDlg dlg = new frmProgressDlg();
                dlg.AddTask(Task("copy", 30));
                dlg.AddTask(Task("index", 30));
                dlg.AddTask(Task("upload", 40));
                dlg.OnFinish += new EventHandler(delegate { finished = true; });
                result = dlg.ShowDialog();
            }).WaitOne(Wait));
            // The exact order shows the tasks ran one after another in the order they were added.
            Assert.Equal(new[] { "copy", "index", "upload" }, _ran);
            Assert.True(finished);
            Assert.Equal(DialogResult.OK, result);
        }

        [Fact]
        public void DialogStopsAtAFailingTaskAndClosesWithAbort()
        {
            InvalidOperationException thrown = new InvalidOperationException("disk full");
            // Throwing this exact instance lets the check below compare by reference.
            BaseTask failing = new BaseTask("index", 30, delegate { throw thrown; });
            object sender = null;
            TaskEventArgs args = null;
            DialogResult result = DialogResult.None;
            Assert.True(OnUi(delegate
            {
                frmProgressDlg dlg = new frmProgressDlg();
                dlg.AddTask(Task("copy", 30));
                dlg.AddTask(failing);
                dlg.AddTask(Task("upload", 40));
                dlg.OnError += new EventHandler<TaskEventArgs>(delegate (object s, TaskEventArgs e) { sender = s; args = e; });
                result = dlg.ShowDialog();
            }).WaitOne(Wait));
            // Only copy is recorded, so upload never started after index failed.
            Assert.Equal(new[] { "copy" }, _ran);
            Assert.Same(failing, args.Task);
            Assert.Same(thrown, ((TaskManager)sender).Exception);
            Assert.Equal(DialogResult.Abort, result);
        }

        [Fact]
        public void DialogCancelLetsTheRunningTaskEndAndStartsNoOther()
        {
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            frmProgressDlg dlg = null;
            bool canceled = false;
            DialogResult result = DialogResult.None;
            // The test does not wait on this event yet, because it has to call Cancel while the
            // first task is still blocked.
            ManualResetEvent done = OnUi(delegate
            {
                dlg = new frmProgressDlg();
                // The action signals started and then blocks on release, holding the manager
                // inside the first task.
                dlg.AddTask(new BaseTask("copy", 50, delegate { started.Set(); release.WaitOne(Wait); _ran.Add("copy"); }));
                dlg.AddTask(Task("upload", 50));
                dlg.OnCancel += new EventHandler(delegate { canceled = true; });
                result = dlg.ShowDialog();
            });
            Assert.True(started.WaitOne(Wait));
            // The cancel request arrives mid-task. Once released, copy finishes, upload is never
            // started, and the dialog closes with Cancel.
            dlg.Cancel();
            release.Set();
            Assert.True(done.WaitOne(Wait));
            Assert.Equal(new[] { "copy" }, _ran);
            Assert.True(canceled);
            Assert.Equal(DialogResult.Cancel, result);
        }

        [Fact]
        public void ProgressCtrlShowsTheRunningTaskAndThePercentageSoFar()
        {
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            Form form = null;
            ProgressCtrl ctrl = null;
            bool finished = false;
            ManualResetEvent done = OnUi(delegate
            {
                form = new Form();
                ctrl = new ProgressCtrl();
                form.Controls.Add(ctrl);
                ctrl.AddTask(Task("copy", 40));
                ctrl.AddTask(new BaseTask("upload", 60, delegate { started.Set(); release.WaitOne(Wait); }));
                // BeginInvoke queues Close onto the form's thread, so Application.Run returns and
                // the done event gets set.
                ctrl.OnFinish += new EventHandler(delegate { finished = true; form.BeginInvoke(new MethodInvoker(form.Close)); });
                // Starting in Load means the form is already being shown when the tasks begin.
                form.Load += new EventHandler(delegate { ctrl.Start(); });
                Application.Run(form);
            });
            Assert.True(started.WaitOne(Wait));
            // This reads the controls on the UI thread while upload is blocked. By then copy's 40
            // has been counted and upload's 60 has not, so the label and bar show "upload 40".
            string shown = (string)form.Invoke(new Func<string>(delegate
            {
                return ctrl.Controls.Find("lbTaskName", false)[0].Text + " "
                    + ((ProgressBar)ctrl.Controls.Find("progressBar1", false)[0]).Value;
            }));
            release.Set();
            Assert.True(done.WaitOne(Wait));
            Assert.Equal("upload 40", shown);
            Assert.True(finished);
        }

        [Fact]
        public void TaskManagerNamesTheCurrentTaskAndAddsItsFactor()
        {
            TaskManager manager = new TaskManager();
            List<string> changes = new List<string>();
            // Notifications may arrive from worker threads, hence the lock. Each one records
            // either the task name or the current percentage.
            manager.PropertyChanged += new PropertyChangedEventHandler(delegate (object s, PropertyChangedEventArgs e)
            {
                lock (changes)
                {
                    changes.Add(e.PropertyName + "=" + (e.PropertyName == "CurrentTask" ? manager.CurrentTask.Name : manager.PercentCompleted.ToString()));
                }
            });
            manager.AddTask(Task("copy", 30));
            manager.AddTask(Task("upload", 40));
            Assert.Equal("finish", Run(manager));
            Assert.Contains("CurrentTask=copy", changes);
            Assert.Contains("PercentCompleted=30", changes);
            Assert.Contains("CurrentTask=upload", changes);
            // The final notification is 30 + 40 = 70, with none after it.
            Assert.Equal("PercentCompleted=70", changes[changes.Count - 1]);
        }

        [Fact]
        public void BaseTaskRunsItsActionOnAnotherThread()
        {
            // worker starts as the test thread's id and only changes if the action runs, so the
            // inequality proves the action ran on another thread.
            int worker = Thread.CurrentThread.ManagedThreadId;
            ManualResetEvent completed = new ManualResetEvent(false);
            BaseTask task = new BaseTask("copy", 10, delegate { worker = Thread.CurrentThread.ManagedThreadId; });
            task.OnCompleted += new EventHandler(delegate { completed.Set(); });
            task.Start();
            Assert.True(completed.WaitOne(Wait));
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, worker);
        }

        [Fact]
        public void FactorsSummingPast100GiveAFullBar()
        {
            TaskManager manager = new TaskManager();
            manager.AddTask(Task("copy", 60));
            manager.AddTask(Task("upload", 60));
            Assert.Equal("finish", Run(manager));
            // The factors add up to 120, but the reported percentage stops at 100.
            Assert.Equal(100, manager.PercentCompleted);
        }

        [Fact]
        public void AnEmptiedQueueFinishesAtOnceWithNoTaskRun()
        {
            DialogResult result = DialogResult.None;
            Assert.True(OnUi(delegate
            {
                frmProgressDlg dlg = new frmProgressDlg();
                dlg.AddTask(Task("copy", 100));
                // After clearing, the dialog has nothing to run and still closes with OK.
                dlg.ClearTasks();
                result = dlg.ShowDialog();
            }).WaitOne(Wait));
            Assert.Empty(_ran);
            Assert.Equal(DialogResult.OK, result);
        }

        [Fact]
        public void CancelDuringTheLastTaskStillFinishes()
        {
            TaskManager manager = new TaskManager();
            // The only task, which is also the last, cancels its own manager, yet the run is still
            // expected to end with OnFinish rather than OnCancel.
            manager.AddTask(new BaseTask("copy", 100, delegate { manager.Cancel(); }));
            Assert.Equal("finish", Run(manager));
        }

        [Fact]
        public void SecondStartAfterAnErrorGoesOnFromThePercentageReached()
        {
            TaskManager manager = new TaskManager();
            manager.AddTask(Task("copy", 30));
            manager.AddTask(new BaseTask("index", 30, delegate { throw new InvalidOperationException(); }));
            manager.AddTask(Task("upload", 40));
            Assert.Equal("error", Run(manager));
            // The second Start neither repeats copy nor retries index, which would fail again. It
            // runs only upload, so the total is 30 + 40 = 70, index's 30 is never added, and Error
            // is cleared.
            Assert.Equal("finish", Run(manager));
            Assert.Equal(new[] { "copy", "upload" }, _ran);
            Assert.Equal(70, manager.PercentCompleted);
            Assert.False(manager.Error);
        }
    }
}
