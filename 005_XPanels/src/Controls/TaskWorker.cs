/*
 * Runs a stored Func<object> as a Task through a scheduler captured from the creating thread's
 * synchronization context, so the work executes on that context rather than on the thread pool.
 * The function comes either from the constructor, which also requires dispatcher access, or from
 * ReloadFunction, and it must be set before RunAsyncTask is called.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;

namespace XPanels.Controls
{
    public class TaskWorker
    {
        #region Fields
        public readonly CancellationToken cancellationToken = new CancellationTokenSource().Token;
        /// <summary>
        /// Field initializers run before either constructor, so a TaskWorker must be created on a
        /// thread that has a synchronization context, or FromCurrentSynchronizationContext throws.
        /// </summary>
        public readonly TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();

        private Func<object> function = null;
        #endregion

        #region Constructor
        public TaskWorker()
        {

        }

        public TaskWorker(Func<object> func)
        {
            if (!Application.Current.Dispatcher.CheckAccess()) throw new InvalidOperationException("Access denied!");

            function = func;
            this.cancellationToken.Register(() => MessageBox.Show("Request was cancelled!"));
        }
        #endregion

        #region Methods
        public Task<object> RunAsyncTask()
        {
            if (function == null) throw new InvalidOperationException("Functions is null!");

            return System.Threading.Tasks.Task.Factory.StartNew<object>(() => function.Invoke()
                                                                        , cancellationToken
                                                                        , TaskCreationOptions.None
                                                                        , this.scheduler);
        }

        public void ReloadFunction(Func<object> func)
        {
            if (func == null) throw new InvalidOperationException("Functions is null!");
            function = func;
        }
        #endregion
    }
}
