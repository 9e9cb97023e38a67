/*
 * Console demo of the connection view model: Main takes the server address from the first argument
 * when one is given, prints ConnectionState on every property change, runs ConnectCommand, blocks
 * until a connect attempt ends, then runs DisconnectCommand.
 */
using System;
using System.Threading;
using CCWirelessServerToolsBase.ViewModel_Base;

namespace ConnectExample
{
    public class ConnectViewModel : ServerConnectionViewModelBase
    {
        /// <summary>
        /// Starts unset and is set by both the success and the error callback, so Main's WaitOne
        /// returns whether the attempt connects or fails.
        /// </summary>
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        protected override void OnConnected()
        {
            Console.WriteLine("Connected to {0}", ServerAddress);
            Done.Set();
        }

        protected override void OnDisconnecting()
        {
            Console.WriteLine("Disconnecting from {0}", ServerAddress);
        }

        protected override void OnConnectionErrorMessage(Exception ex)
        {
            Console.WriteLine("Connection error: {0}", ex.Message);
            Done.Set();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var viewModel = new ConnectViewModel();
            if (args.Length > 0)
                viewModel.ServerAddress = args[0];
            viewModel.PropertyChanged += (s, e) => Console.WriteLine("ConnectionState: {0}", viewModel.ConnectionState);

            viewModel.ConnectCommand.Execute(null);
            viewModel.Done.WaitOne();
            viewModel.DisconnectCommand.Execute(null);
        }
    }
}
