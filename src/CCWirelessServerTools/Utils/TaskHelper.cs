/*
 * Reports faulted tasks by showing the task's exception in an error message box whose title names
 * the caller-supplied source.
 */
using System.Threading.Tasks;
using System.Windows;
 
namespace CCWirelessServerToolsBase.Utils
{
    public static class TaskHelper
    {
        public static void HandleExceptions(this Task task, string source)
        {
            // The two Not flags leave only the faulted outcome, so t.Exception is set; the
            // continuation task itself is not returned.
            task.ContinueWith(t =>
                               MessageBox.Show(t.Exception.ToString(),
                                               string.Format(
                                                   "Unhandled exception in Task started from {0}",
                                                   source), MessageBoxButton.OK, MessageBoxImage.Error),
                               TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled |
                               TaskContinuationOptions.NotOnRanToCompletion);
        }
    }
}
