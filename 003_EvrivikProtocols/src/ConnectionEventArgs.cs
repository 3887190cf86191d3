/*
 * Event argument classes that hand a Connection, plus data for each kind of event, to handlers of
 * connection, credential, packet, error, information and incoming-connection events. Every class
 * derives from ConnectionEventArgs, so a handler can always reach the connection through the
 * Connection property. Several classes expose writable members (Cancel, Canceled, State, Packet,
 * the credentials), so a handler can write a decision or a changed value back onto the same
 * object.
 */
using System;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Base class of all connection events. It holds a reference to a related connection.
	/// </summary>
	public class ConnectionEventArgs : System.EventArgs
	{
		private Connection connection;

		public ConnectionEventArgs(Connection connection)
		{
			this.connection = connection;
		}

		public Connection Connection
		{
			get { return this.connection; }
			set { this.connection = value; }
		}
	}

	/// <summary>
	/// Informs the event receiver that a connection is asking for credentials.
	/// </summary>
	public class ConnectionCredentialsEventArgs : ConnectionEventArgs
	{
		private string username, password;
		private bool cancel;
		private PacketL4 packet;

		/// <summary>
		/// Only the user name is set to an empty string here. The password stays null until it is
		/// assigned, so readers of Password must handle null.
		/// </summary>
		public ConnectionCredentialsEventArgs(Connection connection)
			: base(connection)
		{
			this.username = string.Empty;
		}

		/// <summary>
		/// Both values are stored exactly as given, including null.
		/// </summary>
		public ConnectionCredentialsEventArgs(Connection connection, string username, string password)
			: base(connection)
		{
			this.username = username;
			this.password = password;
		}

		public string UserName
		{
			get { return this.username; }
			set { this.username = value; }
		}

		public string Password
		{
			get { return this.password; }
			set { this.password = value; }
		}

		/// <summary>
		/// Cancel starts false. A handler sets it to true to signal cancellation back through this
		/// shared arguments object.
		/// </summary>
		public bool Cancel
		{
			get { return this.cancel; }
			set { this.cancel = value; }
		}

		public PacketL4 Packet
		{
			get { return this.packet; }
			set { this.packet = value; }
		}
	}

	/// <summary>
	/// Informs the event receiver that a packet was received.
	/// </summary>
	public class ConnectionPacketEventArgs : ConnectionEventArgs
	{
		/// <summary>
		/// Cancel starts false. The packet itself can also be replaced by a handler through the
		/// Packet setter.
		/// </summary>
		private bool cancel;
		private IPacket packet;

		public ConnectionPacketEventArgs(Connection connection, IPacket packet)
			: base(connection)
		{
			this.packet = packet;
		}

		public IPacket Packet
		{
			get { return this.packet; }
			set { this.packet = value; }
		}

		public bool Cancel
		{
			get { return this.cancel; }
			set { this.cancel = value; }
		}
	}

	/// <summary>
	/// Informs the event receiver that an error occurred.
	/// </summary>
	public class ConnectionErrorEventArgs : ConnectionEventArgs
	{
		private System.Exception exception;
		private int errorCode;
		/// <summary>
		/// The empty-string initialiser matters for the exception-only constructor: the message
		/// stays empty there, so Message falls through to the exception's text.
		/// </summary>
		private string message = string.Empty;

		public ConnectionErrorEventArgs(Connection connection, string message)
			: base(connection)
		{
			this.message = message;
		}

		public ConnectionErrorEventArgs(Connection connection, string message, int errorCode)
			: base(connection)
		{
			this.message = message;
			this.errorCode = errorCode;
		}

		public ConnectionErrorEventArgs(Connection connection, System.Exception exception)
			: base(connection)
		{
			this.exception = exception;
		}

		public Exception Exception
		{
			get { return this.exception; }
		}

		/// <summary>
		/// Resolves the text in this order: a non-empty stored message, then the exception's
		/// message if an exception is present, then the stored message, or an empty string if it is
		/// null. Example: built with (connection, null) and no exception, it returns an empty
		/// string rather than null.
		/// </summary>
		public string Message
		{
			get
			{
				if (this.message == null || this.message.Length == 0)
				{
					if (this.exception != null)
						return this.exception.Message;
				}

				if (this.message != null)
					return this.message;
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Zero unless the constructor that takes an error code was used.
		/// </summary>
		public int ErrorCode
		{
			get { return this.errorCode; }
		}
	}

	public class ConnectionInformationEventArgs : ConnectionEventArgs
	{
		string mInformation;

		public ConnectionInformationEventArgs(Connection connection, string information)
			: base(connection)
		{
			// Null is rejected here, so Information never returns null.
			if (information == null)
				throw new ArgumentNullException("information");

			this.mInformation = information;
		}

		public string Information
		{
			get
			{
				return this.mInformation;
			}
		}
	}

	/// <summary>
	/// The base connection is the listening server connection, and ClientConnection is the
	/// connection created for the new peer. The client connection and the settings are both
	/// required.
	/// </summary>
	public class IncomingConnectionEventArgs : ConnectionEventArgs
	{
		private Connection mClientConnection;
		private Evrivik.Classes.SSPCommSettings mSettings;

		public IncomingConnectionEventArgs(Connection serverConnection, Connection clientConnection, Evrivik.Classes.SSPCommSettings settings)
			: base(serverConnection)
		{
			if (clientConnection == null)
				throw new ArgumentNullException("clientConnection");

			if (settings == null)
				throw new ArgumentNullException("settings");

			this.mClientConnection = clientConnection;
			this.mSettings = settings;
			// Canceled starts false. A handler can set it to true on this object.
			this.Canceled = false;
		}

		public Connection ClientConnection
		{
			get
			{
				return this.mClientConnection;
			}
		}

		public Evrivik.Classes.SSPCommSettings Settings
		{
			get
			{
				return this.mSettings;
			}
		}

		public bool Canceled
		{
			get;set;
		}
	}

	public class IncomingConnectionStateChangedEventArgs : ConnectionEventArgs
	{
		private System.Net.IPEndPoint mEndPoint;
		private IncomingConnectionState mState;

		public IncomingConnectionStateChangedEventArgs(Connection connection, System.Net.IPEndPoint endpoint)
			: base(connection)
		{
			if (endpoint == null)
				throw new ArgumentNullException("endpoint");

			this.mEndPoint = endpoint;
			// Every instance starts in the Accepted state. State is writable so that other
			// outcomes can be reported.
			this.State = IncomingConnectionState.Accepted;
		}

		public System.Net.IPEndPoint EndPoint
		{
			get { return this.mEndPoint; }
		}

		public IncomingConnectionState State
		{
			get
			{
				return this.mState;
			}
			set
			{
				this.mState = value;
			}
		}
	}
}
