/*
 * Tests ServerConnectionViewModelBase against a real loopback TcpListener. ToolViewModel logs each
 * ConnectionState seen on PropertyChanged and the names of the callbacks into one ordered list,
 * and signals Done when a connect attempt succeeds or fails. QueueingContext holds posted
 * callbacks until a test runs them, so tests can fix the order in which pending connect
 * completions land. The last test checks the SyncContextCallback helpers alone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CCWirelessServerToolsBase.Utils;
using CCWirelessServerToolsBase.ViewModel_Base;
using Xunit;

namespace CCWirelessServerToolsBase.Tests
{
    public class ServerConnectionViewModelBaseTests
    {
        private class ToolViewModel : ServerConnectionViewModelBase
        {
            /// <summary>
            /// Keeps state values and callback names in arrival order; callbacks may arrive on
            /// other threads, hence the lock in Record.
            /// </summary>
            public readonly List<object> Events = new List<object>();
            /// <summary>
            /// AutoResetEvent, so each Wait consumes one signal and a test can wait again for a
            /// reconnect.
            /// </summary>
            public readonly AutoResetEvent Done = new AutoResetEvent(false);
            public Exception Error;

            public ToolViewModel(string serverAddress)
            {
                ServerAddress = serverAddress;
                // Logs the current state on any property change, not only changes to
                // ConnectionState.
                PropertyChanged += (s, e) => Record(ConnectionState);
            }

            private void Record(object item)
            {
                lock (Events)
                    Events.Add(item);
            }

            protected override void OnConnected()
            {
                Record("OnConnected");
                Done.Set();
            }

            protected override void OnDisconnecting()
            {
                Record("OnDisconnecting");
            }

            protected override void OnConnectionErrorMessage(Exception ex)
            {
                // Errors are kept for assertions rather than logged, so a failed attempt adds no
                // callback name to Events.
                Error = ex;
                Done.Set();
            }

            public void Wait()
            {
                Assert.True(Done.WaitOne(TimeSpan.FromSeconds(10)), "no connect callback");
            }
        }

        private class QueueingContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _Posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Post only queues; nothing runs until a test invokes the Action returned by
                // NextPosted, in the order posted.
                _Posted.Add(() => d(state));
            }

            public Action NextPosted()
            {
                Action posted;
                Assert.True(_Posted.TryTake(out posted, TimeSpan.FromSeconds(10)), "nothing posted");
                return posted;
            }
        }

        private static TcpListener Listen()
        {
            // Port 0 lets the OS pick a free port; Address reads it back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static string Address(TcpListener listener)
        {
            return "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void ConnectCommandReportsConnectingThenConnected()
        {
            var listener = Listen();
            var vm = new ToolViewModel(Address(listener));

            Assert.True(vm.ConnectCommand.CanExecute(null));
            vm.ConnectCommand.Execute(null);
            vm.Wait();

            // The expected order puts both state notifications before the OnConnected callback.
            Assert.Equal(new object[] { ConnectionState.Connecting, ConnectionState.Connected, "OnConnected" }, vm.Events);
            listener.Stop();
        }

        [Fact]
        public void ConnectionErrorsAreReportedAndLeaveDisconnected()
        {
            var listener = Listen();
            var refused = new ToolViewModel(Address(listener));
            // Stopping the listener before connecting leaves nothing on the port, so the attempt
            // is refused with a SocketException.
            listener.Stop();

            refused.ConnectCommand.Execute(null);
            refused.Wait();

            Assert.IsType<SocketException>(refused.Error);
            Assert.Equal(new object[] { ConnectionState.Connecting, ConnectionState.Disconnected }, refused.Events);

            var noAddress = new ToolViewModel(null);
            // Checked right after Execute with no Wait, so a null address is expected to be
            // reported synchronously.
            noAddress.ConnectCommand.Execute(null);

            Assert.IsType<ArgumentNullException>(noAddress.Error);
            Assert.Equal(ConnectionState.Disconnected, noAddress.ConnectionState);
        }

        [Fact]
        public void DisconnectAndToggleCloseAndReconnect()
        {
            var listener = Listen();
            var vm = new ToolViewModel(Address(listener));

            vm.ConnectDisconnectCommand.Execute(null);
            vm.Wait();
            // The client's connection waits in the listener backlog, so it can be accepted after
            // the view model reports connected.
            var server = listener.AcceptTcpClient();
            server.ReceiveTimeout = 5000;
            vm.ConnectDisconnectCommand.Execute(null);

            Assert.Equal(ConnectionState.Disconnected, vm.ConnectionState);
            // Read returning 0 means the peer closed the connection, showing the toggle's
            // disconnect closed the socket.
            Assert.Equal(0, server.GetStream().Read(new byte[1], 0, 1));

            vm.ConnectDisconnectCommand.Execute(null);
            vm.Wait();
            Assert.Equal(ConnectionState.Connected, vm.ConnectionState);
            vm.DisconnectCommand.Execute(null);

            Assert.Equal(new object[] { ConnectionState.Connecting, ConnectionState.Connected, "OnConnected", "OnDisconnecting", ConnectionState.Disconnected,
                ConnectionState.Connecting, ConnectionState.Connected, "OnConnected", "OnDisconnecting", ConnectionState.Disconnected }, vm.Events);
            listener.Stop();
        }

        [Fact]
        public void ALaterCommandDropsAPendingConnectAttempt()
        {
            var previous = SynchronizationContext.Current;
            var listener = Listen();
            try
            {
                var context = new QueueingContext();
                SynchronizationContext.SetSynchronizationContext(context);
                var vm = new ToolViewModel(Address(listener));

                vm.ConnectCommand.Execute(null);
                var dropped = context.NextPosted();
                // Connect posted its completion to the context; running Disconnect before that
                // completion runs is expected to turn it into a no-op.
                vm.DisconnectCommand.Execute(null);
                dropped();
                vm.ConnectDisconnectCommand.Execute(null);
                var replaced = context.NextPosted();
                // A second Connect while the toggle's attempt is pending supersedes it; running
                // the older completion first must neither connect nor report an error, leaving
                // exactly one OnConnected, from the newer attempt.
                vm.ConnectCommand.Execute(null);
                var current = context.NextPosted();
                replaced();
                current();

                Assert.Null(vm.Error);
                Assert.Equal(ConnectionState.Connected, vm.ConnectionState);
                Assert.Single(vm.Events, "OnConnected");
            }
            finally
            {
                // Restores the thread's previous context so later code on this thread doesn't post
                // into the queue.
                SynchronizationContext.SetSynchronizationContext(previous);
                listener.Stop();
            }
        }

        [Fact]
        public void SyncContextHelperPostsToTheCallersContext()
        {
            var previous = SynchronizationContext.Current;
            try
            {
                var context = new QueueingContext();
                SynchronizationContext.SetSynchronizationContext(context);
                var results = new List<object>();
                IAsyncResult asyncResult = Task.FromResult(0);

                // With a context installed, both wrappers post the call instead of running it, so
                // results stays empty until the queued actions run in order.
                new AsyncCallback(ar => results.Add(ar)).SyncContextCallback()(asyncResult);
                new TimerCallback(state => results.Add(state)).SyncContextTimerCallback()("tick");

                Assert.Empty(results);
                context.NextPosted()();
                context.NextPosted()();
                Assert.Equal(new object[] { asyncResult, "tick" }, results);

                // Without a current context the helpers return the very delegate passed in.
                SynchronizationContext.SetSynchronizationContext(null);
                AsyncCallback callback = ar => { };
                TimerCallback timerCallback = state => { };
                Assert.Same(callback, callback.SyncContextCallback());
                Assert.Same(timerCallback, timerCallback.SyncContextTimerCallback());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
