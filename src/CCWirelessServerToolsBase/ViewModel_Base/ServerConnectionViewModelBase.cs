/*
 * Base view model that manages one TCP connection to a server and exposes it as a bindable
 * ConnectionState with connect, disconnect and toggle commands. Connect tears down any previous
 * socket, parses ServerAddress and starts an asynchronous connect whose callback is marshalled
 * back to the caller's synchronization context. On success the callback wraps the socket in a
 * ServerConnection and fires OnConnected. Failures in Connect and ConnectCallback go through
 * HandleConnectionError, which disconnects before calling OnConnectionErrorMessage. Subclasses
 * react through the three virtual hooks.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using CCWirelessServerCiLib;
using CCWirelessServerToolsBase.MVVM;
using CCWirelessServerToolsBase.Utils;
 
namespace CCWirelessServerToolsBase.ViewModel_Base
{
    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting,
        Connected
    }

	public class ServerConnectionViewModelBase : ViewModelBase
	{
        #region Fields

        private ConnectionState _ConnectionState;
        private string _ServerAddress = "localhost:4455";
        private RelayCommand _ConnectCommand;
        private RelayCommand _DisconnectCommand;
        private RelayCommand _ConnectDisconnectCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Disconnecting first means the error hook runs with the state already Disconnected and
        /// Socket and ServerConnection cleared.
        /// </summary>
        private void HandleConnectionError(Exception ex)
        {
            Disconnect();

            OnConnectionErrorMessage(ex);
        }

        private TcpClient Socket { get; set; }
        protected ServerConnection ServerConnection { get; private set; }

        public ConnectionState ConnectionState
        {
            get
            {
	            return _ConnectionState;
            }
            set
            {
	            if (_ConnectionState != value)
	            {
		            _ConnectionState = value;
                    NotifyPropertyChanged("ConnectionState");
	            }
            }
        }

        public string ServerAddress
        {
            get { return _ServerAddress; }
            // Raises no change notification; the value is only read when Connect runs.
            set { _ServerAddress = value; }
        }

        #endregion

        #region Commands

        public ICommand ConnectCommand
        {
            get
            {
                if (_ConnectCommand == null)
                    _ConnectCommand = new RelayCommand(p => Connect(), null);
                return _ConnectCommand;
            }
        }

        public ICommand DisconnectCommand
        {
            get
            {
                if (_DisconnectCommand == null)
                    _DisconnectCommand = new RelayCommand(p => Disconnect(), null);
                return _DisconnectCommand;
            }
        }

        public ICommand ConnectDisconnectCommand
        {
            get
            {
                if (_ConnectDisconnectCommand == null)
                    _ConnectDisconnectCommand = new RelayCommand(p => ConnectDisconnect(), null);
                return _ConnectDisconnectCommand;
            }
        }

        #endregion
        
        #region Private methods

        private void Connect()
		{
            // Clears any earlier or pending attempt, whose callback then sees a different Socket
            // and returns.
            Disconnect();

            try
            {
                ConnectionState = ConnectionState.Connecting;
                Socket = new TcpClient();

                var serverAddress = ServerAddress;
                var serverPort = 4455;
                try
                {
                    // The port is parsed before the host is cut off, so any failure leaves the
                    // host as the whole text and the port at 4455: "localhost:4455" gives
                    // localhost and 4455, "myhost" gives myhost and 4455.
                    var lastColon = ServerAddress.LastIndexOf(":");
                    serverPort = int.Parse(ServerAddress.Substring(lastColon + 1));
                    serverAddress = ServerAddress.Substring(0, lastColon);
                }
                catch(Exception)
                {
                }

                // The socket is passed as state so ConnectCallback can tell a stale attempt from
                // the current one.
                Socket.BeginConnect(serverAddress, serverPort, new AsyncCallback(ConnectCallback).SyncContextCallback(), Socket);
            }
            catch(Exception ex)
            {
                HandleConnectionError(ex);
            }
        }

		private void ConnectCallback(IAsyncResult ar)
		{
            // A later Connect or Disconnect has closed this attempt's socket already.
            if (ar.AsyncState != Socket)
                return;

            try
            {
                // Throws here if the connect failed; the catch then disconnects and reports the
                // error.
                Socket.EndConnect(ar);
                ServerConnection = new ServerConnection(Socket);

                ConnectionState = ConnectionState.Connected;

                OnConnected();
            }
            catch (Exception ex)
            {
                HandleConnectionError(ex);
            }
		}
        
        protected void Disconnect()
        {
            // The hook runs before ServerConnection is cleared so subclasses can still use it.
            if (ServerConnection != null)
                OnDisconnecting();

            ServerConnection = null;
            if (Socket != null)
            {
                try
                {
                    Socket.Close();
                }
                catch { }

                Socket = null;
            }

            // Set even when nothing was open, so repeated calls just leave the state Disconnected.
            ConnectionState = ConnectionState.Disconnected;
        }

        private void ConnectDisconnect()
        {
            // Any state other than Connected, including Connecting, starts a fresh connect
            // attempt.
            if (ConnectionState == ConnectionState.Connected)
                Disconnect();
            else
                Connect();
        }

        protected virtual void OnConnected()
        {
        }

        protected virtual void OnDisconnecting()
        {
        }

        protected virtual void OnConnectionErrorMessage(Exception ex)
        {
        }

        #endregion
	}
}
