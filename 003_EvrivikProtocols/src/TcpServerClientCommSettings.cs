/*
 * Settings for one accepted TCP client, pairing the listening server's settings with the client's
 * socket. Both are required at construction and cannot be replaced afterwards, because the
 * properties have only getters.
 */
using System;
using System.Net.Sockets;

namespace Evrivik.Protocols
{
	internal class TcpServerClientCommSettings : Evrivik.Classes.SSPCommSettings
	{
		private Evrivik.Classes.TcpServerCommSettings mServerSettings;
		private Socket mClientSocket;

		public TcpServerClientCommSettings(Evrivik.Classes.TcpServerCommSettings settings, Socket clientSocket)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");
			if (clientSocket == null)
				throw new ArgumentNullException("clientSocket");

			this.mServerSettings = settings;
			this.mClientSocket = clientSocket;
		}

		public Evrivik.Classes.TcpServerCommSettings ServerSettings
		{
			get
			{
				return this.mServerSettings;
			}
		}

		public Socket ClientSocket
		{
			get
			{
				return this.mClientSocket;
			}
		}
	}
}
