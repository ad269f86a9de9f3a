/*
 * Event data naming a task, with an exception filled in when that task failed.
 */
using System;

namespace Talmevik.MultiThreadProgressDialog
{
    public class TaskEventArgs : EventArgs
    {
        public BaseTask Task { get; private set; }
        public TaskEventArgs(BaseTask t) : base()
        {
            Task = t;
        }

        public Exception Exception { get; set; }
    }
}
