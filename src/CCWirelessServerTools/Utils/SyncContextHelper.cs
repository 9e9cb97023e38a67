/*
 * Wraps async and timer callbacks so they run on the SynchronizationContext that was current when
 * wrapped, posted asynchronously; with no current context the original delegate is returned
 * unchanged.
 */
using System;
using System.Threading;

namespace CCWirelessServerToolsBase.Utils
{
	public static class SyncContextHelper
	{
		public static AsyncCallback SyncContextCallback(this AsyncCallback callback)
		{
			// Captured now, so wrap on the thread whose context should later run the callback.
			var sc = SynchronizationContext.Current;
			if (sc == null)
			    return callback;

			return asyncResult => sc.Post(result => callback((IAsyncResult)result), asyncResult);
		}

		public static TimerCallback SyncContextTimerCallback(this TimerCallback callback)
		{
		    var sc = SynchronizationContext.Current;
		    if (sc == null)
		        return callback;

			return state => sc.Post(result => callback(result), state);
		}
	}
}
