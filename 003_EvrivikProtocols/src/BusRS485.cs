/*
 * Turns an accepted TCP socket, an outgoing TCP connection and a UDP endpoint pair into byte
 * devices with one shared read/write surface, and defines the ConnectionException family they
 * throw. Each device's Open starts a background Reader thread. That thread watches the network,
 * appends incoming bytes to a 262144-byte ring buffer under syncObject and raises DataReceived
 * after each chunk. Callers then drain the buffer through BytesToRead, ReadByte and Read, none of
 * which wait for data, while writes go straight to the network. When the reader loop ends, through
 * Close setting stopThread, a detected disconnect or an exception, it closes the stream or clients
 * and clears the socket or client field. Later calls then throw ConnectionLostException while
 * wasOpened is set, and InvalidOperationException before any Open or after Close.
 */
using System;
using System.IO.Ports;
using System.Threading;

using Evrivik.Classes;

namespace Evrivik.Protocols {
	/// <summary>
	/// Wraps the socket carried in TcpServerClientCommSettings without connecting it here, and its
	/// reader also polls that socket so a peer that closes the connection ends the session.
	/// </summary>
	internal class TcpServerClientSocketDevice : IPhysicalDevice, IDisposable {

        /// <summary>
        /// Capacity of the ring buffer; once this many bytes are unread, newer data overwrites the
        /// oldest.
        /// </summary>
        const int MaxBufferSize = 262144;

        /// <summary>
        /// Background reader started by Open; Close sets stopThread and joins it.
        /// </summary>
        private Thread thread = null;
		/// <summary>
		/// Loop flag for Reader, set by Close to stop it and by Reader itself on exit or
		/// disconnect; Open in this class does not clear it again.
		/// </summary>
		private bool stopThread = false;
        private object syncObject = new object();

        private System.Net.Sockets.Socket socket = null;
        private System.Net.Sockets.NetworkStream stream = null;
        
        /// <summary>
        /// Set by Open and cleared by Close, so the read and write members can tell a lost
        /// connection (ConnectionLostException) from one never opened or already closed
        /// (InvalidOperationException).
        /// </summary>
        private bool wasOpened = false;
        /// <summary>
        /// Ring buffer: bufferStart is the next byte to read, bufferEnd the next write position,
        /// and bytesToRead the unread count between them with wrap-around; once the reader runs,
        /// all three are changed only under syncObject.
        /// </summary>
        private byte[] buffer = new byte[MaxBufferSize];
        private int bufferStart = 0;
        private int bufferEnd = 0;
        private int bytesToRead = 0;

        public TcpServerClientSocketDevice(TcpServerClientCommSettings settings) {
            if (settings == null) {
                throw new ArgumentNullException("settings cannot be null");
            }

            // The socket is kept as given; Open wraps it in a NetworkStream that owns it, so
            // closing the stream in Reader also closes this socket.
            this.socket = settings.ClientSocket;
        }

        /// <summary>
        /// Runs on the background thread until stopThread is set or an exception occurs; it clears
        /// the ring buffer first, so bytes from an earlier session are gone.
        /// </summary>
        private void Reader() {
            
            int bytes;
            byte[] tempBuffer = new byte[8192];
            
            bufferStart = 0;
            bufferEnd = 0;
            bytesToRead = 0;

            try {
                while (stopThread == false) {
                    // Reads only when data is waiting, so stream.Read returns without blocking and
                    // the loop keeps rechecking stopThread.
                    if (stream.DataAvailable == true) {
                        bytes = stream.Read(tempBuffer, 0, 8192);
                        lock (syncObject) {
                            // Fast path: the chunk fits between bufferEnd and the array end, so
                            // bufferEnd 1000 and a 500-byte chunk give bufferEnd 1500 and 500 more
                            // unread bytes; bufferEnd may reach exactly MaxBufferSize, which the
                            // wrap path then handles with a zero-length first copy.
                            if ((MaxBufferSize - bufferEnd) >= bytes) {
                                Array.Copy(tempBuffer, 0, buffer, bufferEnd, bytes);
                                bufferEnd += bytes;
                                bytesToRead += bytes;
                                // Unread data that the new chunk overwrote is dropped.
                                if (bytesToRead > MaxBufferSize) {
                                    // Example: 262044 unread bytes, bufferStart 600, bufferEnd 500
                                    // and a 200-byte chunk give bufferEnd 700 and 262244 unread,
                                    // clamped to 262144 with bufferStart 700, so the 100 oldest
                                    // bytes are lost.
                                    bytesToRead = MaxBufferSize;
                                    bufferStart = (bufferEnd >= MaxBufferSize) ? 0 : bufferEnd;
                                }
                            }
                            else {
                                // Wrap path: the first spaceToEnd bytes fill the array tail and
                                // the rest go to index 0, with bytes reused as the count written
                                // at the front.
                                int spaceToEnd = MaxBufferSize - bufferEnd;
                                Array.Copy(tempBuffer, 0, buffer, bufferEnd, spaceToEnd);
                                bytes -= spaceToEnd;
                                Array.Copy(tempBuffer, spaceToEnd, buffer, 0, bytes);
                                bufferEnd = bytes;
                                // If the wrapped write passed the read position, the oldest bytes
                                // were overwritten, so reading resumes at the new end.
                                if (bufferEnd > bufferStart) {
                                    bufferStart = bufferEnd;
                                }
                                // Count rebuilt from the two indexes: bufferStart 262000, old
                                // bufferEnd 262100 (100 unread) and an 8192-byte chunk give
                                // spaceToEnd 44, bufferEnd 8148 and 262144 - 262000 + 8148 = 8292
                                // unread.
                                bytesToRead = MaxBufferSize - bufferStart + bufferEnd;
                            }
                        }
                        // Raised outside the lock on the reader thread, so handlers can call Read;
                        // an exception thrown by a handler reaches the outer catch and ends the
                        // session.
                        if (bytes > 0) {
                            if (DataReceived != null) {
                                DataReceived(this, new EventArgs());
                            }
                        }
                    }
                    else {
                        // lets check the connection is alive
						// http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.poll.aspx
                        bool readable = socket.Poll(100, System.Net.Sockets.SelectMode.SelectRead);
                        bool noBytesAvailable = (socket.Available == 0);
                        // Poll reporting readable while Available is zero means the peer has
                        // closed the connection, so the loop is told to stop; Poll waits at most
                        // 100 microseconds.
                        if (readable && noBytesAvailable) {
                            // disconnection
                            stopThread = true;
                        }
                    }
                    // A 1 ms pause keeps the polling loop from spinning on a core.
                    Thread.Sleep(1);
                }
            }
            catch {
            }

            // Set here as well so Close skips its Join once the reader has ended on its own.
            stopThread = true;
            // Clearing socket under the lock makes IsOpen false, so the read and write members
            // report a lost connection while wasOpened is set.
            lock (syncObject) {
                try {
                    stream.Close();
                }
                catch {
                }
                stream = null;
                socket = null;
            }
        }

        public event PhysicalDeviceDataReceivedEventHandler DataReceived;

		/// <summary>
		/// True only while the socket exists and reports itself connected; it turns false once
		/// Reader clears the socket.
		/// </summary>
		public bool IsOpen {
            get {
                if ((socket != null) && (socket.Connected)) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Unread count at the moment of the call; the reader may add more right after.
        /// </summary>
        public int BytesToRead {
            get {
                if (!IsOpen) {
                    if (wasOpened) {
                        throw new ConnectionLostException();
                    }
                    throw new System.InvalidOperationException();
                }
                lock (syncObject) {
                    return bytesToRead;
                }
            }
        }

        /// <summary>
        /// Takes one byte from the ring buffer and wraps bufferStart to 0 at the array end; it
        /// returns -1 at once when nothing is buffered instead of waiting.
        /// </summary>
        public int ReadByte() {
            if (!IsOpen) {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
            lock (syncObject) {
                if (bytesToRead > 0) {
                    byte value = buffer[bufferStart];
                    bufferStart++;
                    if (bufferStart >= MaxBufferSize) {
                        bufferStart = 0;
                    }
                    bytesToRead--;
                    return value;
                }
            }
            return -1;
        }

        /// <summary>
        /// Copies up to count buffered bytes into the caller's array and returns how many it
        /// copied, 0 when the buffer is empty; it never waits for more data.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            if (!IsOpen) {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
            if (buffer == null) {
                throw new ArgumentNullException("buffer cannot be null");
            }
            // Because offset must be below buffer.Length, a zero-length destination array is
            // rejected even with count 0.
            if ((offset < 0) || (offset >= buffer.Length) || (count < 0) || (count > buffer.Length - offset)) {
                throw new ArgumentException();
            }
            int bytes;
            lock (syncObject) {
                bytes = Math.Min(bytesToRead, count);
                if ((MaxBufferSize - bufferStart) >= bytes) {
                    Array.Copy(this.buffer, bufferStart, buffer, offset, bytes);
                    bufferStart += bytes;
                    if (bufferStart >= MaxBufferSize) {
                        bufferStart = 0;
                    }
                }
                else {
                    // Split copy when the unread bytes wrap: bufferStart 262100 and 100 bytes give
                    // spaceToEnd 44, so 44 bytes come from the tail and 56 from index 0, and
                    // bufferStart ends at 56.
                    int spaceToEnd = MaxBufferSize - bufferStart;
                    Array.Copy(this.buffer, bufferStart, buffer, offset, spaceToEnd);
                    Array.Copy(this.buffer, 0, buffer, offset + spaceToEnd, bytes - spaceToEnd);
                    bufferStart = bytes - spaceToEnd;
                }
                bytesToRead -= bytes;
            }
            return bytes;
        }

        /// <summary>
        /// Writes run on the caller's thread straight to the NetworkStream, not through the ring
        /// buffer; any stream failure becomes ConnectionLostException and the original error is not
        /// kept.
        /// </summary>
        public void WriteByte(byte b) {
            if (IsOpen) {
                try {
                    stream.WriteByte(b);
                }
                catch {
                    throw new ConnectionLostException();
                }
            }
            else {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Same error mapping as WriteByte, so stream argument errors such as a bad offset also
        /// surface as ConnectionLostException.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count) {
            if (IsOpen) {
                try {
                    stream.Write(buffer, offset, count);
                }
                catch {
                    throw new ConnectionLostException();
                }
            }
            else {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Does nothing while a stream exists; failures are rethrown as ConnectionException with
        /// the original as inner exception. After the reader has ended, socket is null and
        /// stopThread stays set, so an instance serves a single session.
        /// </summary>
        public void Open() {
            try {
                if (stream == null) {
                    stream = new System.Net.Sockets.NetworkStream(this.socket, true);
                    wasOpened = true;
                    thread = new Thread(Reader);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception ex) {
                throw new ConnectionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Stops and joins the reader only if it is still running, and the reader closes the stream
        /// itself; clearing wasOpened makes later calls throw InvalidOperationException rather than
        /// ConnectionLostException.
        /// </summary>
        public void Close() {
            try {
                if ((thread != null) && (stopThread == false)) {
                    stopThread = true;
                    thread.Join();
                }
                thread = null;
                wasOpened = false;
            }
            catch (Exception ex) {
                throw new ConnectionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Exceptions from Close are swallowed, so disposal itself does not throw.
        /// </summary>
        public void Dispose() {
            try {
                Close();
            }
            catch {
            }
        }
    }

    /// <summary>
    /// Connects out to address and port on Open and reads through the same ring-buffer scheme as
    /// TcpServerClientSocketDevice, but only Close or an exception ends its reader loop, and Open
    /// can start a new session after Close.
    /// </summary>
    public class TcpSocketDevice : IPhysicalDevice, IDisposable {
		
        const int MaxBufferSize = 262144;
		
        private Thread thread = null;
        private bool stopThread = false;
        private object syncObject = new object();
        
        private System.Net.Sockets.Socket socket = null;
        private System.Net.Sockets.NetworkStream stream = null;
        /// <summary>
        /// Connection target copied from TcpCommSettings; a fresh socket is created on each Open.
        /// </summary>
        private System.Net.Sockets.AddressFamily addressFamily;
        private string address;
        private int port;

        private bool wasOpened = false;
        private byte[] buffer = new byte[MaxBufferSize];
        private int bufferStart = 0;
        private int bufferEnd = 0;
        private int bytesToRead = 0;

        public TcpSocketDevice(TcpCommSettings settings) {
            if (settings == null) {
                throw new ArgumentNullException("settings cannot be null");
            }

            this.addressFamily = settings.AddressFamily;
            this.address = settings.Address;
            this.port = settings.Port;
        }

        /// <summary>
        /// Same ring-buffer fill as the server-client reader, without the Poll check for a closed
        /// peer.
        /// </summary>
        private void Reader() {
            int bytes;
            byte[] tempBuffer = new byte[8192];
            
			bufferStart = 0;
            bufferEnd = 0;
            bytesToRead = 0;

            try {
                while (stopThread == false) {
                    if (stream.DataAvailable == true) {
                        bytes = stream.Read(tempBuffer, 0, 8192);
                        lock (syncObject) {
                            if ((MaxBufferSize - bufferEnd) >= bytes) {
                                Array.Copy(tempBuffer, 0, buffer, bufferEnd, bytes);
                                bufferEnd += bytes;
                                bytesToRead += bytes;
                                // Unread data that the new chunk overwrote is dropped.
                                if (bytesToRead > MaxBufferSize) {
                                    bytesToRead = MaxBufferSize;
                                    // Overflow keeps the newest MaxBufferSize bytes by moving the
                                    // read position to just past the latest write.
                                    bufferStart = (bufferEnd >= MaxBufferSize) ? 0 : bufferEnd;
                                }
                            }
                            else {
                                int spaceToEnd = MaxBufferSize - bufferEnd;
                                Array.Copy(tempBuffer, 0, buffer, bufferEnd, spaceToEnd);
                                bytes -= spaceToEnd;
                                Array.Copy(tempBuffer, spaceToEnd, buffer, 0, bytes);
                                bufferEnd = bytes;
                                if (bufferEnd > bufferStart) {
                                    bufferStart = bufferEnd;
                                }
                                // Same count rebuild as the server-client reader, including the
                                // full-buffer case where start equals end and the count is
                                // MaxBufferSize.
                                bytesToRead = MaxBufferSize - bufferStart + bufferEnd;
                            }
                        }
                        if (bytes > 0) {
                            if (DataReceived != null) {
                                DataReceived(this, new EventArgs());
                            }
                        }
                    }
                    Thread.Sleep(1);
                }
            }
            catch {
            }

            // Lets Close skip its Join; closing the stream also closes the owned socket, and
            // clearing socket makes IsOpen false.
            stopThread = true;
            lock (syncObject) {
                try {
                    stream.Close();
                }
                catch {
                }
                stream = null;
                socket = null;
            }
        }

        public event PhysicalDeviceDataReceivedEventHandler DataReceived;

		public bool IsOpen {
            get {
                if ((socket != null) && (socket.Connected)) {
                    return true;
                }
                return false;
            }
        }
		
        public int BytesToRead {
			get {
                if (!IsOpen) {
                    if (wasOpened) {
                        throw new ConnectionLostException();
                    }
                    throw new System.InvalidOperationException();
                }
                lock (syncObject) {
	                return bytesToRead;
                }
			}
        }

        /// <summary>
        /// Same single-byte take as the server-client device, returning -1 when empty.
        /// </summary>
        public int ReadByte() {
            if (!IsOpen) {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
            lock (syncObject) {
                if (bytesToRead > 0) {
                    byte value = buffer[bufferStart];
                    bufferStart++;
                    if (bufferStart >= MaxBufferSize) {
                        bufferStart = 0;
                    }
                    bytesToRead--;
                    return value;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same non-blocking, wrap-aware copy as in TcpServerClientSocketDevice.Read.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            if (!IsOpen) {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
            if (buffer == null) {
                throw new ArgumentNullException("buffer cannot be null");
            }
            if ((offset < 0) || (offset >= buffer.Length) || (count < 0) || (count > buffer.Length - offset)) {
                throw new ArgumentException();
            }
            int bytes;
            lock (syncObject) {
                bytes = Math.Min(bytesToRead, count);
				if ((MaxBufferSize - bufferStart) >= bytes) {
                        Array.Copy(this.buffer, bufferStart, buffer, offset, bytes);
                        bufferStart += bytes;
                        if (bufferStart >= MaxBufferSize) {
                            bufferStart = 0;
                        }
				}
				else {
					int spaceToEnd = MaxBufferSize - bufferStart;
                    Array.Copy(this.buffer, bufferStart, buffer, offset, spaceToEnd);
                    Array.Copy(this.buffer, 0, buffer, offset + spaceToEnd, bytes - spaceToEnd);
                    bufferStart = bytes - spaceToEnd;
				}
                bytesToRead -= bytes;
            }
            return bytes;
        }

        /// <summary>
        /// Writes bypass the reader thread and go straight to the stream; failures map to
        /// ConnectionLostException.
        /// </summary>
        public void WriteByte(byte b) {
            if (IsOpen) {
                try {
                    stream.WriteByte(b);
                }
                catch {
                    throw new ConnectionLostException();
                }
            }
            else {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
        }

        public void Write(byte[] buffer, int offset, int count) {
            if (IsOpen) {
                try {
                    stream.Write(buffer, offset, count);
                }
                catch {
                    throw new ConnectionLostException();
                }
            }
            else {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Connect blocks until the connection is made or fails; a failed attempt leaves stream
        /// null, so a later Open builds a new socket.
        /// </summary>
        public void Open() {
            try {
                if (stream == null) {
                    socket = new System.Net.Sockets.Socket(this.addressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    socket.Connect(this.address, this.port);
                    stream = new System.Net.Sockets.NetworkStream(socket, true);
                    wasOpened = true;
                    // Reset here so a device that was closed earlier can run a new reader.
                    stopThread = false;
                    thread = new Thread(Reader);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception ex) {
                throw new ConnectionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Skips the Join when the reader has already ended, which also covers a second Close.
        /// </summary>
        public void Close() {
            try {
                if ((thread != null) && (stopThread == false)) {
                    stopThread = true;
                    thread.Join();
                }
                thread = null;
                wasOpened = false;
            }
            catch (Exception ex) {
                throw new ConnectionException(ex.Message, ex);
            }
        }

        public void Dispose() {
            try {
                Close();
            }
            catch {
            }
        }
	}

    /// <summary>
    /// Sends datagrams to address and port through a connected UdpClient and receives on a second
    /// UdpClient bound locally to the same port number; received datagrams go into the ring buffer
    /// as a plain byte stream, so message boundaries are not kept.
    /// </summary>
    public class UdpSocketDevice : IPhysicalDevice, IDisposable {
        const int MaxBufferSize = 262144;
        private Thread thread = null;
        private bool stopThread = false;
        private object syncObject = new object();
        /// <summary>
        /// Send side, created and connected by Open; IsOpen checks only that it is non-null, and
        /// Reader clears it on exit.
        /// </summary>
        private System.Net.Sockets.UdpClient udpClient = null;
        private System.Net.Sockets.AddressFamily addressFamily;
        private string address;
        private int port;

        private bool wasOpened = false;
        private byte[] buffer = new byte[MaxBufferSize];
        private int bufferStart = 0;
        private int bufferEnd = 0;
        private int bytesToRead = 0;

        public UdpSocketDevice(UdpCommSettings settings) {
            if (settings == null) {
                throw new ArgumentNullException("settings cannot be null");
            }

            this.addressFamily = settings.AddressFamily;
            this.address = settings.Address;
            this.port = settings.Port;
        }

        private void Reader() {
            int bytes = 0;
            bufferStart = 0;
            bufferEnd = 0;
            bytesToRead = 0;

            // If the bind fails (for example, the port is in use), the reader ends and the device
            // reports a lost connection.
            System.Net.Sockets.UdpClient udpServer = null;
            // Receive fills this with each datagram's sender, so datagrams from any sender on the
            // bound port are accepted, and the endpoint is not used further.
            System.Net.IPEndPoint sender = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            try {
                // Binds locally to port, the same number Open connects to remotely.
                udpServer = new System.Net.Sockets.UdpClient(port);
                while (stopThread == false) {
                    // Receive is called only when a datagram is waiting, so it does not block and
                    // stopThread is checked each pass.
                    if ((udpServer.Available > 0)) {
                            byte[] datagram = null;
                            datagram = udpServer.Receive(ref sender);
                        lock (syncObject) {
                            // Each datagram is copied whole through the same fast and wrap paths
                            // as the TCP readers; bytes keeps the count written last, and that
                            // value decides whether DataReceived fires.
                            if ((MaxBufferSize - bufferEnd) >= datagram.Length) {
                                    bytes = datagram.Length;
                                    Array.Copy(datagram, 0, buffer, bufferEnd, bytes);
                                    bufferEnd += bytes;
                                    bytesToRead += bytes;
                                    // Unread data that the new datagram overwrote is dropped.
                                    if (bytesToRead > MaxBufferSize) {
                                        bytesToRead = MaxBufferSize;
                                        bufferStart = (bufferEnd >= MaxBufferSize) ? 0 : bufferEnd;
                                    }
                            }
                            else {
                                int spaceToEnd = MaxBufferSize - bufferEnd;
                                Array.Copy(datagram, 0, buffer, bufferEnd, spaceToEnd);
                                    bytes = datagram.Length - spaceToEnd;
                                    Array.Copy(datagram, spaceToEnd, buffer, 0, bytes);
                                    bufferEnd = bytes;
                                    if (bufferEnd > bufferStart) {
                                        bufferStart = bufferEnd;
                                    }
                                    bytesToRead = MaxBufferSize - bufferStart + bufferEnd;
                            }
                        }
                        // A zero-length datagram sets bytes to 0 on the fast path, so no event
                        // fires for it.
                        if (bytes > 0) {
                                if (DataReceived != null) {
                                    DataReceived(this, new EventArgs());
                                }
                        }
                    }
                    Thread.Sleep(1);
                }
            }
            catch {
            }

            // Closes the bound receiver and the send client; clearing udpClient makes IsOpen
            // false, so later calls report a lost connection until Close.
            stopThread = true;
            lock (syncObject) {
                try {
                    if (udpServer != null) {
                        udpServer.Close();
                    }
                    udpClient.Close();
                }
                catch {
                }
                udpClient = null;
            }
        }

        public event PhysicalDeviceDataReceivedEventHandler DataReceived;

        /// <summary>
        /// UDP has no connection state to check, so a silent peer still counts as open while the
        /// client exists.
        /// </summary>
        public bool IsOpen {
            get {
                if (udpClient != null) {
                    return true;
                }
                return false;
            }
		}

        public int BytesToRead {
			get {
                if (!IsOpen) {
                    if (wasOpened) {
                        throw new ConnectionLostException();
                    }
                    throw new System.InvalidOperationException();
                }
                lock (syncObject) {
	                return bytesToRead;
                }
			}
        }

        public int ReadByte() {
            if (!IsOpen) {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
            lock (syncObject) {
                if (bytesToRead > 0) {
                    byte value = buffer[bufferStart];
                    bufferStart++;
                    if (bufferStart >= MaxBufferSize) {
                        bufferStart = 0;
                    }
                    bytesToRead--;
                    return value;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same non-blocking, wrap-aware copy as the TCP devices; datagram edges are not marked in
        /// what it returns.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            if (!IsOpen) {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
            if (buffer == null) {
                throw new ArgumentNullException("buffer cannot be null");
            }
            if ((offset < 0) || (offset >= buffer.Length) || (count < 0) || (count > buffer.Length - offset)) {
                throw new ArgumentException();
            }
            int bytes;
            lock (syncObject) {
                bytes = Math.Min(bytesToRead, count);
				if ((MaxBufferSize - bufferStart) >= bytes) {
                        Array.Copy(this.buffer, bufferStart, buffer, offset, bytes);
                        bufferStart += bytes;
                        if (bufferStart >= MaxBufferSize) {
                            bufferStart = 0;
                        }
				}
				else {
					int spaceToEnd = MaxBufferSize - bufferStart;
                    Array.Copy(this.buffer, bufferStart, buffer, offset, spaceToEnd);
                    Array.Copy(this.buffer, 0, buffer, offset + spaceToEnd, bytes - spaceToEnd);
                    bufferStart = bytes - spaceToEnd;
				}
                bytesToRead -= bytes;
            }
            return bytes;
        }

        /// <summary>
        /// Sends the byte as its own one-byte datagram.
        /// </summary>
        public void WriteByte(byte b) {
            if (IsOpen) {
                try {
                    byte[] datagram = new byte[1];
                    datagram[0] = b;
                    udpClient.Send(datagram, 1);
                }
                catch {
                    throw new ConnectionLostException();
                }
            }
            else {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Copies the requested slice into a new array and sends it as one datagram to the
        /// connected remote; any failure, including a bad offset or count, becomes
        /// ConnectionLostException.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count) {
            if (IsOpen) {
                try {
                    byte[] datagram = new byte[count];
                    Array.Copy(buffer, offset, datagram, 0, count);
                    udpClient.Send(datagram, count);
                }
                catch {
                    throw new ConnectionLostException();
                }
            }
            else {
                if (wasOpened) {
                    throw new ConnectionLostException();
                }
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// There is no already-open check, so each call creates a new send client and starts
        /// another reader.
        /// </summary>
        public void Open() {
            try {
                udpClient = new System.Net.Sockets.UdpClient();
                // Connect only fixes the default remote for Send; no packet is exchanged, so
                // success does not show the peer is reachable.
                udpClient.Connect(address, port);

                wasOpened = true;
                stopThread = false;
                thread = new Thread(Reader);
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex) {
                throw new ConnectionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Same stop-and-join logic as the TCP devices; the reader closes both UDP clients.
        /// </summary>
        public void Close() {
            try {
                if ((thread != null) && (stopThread == false)) {
                    stopThread = true;
                    thread.Join();
                }
                thread = null;
                wasOpened = false;
            }
            catch (Exception ex) {
                throw new ConnectionException(ex.Message, ex);
            }
        }

        public void Dispose() {
            try {
                Close();
            }
            catch {
            }
        }
    }

    /// <summary>
    /// Base of the connection errors; ErrorCode holds one of the Error* constants or a
    /// ConnectionExceptionErrorCode value when a code constructor is used, and 0 with the
    /// message-only constructors.
    /// </summary>
    public class ConnectionException : Exception {

        public const int ErrorConnectionLost = 1;
        public const int ErrorConnectionOpening = 2;
		public const int ErrorRFiSettings = 3;
		
        private int errorCode;

        public ConnectionException(string message) : base(message) {
        }

        /// <summary>
        /// Code-only form used by ConnectionLostException; Message is then the default Exception
        /// text.
        /// </summary>
        public ConnectionException(int errorCode) {
            this.errorCode = errorCode;
        }

        public ConnectionException(string message, Exception innerException) : base(message, innerException) {
        }

        public ConnectionException(int errorCode, string message, Exception innerException) : base(message, innerException) {
            this.errorCode = errorCode;
        }

        public int ErrorCode {
            get {
                return this.errorCode;
            }
        }
    }

    /// <summary>
    /// Error codes of a ConnectionException beyond its Error* constants (1 to 3).
    /// </summary>
    public enum ConnectionExceptionErrorCode {
        COM_PORT_NOT_EXIST = 4
    }

    /// <summary>
    /// Thrown by the devices when a session that was opened has ended or a write fails, with
    /// ErrorCode set to ErrorConnectionLost.
    /// </summary>
    public class ConnectionLostException : ConnectionException {

        public ConnectionLostException() : base(ConnectionException.ErrorConnectionLost) {
        }
    }

    public class ConnectionOpeningException : ConnectionException {

        /// <summary>
        /// Fixed message with ErrorConnectionOpening, and the cause kept as the inner exception.
        /// </summary>
        public ConnectionOpeningException(Exception e) : base(ConnectionException.ErrorConnectionOpening, "Error opening connection.", e) {
        }
    }

	/// <summary>
	/// Same pattern as ConnectionOpeningException, with ErrorRFiSettings.
	/// </summary>
	public class ConnectionRFiSettingsException : ConnectionException {

		public ConnectionRFiSettingsException(Exception e) : base(ConnectionException.ErrorRFiSettings, "Unable to set RFi Settings.", e) {
		}
	}		
}
