using System;
using System.Collections.Generic;
using System.Text;
using Evrivik.Encryption;
using Evrivik.Devices;

namespace Evrivik.Classes
{
	/// <summary>
	/// Contains settings for the CS lib communications.
	/// </summary>
	[Serializable]
	public class SSPCommSettings : CommSettings
	{
		protected const string ParamLayer2UsePreamble = "Layer2.UsePreamble"; 
		protected const string ParamLayer2PreambleLength = "Layer2.PreambleLength"; 
		protected const string ParamLayer2PreambleByte = "Layer2.PreambleByte"; 
		protected const string ParamLayer2MaxLengthSize = "Layer2.MaxLengthSize";

		protected const string ParamLayer4MaxSentPackets = "Layer4.MaxSentPackets";
		protected const string ParamLayer4MaxReceivedPackets = "Layer4.MaxReceivedPackets";
		protected const string ParamLayer4MaxErrorCount = "Layer4.MaxErrorCount";
		protected const string ParamLayer4Timeout = "Layer4.Timeout";
		protected const string ParamLayer4RetryTimeout = "Layer4.RetryTimeout";
		protected const string ParamLayer4RetryCount = "Layer4.RetryCount";
		protected const string ParamLayer4DestMaxReceivedPackets = "Layer4.Dest.MaxReceivedPackets";
		protected const string ParamLayer4DestTimeout = "Layer4.Dest.Timeout";
		protected const string ParamLayer4WaitInitACK = "Layer4.WaitInitACK";

		protected const string ParamLayer7MaxDataSegmentLength = "Layer7.MaxDataSegmentLength";
		protected const string ParamLayer7IOASize = "Layer7.IOASize";

        protected const string ParamDoNotUseAuthorization = "DoNotUseAuthorization";
        protected const string ParamLoginUserName = "Login.UserName";
        protected const string ParamLoginPassword = "Login.Password";

        protected const string ParamUseExtendedIOA = "UseExtendedIOA";

        protected const string ParamActionsCount = "Actions.Count";
        protected const string ParamActions_Format = "Actions[{0}]";

        protected const string ParamUseStandardActions = "UseStandardActions";

        
        /// <summary>
        /// Default IOA Byte Size - can be 2 or 3.
        /// </summary>
        public static int DefaultLayer7IOASize = 3;

        #region Layer 2 parameters
        // Layer 2
		private bool layer2usePreamble = false;
		private uint layer2preambleLength = 2;
		private byte layer2preambleByte = 0x0F;
		private uint layer2maxlensize = 1;
		#endregion

		#region Layer4 parameters
		private uint layer4maxSentPackets = 1;
		private uint layer4maxReceivedPackets = 1;
		private uint layer4maxErrorCount = 5;
		private long layer4timeout = 500;
		private long layer4retrytimeout = 5000;
		private uint layer4retrycount = 5;
		private uint layer4destMaxReceivedPackets = 1;
		private long layer4destTimeout = 1000;
		private bool layer4waitinitAck;
		#endregion

		#region Layer7 parameters
		private uint layer7maxDataSegmentLength = 200;
		private int layer7ioaSize = 2;
        #endregion

        #region Authorization
        private bool donotUseAuthorization = false;
        private string username = String.Empty;
        private string password = null;
        private bool rememberpassword = false;
        #endregion

        #region Actions
        private bool useExtendedIOA = true;

        private List<DeviceActionType> actions;
        private bool useStandardActions;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public SSPCommSettings()
            : base()
        {
            this.actions = new List<DeviceActionType>();
        }

		/// <summary>
		/// Specifies whether preamble bytes should be inserted at the beginning of the packet.
		/// </summary>
		public bool Layer2UsePreamble
		{
			get { return this.layer2usePreamble; }
			set { this.layer2usePreamble = value; }
		}

		/// <summary>
		/// Precise length in bytes (of the UsePreamble parameter is set ). Default is 2.
		/// </summary>
		public uint Layer2PreambleLength
		{
			get { return this.layer2preambleLength; }
			set { this.layer2preambleLength = value; }
		}

		/// <summary>
		/// Value of the preamble bytes. Default is 0x0F.
		/// </summary>
		public byte Layer2PreambleByte
		{
			get { return this.layer2preambleByte; }
			set { this.layer2preambleByte = value; }
		}

        /// <summary>
        /// Maximum size of the packet, expressed in bytes. Layer 2 parameter. Default is 1.
        /// </summary>
        public uint Layer2MaxLenSize
        {
            get { return this.layer2maxlensize; }
            set { this.layer2maxlensize = value; }
        }

        /// <summary>
		/// Maximum number of sent packets in one cycle, without them being acknowledged.
		/// </summary>
		public uint Layer4MaxSentPackets
		{
			get { return this.layer4maxSentPackets; }
			set { this.layer4maxSentPackets = value; }
		}

		/// <summary>
		/// Maximum number of packets we accept to receive before we stop the communication.
		/// </summary>
		public uint Layer4MaxReceivedPackets
		{
			get { return this.layer4maxReceivedPackets; }
			set { this.layer4maxReceivedPackets = value; }
		}

		/// <summary>
		/// Maximum number of errors (like invalid packets received) before we terminate the communication.
		/// </summary>
		public uint Layer4MaxErrorCount
		{
			get { return this.layer4maxErrorCount; }
			set { this.layer4maxErrorCount = value; }
		}
		
		/// <summary>
		/// Time we wait for an answer to our packet (analogous to Layer4DestTimeout).
		/// </summary>
		public long Layer4Timeout
		{
			get { return this.layer4timeout; }
			set { this.layer4timeout = value; }
		}

		/// <summary>
		/// If the time since the last packet send exceeds this amount, a retransmission request is created.
		/// </summary>
		public long Layer4RetryTimeout
		{
			get { return this.layer4retrytimeout; }
			set { this.layer4retrytimeout = value; }
		}

		/// <summary>
		/// If the timeout expires without response, RetryCount is decremented and the connection is retried RetryCount times.
		/// </summary>
		public uint Layer4RetryCount
		{
			get { return this.layer4retrycount; }
			set { this.layer4retrycount = value; }
		}

		/// <summary>
		/// The maximum number of received packets. If this is reached, the communication is aborted.
		/// See also MaxReceivedPackets.
		/// </summary>
		public uint Layer4DestMaxReceivedPackets
		{
			get { return this.layer4destMaxReceivedPackets; }
			set { this.layer4destMaxReceivedPackets = value; }
		}

		/// <summary>
		/// If a packet has not been received before this time expires, a retransmission request is sent.
		/// See also RetryTimeout.
		/// </summary>
		public long Layer4DestTimeout
		{
			get { return this.layer4destTimeout; }
			set { this.layer4destTimeout = value; }
		}

		/// <summary>
		/// If true, the initial ACK packet must be received.
		/// </summary>
		public bool Layer4WaitInitACK
		{
			get { return this.layer4waitinitAck; }
			set { this.layer4waitinitAck = value; }
		}

		/// <summary>
		/// The maximum allowed length of messages that can be received or sent.
		/// </summary>
		public uint Layer7MaxDataSegmentLength
		{
			get { return this.layer7maxDataSegmentLength; }
			set { this.layer7maxDataSegmentLength = value; }
		}

		/// <summary>
		/// Addres size in bytes.
		/// </summary>
		public int Layer7IOASize
		{
			get { return this.layer7ioaSize; }
			set { this.layer7ioaSize = value; }
		}

        /// <summary>
        /// If false (default), device must be logged in to get access.
        /// </summary>
        public bool DoNotUseAuthorization
        {
            get { return this.donotUseAuthorization; }
            set { this.donotUseAuthorization = value; }
        }

        /// <summary>
        /// User name. Dafault empty string.
        /// </summary>
        public string UserName
        {
            get { return this.username; }
            set { this.username = value; }
        }

        /// <summary>
        /// Password. Default null.
        /// </summary>
        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        /// <summary>
        /// If true, password is stored in the settings.
        /// </summary>
        public bool RememberPassword
        {
            get { return this.rememberpassword; }
            set { this.rememberpassword = value; }
        }

        /// <summary>
        /// Indicates whether the credentials are valid (plausible, e.g. bytes non empty).
        /// </summary>
        public bool ValidCredentials
        {
            get { return this.DoNotUseAuthorization || CheckCredentials(this.UserName, this.Password); }
        }

        /// <summary>
        /// It true, the communication lib uses extended device actions with IOA (like Backup To SD card).
        /// Otherwise the communication lib uses only nonneeding IOA commands (like Restart).
        /// </summary>
        public bool UseExtendedIOA
        {
            get { return this.useExtendedIOA; }
            set { this.useExtendedIOA = value; }
        }

        /// <summary>
        /// List of actions the application supports
        /// </summary>
        public List<DeviceActionType> Actions
        {
            get { return this.actions; }
            // A null assignment becomes an empty list, so Actions is never null for readers or for
            // ToSettings.
            set { this.actions = value == null ? new List<DeviceActionType>() : value; }
        }

        /// <summary>
        /// It true, the communication lib uses standard device actions.
        /// Otherwise the communication lib uses Actions.
        /// </summary>
        public bool UseStandardActions
        {
            get { return this.useStandardActions; }
            set { this.useStandardActions = value; }
        }

        /// <summary>
        /// Stamp which indicates the change date.
        /// </summary>
        public Guid ModificationStamp
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a new instance with the same properties values.
        /// </summary>
        public override CommSettings Clone()
        {
            // MemberwiseClone would share the list between the two objects. The copy gets its own
            // list, so adding to or removing from one copy's actions does not affect the other.
            SSPCommSettings copy = (SSPCommSettings)this.MemberwiseClone();

            copy.Actions = new List<DeviceActionType>(this.Actions);

            return copy;
        }

        /// <summary>
		/// Writes the settings to a <see cref="Settings"/> structure.
		/// </summary>
    	protected override internal void ToSettings(Settings settings, string section, string param)
    	{
    		base.ToSettings(settings, section, param);

			settings.SetBool(section, param+ParamLayer2UsePreamble, this.Layer2UsePreamble);
			// Unsigned values are stored as int. A value above int.MaxValue wraps, for example
			// 3000000000 becomes -1294967296, and the (uint) cast in FromSettings turns it back
			// into the same number.
			settings.SetInteger(section, param+ParamLayer2PreambleLength, (int)this.Layer2PreambleLength);
			settings.SetInteger(section, param+ParamLayer2PreambleByte, this.Layer2PreambleByte);
			settings.SetInteger(section, param+ParamLayer2MaxLengthSize, (int)this.Layer2MaxLenSize);

			settings.SetInteger(section, param+ParamLayer4MaxSentPackets, (int)this.Layer4MaxSentPackets);
			settings.SetInteger(section, param+ParamLayer4MaxReceivedPackets, (int)this.Layer4MaxReceivedPackets);
			settings.SetInteger(section, param+ParamLayer4MaxErrorCount, (int)this.Layer4MaxErrorCount);
			settings.SetLong(section, param+ParamLayer4Timeout, this.Layer4Timeout);
			settings.SetLong(section, param+ParamLayer4RetryTimeout, this.Layer4RetryTimeout);
			settings.SetInteger(section, param+ParamLayer4RetryCount, (int)this.Layer4RetryCount);
			settings.SetInteger(section, param+ParamLayer4DestMaxReceivedPackets, (int)this.Layer4DestMaxReceivedPackets);
			settings.SetLong(section, param+ParamLayer4DestTimeout, this.Layer4DestTimeout);
			settings.SetBool(section, param+ParamLayer4WaitInitACK, this.Layer4WaitInitACK);

			settings.SetInteger(section, param+ParamLayer7MaxDataSegmentLength, (int)this.Layer7MaxDataSegmentLength);
			settings.SetInteger(section, param+ParamLayer7IOASize, this.Layer7IOASize);

            settings.SetBool(section, param+ParamUseExtendedIOA, this.UseExtendedIOA);

            settings.SetBool(section, param + ParamDoNotUseAuthorization, this.DoNotUseAuthorization);
            settings.SetString(section, param + ParamLoginUserName, this.UserName);
            // The password is stored, encrypted, only when it is non-empty and RememberPassword is
            // set. Otherwise any previously stored entry is erased, so an old password does not
            // stay in the store.
            if (!string.IsNullOrEmpty(this.Password) && this.RememberPassword)
            {
                settings.SetString(section, param + ParamLoginPassword, SimpleAES.Instance.EncryptToString(this.Password));
            }
            else
            {
                settings.EraseParameter(section, param + ParamLoginPassword);
            }

            settings.SetBool(section, param+ParamUseStandardActions, this.UseStandardActions);
            // The count is written before the indexed entries "Actions[0]", "Actions[1]" and so
            // on. FromSettings reads the count first and then the entries.
            settings.SetInteger(section, param + ParamActionsCount, this.Actions.Count);

            for (int i = 0; i < this.Actions.Count; i++)
            {
                settings.SetInteger(section, param + String.Format(ParamActions_Format, i), (int)this.Actions[i]);
            }
        }

        /// <summary>
        /// Reads the settings from a <see cref="Settings"/> structure.
        /// </summary>
        protected override internal void FromSettings(Settings settings, string section, string param)
        {
            base.FromSettings(settings, section, param);

            this.Layer2UsePreamble = settings.GetBool(section, param + ParamLayer2UsePreamble, this.Layer2UsePreamble);
            // Each unsigned read has its own try block, so a failure on one value keeps that
            // property's current value and does not stop the remaining reads.
            try
            {
                this.Layer2PreambleLength = (uint)settings.GetInteger(section, param + ParamLayer2PreambleLength, (int)this.Layer2PreambleLength);
            }
            catch 
            { 
            }

            try
            {
                this.Layer2PreambleByte = (byte)settings.GetInteger(section, param + ParamLayer2PreambleByte, this.Layer2PreambleByte);
            }
            catch 
            { 
            }

            try
            {
                this.Layer2MaxLenSize = (uint)settings.GetInteger(section, param + ParamLayer2MaxLengthSize, (int)this.Layer2MaxLenSize);
            }
            catch
            { 
            }

            try
            {
                this.Layer4MaxSentPackets = (uint)settings.GetInteger(section, param + ParamLayer4MaxSentPackets, (int)this.Layer4MaxSentPackets);
            }
            catch 
            { 
            }

            try
            {
                this.Layer4MaxReceivedPackets = (uint)settings.GetInteger(section, param + ParamLayer4MaxReceivedPackets, (int)this.Layer4MaxReceivedPackets);
            }
            catch 
            { 
            }

            try
            {
                this.Layer4MaxErrorCount = (uint)settings.GetInteger(section, param + ParamLayer4MaxErrorCount, (int)this.Layer4MaxErrorCount);
            }
            catch 
            { 
            }

            this.Layer4Timeout = settings.GetLong(section, param + ParamLayer4Timeout, this.Layer4Timeout);
            this.Layer4RetryTimeout = settings.GetLong(section, param + ParamLayer4RetryTimeout, this.Layer4RetryTimeout);

            try
            {
                this.Layer4RetryCount = (uint)settings.GetInteger(section, param + ParamLayer4RetryCount, (int)this.Layer4RetryCount);
            }
            catch 
            { 
            }

            try
            {
                this.Layer4DestMaxReceivedPackets = (uint)settings.GetInteger(section, param + ParamLayer4DestMaxReceivedPackets, (int)this.Layer4DestMaxReceivedPackets);
            }
            catch 
            { 
            }
            
            this.Layer4DestTimeout = settings.GetLong(section, param + ParamLayer4DestTimeout, this.Layer4DestTimeout);
            this.Layer4WaitInitACK = settings.GetBool(section, param + ParamLayer4WaitInitACK, this.Layer4WaitInitACK);

            try
            {
                this.Layer7MaxDataSegmentLength = (uint)settings.GetInteger(section, param + ParamLayer7MaxDataSegmentLength, (int)this.Layer7MaxDataSegmentLength);
            }
            catch 
            {
            }

            // Both branches assign the size. An explicit stored value is kept, and a missing key
            // takes the static default (3) instead of the current value.
            if (settings.ParameterExists(section, param + ParamLayer7IOASize))
            {
                this.Layer7IOASize = settings.GetInteger(section, param + ParamLayer7IOASize, this.Layer7IOASize);
            }
            else
            {
                this.Layer7IOASize = DefaultLayer7IOASize;
            }

            this.UseExtendedIOA = settings.GetBool(section, param + ParamUseExtendedIOA, this.UseExtendedIOA);

            // Authorization and user name fall back to fixed values, not to the current ones, so a
            // loaded object never keeps credentials from before the load.
            this.DoNotUseAuthorization = settings.GetBool(section, param + ParamDoNotUseAuthorization, false);
            this.UserName = settings.GetString(section, param + ParamLoginUserName, String.Empty);

            this.Password = settings.GetString(section, param + ParamLoginPassword, null);
            if (this.Password != null)
            {
                try
                {
                    // If decryption fails, the password is dropped. Loading continues without a
                    // password.
                    this.Password = SimpleAES.Instance.DecryptString(this.Password);
                }
                catch
                {
                    this.Password = null;
                }
            }
            // RememberPassword is not stored. It is derived from whether a usable password was
            // loaded, so the next save writes the password again only in that case.
            this.RememberPassword = this.Password != null;
            
            this.UseStandardActions = settings.GetBool(section, param + ParamUseStandardActions, this.UseStandardActions);

            int count = settings.GetInteger(section, param + ParamActionsCount, 0);
            List<DeviceActionType> actions = new List<DeviceActionType>();

            for (int i = 0; i < count; i++)
            {
                string paramKey = param + String.Format(ParamActions_Format, i);
                // Reading stops at the first missing index. With Count = 5 and entry 2 absent,
                // only entries 0 and 1 are loaded.
                if (!settings.ParameterExists(section, paramKey))
                {
                    break;
                }

                int actionValue = settings.GetInteger(section, paramKey, -1);
                // Negative or missing values are skipped. A repeated action is kept only once, in
                // the position where it first appears.
                if (actionValue >= 0)
                {
                    try
                    {
                        DeviceActionType action = (DeviceActionType)actionValue;
                        if (!actions.Contains(action))
                        {
                            actions.Add(action);
                        }
                    }
                    catch
                    { 
                    }
                }
            }

            this.Actions = actions;
        }

        /// <summary>
        /// Returns true if username and password are well created
        /// </summary>
        public static bool CheckCredentials(string username, string password)
        {
            // Both user name and password must be non-null and non-empty. Whitespace counts as
            // content.
            return username != null && username.Length > 0
                && password != null && password.Length > 0;
        }
    }
}
