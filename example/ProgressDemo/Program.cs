/*
 * Builds a progress dialog with one task per command-line argument, where each task sleeps about a
 * second, or throws if its argument starts with "fail". It then hooks console handlers to the
 * finish, cancel and error events, shows the dialog modally and prints the dialog result it closed
 * with.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Talmevik.MultiThreadProgressDialog.Demo
{
    /// <summary>
    /// Shows frmProgressDlg with one task per argument: each takes about a second, and one whose
    /// name begins with "fail" throws instead.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            frmProgressDlg dlg = new frmProgressDlg();
            foreach (string name in args)
            {
                // Each task gets 100 / args.Length percent, integer-divided, so three arguments
                // give 33 each and the bar tops out at 99. The delegate captures this pass's name,
                // because each foreach pass has its own variable.
                dlg.AddTask(new BaseTask(name, (byte)(100 / args.Length), delegate
                {
                    if (name.StartsWith("fail"))
                    {
                        throw new InvalidOperationException(name + " could not be done");
                    }
                    Thread.Sleep(1000);
                }));
            }
            dlg.OnFinish += new EventHandler(dlg_OnFinish);
            dlg.OnCancel += new EventHandler(dlg_OnCancel);
            dlg.OnError += new EventHandler<TaskEventArgs>(dlg_OnError);
            Console.WriteLine(dlg.ShowDialog());
        }

        private static void dlg_OnFinish(object sender, EventArgs e)
        {
            Console.WriteLine("All tasks finished");
        }

        private static void dlg_OnCancel(object sender, EventArgs e)
        {
            Console.WriteLine("Canceled");
        }

        private static void dlg_OnError(object sender, TaskEventArgs e)
        {
            // The sender is the TaskManager rather than the dialog, and it holds the exception the
            // failed task threw.
            Console.WriteLine("Task {0} failed: {1}", e.Task.Name, ((TaskManager)sender).Exception.Message);
        }
    }
}
