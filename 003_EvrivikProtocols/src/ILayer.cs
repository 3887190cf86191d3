namespace Evrivik.Protocols
{
	/// <summary>
	/// This interface provides all the functions required to implement layer operations for the protocol.
	/// </summary>
	public interface ILayer
	{
        /// <summary>
        /// Gets or sets the parent layer, which is above this layer. This is usually used at the communication interface level to take the data and pass it to this layer.
        /// </summary>
        /// <value>The parent layer.</value>
		ILayer ParentLayer { get; set; }

        /// <summary>
        /// Gets or sets the child layer, which is below this layer. This is typically used when sending data.
        /// </summary>
        /// <value>The child layer.</value>
		ILayer ChildLayer { get; set; }

        /// <summary>
        /// Gets the maximum length of the data segment. This is used when requesting layers to segment their data into smaller packets or reorganize packets into a larger packet.
        /// </summary>
        /// <value>The length of the maximum data segment.</value>
		int MaxDataSegmentLength { get; }

        /// <summary>
        /// Appends a packet to this layer. The packet will be converted into raw bytes and passed to the AppendBytes function.
        /// </summary>
        /// <param name="packet">The packet to be appended to this layer.</param>
        /// <param name="settings">Some settings layer use to append data from lower layers to upper layers.</param>
		void AppendPacket(IPacket packet, PacketSettings settings);
		
        /// <summary>
        /// Appends an array of bytes to this layer.
        /// </summary>
        /// <param name="data">The data containing the packets of a lower layer.</param>
        /// <param name="settings">Some settings layer use to append data from lower layers to upper layers.</param>
		void AppendBytes(byte[] data, PacketSettings settings);

		/// <summary>
		/// Appends a block of data to this layer.
		/// </summary>
		/// <param name="data">The data containing all packets.</param>
		/// <param name="offset">The start offset in the buffer.</param>
		/// <param name="count">The count of bytes, starting at offset.</param>
		/// <param name="settings">Some settings layer use to append data from lower layers to upper layers.</param>
		void AppendBytes(byte[] data, int offset, int count, PacketSettings settings);

		/// <summary>
		/// Writes a packet to the lower layer. The packet will be stored at the lowest possible layer.
        /// </summary>
        /// <param name="packet">The packet to write to the interface.</param>
        /// <param name="settings">Some settings layer use to send data to lower layers.</param>
		void SendPacket(IPacket packet, PacketSettings settings);

        /// <summary>
        /// Writes a series of bytes to the lower layer. The packets are stored at the lowest possible layer.
        /// </summary>
        /// <param name="data">The data containing all packets to write to the interface.</param>
        /// <param name="settings">Some settings layer use to send data to lower layers.</param>
		void SendBytes(byte[] data, PacketSettings settings);

		/// <summary>
		/// Writes a series of bytes to the lower layer. The packets are stored at the lowest possible layer.
		/// </summary>
		/// <param name="data">The data containing all packets to write to the interface.</param>
		/// <param name="offset">The start offset in the buffer.</param>
		/// <param name="count">The count of bytes to write.</param>
		/// <param name="settings">Some settings layer use to send data to lower layers.</param>
		void SendBytes(byte[] data, int offset, int count, PacketSettings settings);
		
		/// <summary>
		/// Reinitializes the layer. Any data in layers is removed upon this event.
		/// </summary>
		/// <param name="value">If value is true, the layers are reinitialized completely (e.g. also TCP connections are terminated).</param>
        /// <param name="settings">Some passed settings which can disable features in some layers.</param>
        void Reinitialize(bool value, PacketSettings settings);
    }
}
