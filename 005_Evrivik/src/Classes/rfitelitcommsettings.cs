/*
 * Holds the radio parameters for a Telit module on top of the inherited communication settings,
 * and writes them to or reads them from a Settings store. Field initializers and the constructor
 * supply the defaults. ToSettings and FromSettings each let the base class handle its own values
 * first, then handle every Telit value under a key made of the caller's prefix plus a fixed
 * suffix, all in one section. FromSettings passes each property's current value as the fallback,
 * so a key missing from the store leaves that property unchanged. RFBaudrate is computed from
 * RFSpeed and is never stored.
 */
using System;
using System.Text;

namespace Evrivik.Classes
{
    /// <summary>
    /// Telit specific communication settings.
    /// </summary>
    [Serializable]
	public class RFiTelitCommSettings : RFiCommSettingsBase
    {
        /// <summary>
        /// Key suffixes appended to the caller's param prefix; with param "Radio." the mode is
        /// stored as "Radio.Mode". Renaming one makes FromSettings miss values saved under the old
        /// key, and the property then keeps its current value.
        /// </summary>
        private const string ParamMode = "Mode";
        private const string ParamSubband = "Subband";
        private const string ParamChannel = "Channel";
        private const string ParamRFSpeed = "RFSpeed";
        private const string ParamRFPower = "RFPower";
        private const string ParamRFFlags = "RFFlags";
        private const string ParamAESKey = "AESKey";
        private const string ParamLPMode = "LPMode";
        private const string ParamWORPeriod = "WORPeriod";
        private const string ParamWORDuration = "WORDuration";
        private const string ParamWORTimeout = "WORTimeout";
        private const string ParamPLLong = "PLLong";
        private const string ParamPLShort = "PLShort";
        private const string ParamWORTxDelay = "WORTxDelay";
        private const string ParamTXNumRetries = "TXNumRetries";
        private const string ParamTXLBT = "TXLBT";
        private const string ParamTXRndTime = "TXRndTime";
        private const string ParamTXTimeout = "TXTimeout";

        /// <summary>
        /// Bit values combined in RFFlags. Each is a distinct power of two, so they can be ORed
        /// together and tested one at a time without overlapping.
        /// </summary>
        public const int Flag_SenderAddress = 1;
        public const int Flag_CarriageReturn = 2;
        public const int Flag_NumericHeader = 4;
        public const int Flag_AES = 8;
        public const int Flag_StatusAnswer = 16;
        public const int Flag_2BNumericHeader = 32;
        public const int Flag_ACK = 64;
        public const int Flag_RSSI = 128;

        /// <summary>
        /// 1 + 4 + 32 + 64 + 128 + 16 = 245, which is 0xF5 as the RFFlags doc says; CarriageReturn
        /// (2) and AES (8) are left out.
        /// </summary>
        public const int Default_RFFlags = Flag_SenderAddress | 
            Flag_NumericHeader | Flag_2BNumericHeader |
            Flag_ACK | Flag_RSSI | Flag_StatusAnswer;

        /// <summary>
        /// These initial values are the effective defaults: a fresh instance loaded from a store
        /// with no Telit keys keeps exactly these, because FromSettings falls back to the current
        /// property values.
        /// </summary>
        private int mMode = 9;
        private int mSubband = 10;
        private int mChannel = 1;
        private int mRFSpeed = 3;
        private int mRFPower = 7;
        private int mRFFlags = Default_RFFlags;
        private string mAESKey = "0000000000000000";
        private int mLPMode = 5;
        private int mWORPeriod = 1000;
        private int mWORDuration = 10;
        private int mWORTimeout = 2000;
        private int mPLLong = 5000;
        private int mPLShort = 8;
        private int mWORTxDelay = 10;
        private int mTXNumRetries = 2;
        private int mTXLBT = 0;
        private int mTXRndTime = 0;
        private int mTXTimeout = 30;

        /// <summary>
        /// Constructor filling default values.
        /// </summary>
		public RFiTelitCommSettings() : base()
		{
			// base() has already run here, so these assignments replace whatever the base
			// constructor put in the inherited address, baud rate and DTR members.
			PhysicalAddress = 65000;	// the default address of the module
			LogicalAddress = 65000;
			BaudRate = 19200;			// the default baudrate of the module
			DTR = false;				// the DTR signal must not be supplied by the PC !!!
		}

        /// <summary>
        /// Telit RF connectivity mode. Default 9 - FLEX protocol, DataId packets.
        /// </summary>
        public int Mode
        {
            get { return mMode; }
            set { mMode = value; }
        }

        /// <summary>
        /// Telit RF frequency subband. Default 10.
        /// </summary>
        public int Subband
        {
            get { return mSubband; }
            set { mSubband = value; }
        }

        /// <summary>
        /// Telit RF frequency channel. Default 1.
        /// </summary>
        public int Channel
        {
            get { return mChannel; }
            set { mChannel = value; }
        }

        /// <summary>
        /// Telit RF bitrate. Default 3 - 38400 bps.
        /// </summary>
        public int RFSpeed
        {
            get { return mRFSpeed; }
            set { mRFSpeed = value; }
        }

        /// <summary>
        /// Radio speed in baud. Can't be copied to Telit module.
        /// </summary>
        public int RFBaudrate
        {
            get
            {
                // Maps the stored speed code to bits per second, e.g. RFSpeed 2 gives 19200. The
                // RFSpeed setter accepts any int, so codes outside 0–4 (such as 7 or -1) fall
                // through to the default branch and report 38400, the same as code 3.
                switch (RFSpeed)
                {
                    case 0: return 4800;
                    case 1: return 9600;
                    case 2: return 19200;
                    // Code 3 and every unknown code share this branch. Because the default label
                    // sits here and not last, case 4 below is still reachable and returns 115200.
                    case 3: default: return 38400;
                    case 4: return 115200;
                }
            }
        }

        /// <summary>
        /// Telit RF power. Default 7.
        /// </summary>
        public int RFPower
        {
            get { return mRFPower; }
            set { mRFPower = value; }
        }

        /// <summary>
        /// Telit RF flags. Default 0xF5.
        /// </summary>
        public int RFFlags
        {
            // Neither the getter nor the setter masks the value, so bits above 128 are stored and
            // persisted exactly as set.
            get { return mRFFlags; }
            set { mRFFlags = value; }
        }

        /// <summary>
        /// AES key string. Default 16x '0'.
        /// </summary>
        public string AESKey
        {
            get { return mAESKey; }
            set { mAESKey = value; }
        }

        /// <summary>
        /// Telit LP mode. Default 5.
        /// </summary>
        public int LPMode
        {
            get { return mLPMode; }
            set { mLPMode = value; }
        }

        /// <summary>
        /// Telit WOR period. Default 1000.
        /// </summary>
        public int WORPeriod
        {
            get { return mWORPeriod; }
            set { mWORPeriod = value; }
        }

        /// <summary>
        /// Telit WOR duration. Default 10.
        /// </summary>
        public int WORDuration
        {
            get { return mWORDuration; }
            set { mWORDuration = value; }
        }

        /// <summary>
        /// Telit WOR timeout. Default 2000.
        /// </summary>
        public int WORTimeout
        {
            get { return mWORTimeout; }
            set { mWORTimeout = value; }
        }

        /// <summary>
        /// Telit preamble long. Default 5000.
        /// </summary>
        public int PLLong
        {
            get { return mPLLong; }
            set { mPLLong = value; }
        }

        /// <summary>
        /// Telit preamble short. Default 8.
        /// </summary>
        public int PLShort
        {
            get { return mPLShort; }
            set { mPLShort = value; }
        }

        /// <summary>
        /// Telit WOR transmit delay. Default 10.
        /// </summary>
        public int WORTxDelay
        {
            get { return mWORTxDelay; }
            set { mWORTxDelay = value; }
        }

        /// <summary>
        /// Telit transmit number of retries. Default 2.
        /// </summary>
        public int TXNumRetries
        {
            get { return mTXNumRetries; }
            set { mTXNumRetries = value; }
        }

        /// <summary>
        /// Telit LBT. Default 0.
        /// </summary>
        public int TXLBT
        {
            get { return mTXLBT; }
            set { mTXLBT = value; }
        }

        /// <summary>
        /// Telit transmitter random time. Default 0.
        /// </summary>
        public int TXRndTime
        {
            get { return mTXRndTime; }
            set { mTXRndTime = value; }
        }

        /// <summary>
        /// Telit transmitter timeout. Default 30.
        /// </summary>
        public int TXTimeout
        {
            get { return mTXTimeout; }
            set { mTXTimeout = value; }
        }

        /// <summary>
        /// Writes the settings to a Settings structure.
        /// </summary>
        protected internal override void ToSettings(Settings settings, string section, string param)
        {
            // The base writes its own keys first, in the same section with the same prefix, so the
            // suffixes below must not clash with names the base class uses.
            base.ToSettings(settings, section, param);
            // All values except AESKey are stored as integers. Nothing is range-checked on the way
            // out, so whatever the setters accepted is written as is.
            settings.SetInteger(section, param + ParamMode, Mode);
            settings.SetInteger(section, param + ParamSubband, Subband);
            settings.SetInteger(section, param + ParamChannel, Channel);
            settings.SetInteger(section, param + ParamRFSpeed, RFSpeed);
            settings.SetInteger(section, param + ParamRFPower, RFPower);
            settings.SetInteger(section, param + ParamRFFlags, RFFlags);
            // AESKey is the only string-typed value here and is written as text with SetString.
            settings.SetString(section, param + ParamAESKey, AESKey);
            settings.SetInteger(section, param + ParamLPMode, LPMode);
            settings.SetInteger(section, param + ParamWORPeriod, WORPeriod);
            settings.SetInteger(section, param + ParamWORDuration, WORDuration);
            settings.SetInteger(section, param + ParamWORTimeout, WORTimeout);
            settings.SetInteger(section, param + ParamPLLong, PLLong);
            settings.SetInteger(section, param + ParamPLShort, PLShort);
            settings.SetInteger(section, param + ParamWORTxDelay, WORTxDelay);
            settings.SetInteger(section, param + ParamTXNumRetries, TXNumRetries);
            settings.SetInteger(section, param + ParamTXLBT, TXLBT);
            settings.SetInteger(section, param + ParamTXRndTime, TXRndTime);
            settings.SetInteger(section, param + ParamTXTimeout, TXTimeout);
        }

        /// <summary>
        /// Reads the settings from a Settings structure.
        /// </summary>
        protected internal override void FromSettings(Settings settings, string section, string param)
        {
            // Mirrors ToSettings key for key. A value written by one and read by the other
            // survives a round trip only while both use the same suffix and type.
            base.FromSettings(settings, section, param);
            // Each read passes the property's current value as the default. Loading into an
            // instance that already holds data therefore overlays only the keys present in the
            // store and keeps the rest.
            Mode = settings.GetInteger(section, param + ParamMode, Mode);
            Subband = settings.GetInteger(section, param + ParamSubband, Subband);
            Channel = settings.GetInteger(section, param + ParamChannel, Channel);
            RFSpeed = settings.GetInteger(section, param + ParamRFSpeed, RFSpeed);
            RFPower = settings.GetInteger(section, param + ParamRFPower, RFPower);
            // RFFlags is read back as a plain integer. A stored 245 restores the default flag set,
            // and any other combination, including unknown bits, is taken over without checks.
            RFFlags = settings.GetInteger(section, param + ParamRFFlags, RFFlags);
            AESKey = settings.GetString(section, param + ParamAESKey, AESKey);
            LPMode = settings.GetInteger(section, param + ParamLPMode, LPMode);
            WORPeriod = settings.GetInteger(section, param + ParamWORPeriod, WORPeriod);
            WORDuration = settings.GetInteger(section, param + ParamWORDuration, WORDuration);
            WORTimeout = settings.GetInteger(section, param + ParamWORTimeout, WORTimeout);
            PLLong = settings.GetInteger(section, param + ParamPLLong, PLLong);
            PLShort = settings.GetInteger(section, param + ParamPLShort, PLShort);
            WORTxDelay = settings.GetInteger(section, param + ParamWORTxDelay, WORTxDelay);
            TXNumRetries = settings.GetInteger(section, param + ParamTXNumRetries, TXNumRetries);
            TXLBT = settings.GetInteger(section, param + ParamTXLBT, TXLBT);
            TXRndTime = settings.GetInteger(section, param + ParamTXRndTime, TXRndTime);
            // Reads follow the same order as the writes in ToSettings. No property depends on
            // another here, so the order only keeps the two methods easy to compare.
            TXTimeout = settings.GetInteger(section, param + ParamTXTimeout, TXTimeout);
        }
    }
}
