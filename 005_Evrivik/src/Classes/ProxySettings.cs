using System;
using System.Net;

namespace Evrivik.Classes
{
	/// <summary>
	/// Represents proxy settings.
	/// </summary>
	public class ProxySettings
	{
		/// <summary>
		/// Represents the int version of the default proxy port.
		/// </summary>
		public const int DefaultProxyPort = 8080;

		private ProxyState state;
		private bool authenticate;

        /// <summary>
        /// Initializes a new instance of the ProxySettings class.
        /// </summary>
        public ProxySettings()
            : this(ProxyState.NoProxy)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProxySettings class.
        /// </summary>
        public ProxySettings(ProxyState state)
            : this(state, String.Empty, DefaultProxyPort)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProxySettings class.
        /// </summary>
        public ProxySettings(ProxyState state, string host, int port)
            : this(state, host, port, false, String.Empty, String.Empty)
        {
        }

        /// <summary>
        /// These initializers run before the constructor body, which then overwrites every one of
        /// them, so the defaults matter only to the chained constructors that pass them on.
        /// </summary>
        private string host = String.Empty;
        private int port = DefaultProxyPort;
        private string username = String.Empty;
        private string password = String.Empty;

        /// <summary>
        /// Initializes a new instance of the ProxySettings class.
        /// </summary>
        public ProxySettings(ProxyState state, string host, int port, bool authenticate, string username, string password)
        {
            this.state = state;
            this.host = host;
            this.port = port;
            this.authenticate = authenticate;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Gets web request proxy object.
        /// </summary>
        public IWebProxy WebProxy
        {
            get
            {
                switch (State)
                {
                case ProxyState.NoProxy:
                    return null;
                case ProxyState.SystemProxy:
                    // Returns the shared default proxy each time, so later changes to
                    // DefaultWebProxy are seen without rebuilding these settings.
                    return System.Net.WebRequest.DefaultWebProxy;
                case ProxyState.ManualProxy:
                    // A new proxy is built on every read, so changes to Host, Port or the
                    // credentials apply to the next request without any cache to refresh.
                    WebProxy proxy = new WebProxy(Host, Port);
                    // Local addresses skip the proxy, so intranet hosts are reached directly even
                    // when a manual proxy is set.
                    proxy.BypassProxyOnLocal = true;
                    // Credentials are attached only when Authenticate is set; UserName and
                    // Password are kept but ignored otherwise.
                    if (Authenticate)
                    {
                        proxy.Credentials = new NetworkCredential(UserName, Password);
                    }
                    return proxy;
                default:
                    // Reached only when State holds a value outside the three named members, for
                    // example an int cast to ProxyState.
                    throw new NotSupportedException(String.Format("Unknown ProxyState {0}", State));
                }
            }
        }

        /// <summary>
        /// Gets or sets proxy state.
        /// </summary>
        public ProxyState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        /// <summary>
        /// Gets or sets host.
        /// </summary>
        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }

        /// <summary>
        /// Gets or sets port.
        /// </summary>
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        /// <summary>
        /// Gets the host uri.
        /// </summary>
        public Uri HostUri
        {
            get
            {
                return new UriBuilder(Uri.UriSchemeHttp, Host, Port, "/").Uri;
            }
        }

        /// <summary>
        /// Gets or sets flag that indicates whether to authenticate.
        /// </summary>
        public bool Authenticate
        {
            get
            {
                return authenticate;
            }
            set
            {
                authenticate = value;
            }
        }

        /// <summary>
        /// Gets or sets user name.
        /// </summary>
        public string UserName
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }

        /// <summary>
        /// Gets or sets password.
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
	}
}
