/*
 * Drives a bench meter over a serial port using text commands. Open sets up the link. ReadValue
 * configures the meter for the requested measurement when needed, sends a query and parses the
 * numeric reply. The mRequiresReset and mLastMeasurement fields carry state between calls, so
 * configuration is resent only after a fresh open or a change of measurement kind. A caller can
 * keep the port open across many reads, or let ReadValue open and close it around a single read.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;

namespace Evrivik.Devices
{
    public class Agilent
    {
        private SerialPort port = new SerialPort();
        private bool mRequiresReset = false;
        private AgilentMeasurement? mLastMeasurement = null;

        public Agilent()
        {
            // The link runs at 9600 baud with 8 data bits, no parity and one stop bit. Reads time
            // out after 500 ms and writes after 1000 ms.
            port.BaudRate = 9600;
            port.WriteTimeout = 1000;
            port.ReadTimeout = 500;
            port.Parity = Parity.None;
            port.DataBits = 8;
            port.StopBits = StopBits.One;
        }

        public Agilent(string portname)
            : this()
        {
            PortName = portname;
        }

        public bool IsOpen
        {
            get
            {
                return port.IsOpen;
            }
        }
        public string PortName
        {
            get { return port.PortName; }
            set
            {
                // Renaming an open port closes it, applies the name and reopens it, so the open
                // state is kept. Reopening goes through Open, which flags a reset.
                bool stateOpen = IsOpen;

                if (stateOpen) Close();
                port.PortName = value;
                if (stateOpen) Open();
            }
        }
        public bool Open()
        {
            if (IsOpen) return true;

            try
            {
                port.Open();
                port.DtrEnable = true;
                // A fresh connection makes the next ReadValue resend *RST, *CLS and the CONF
                // command before reading.
                mRequiresReset = true;
                return true;
            }
            catch
            {
                // Any failure while opening is swallowed and reported as false.
                Close();
                return false;
            }
        }
        public void Close()
        {
            if (IsOpen)
            {
                try
                {
                    port.Close();
                }
                catch { }
            }
        }

        public double ReadValue(AgilentMeasurement measurement)
        {
            double value = double.NaN;
            bool wasOpen = IsOpen;
            
            if (!Open())
                return value;

            // Reconfiguration happens on a port opened just for this call, after any Open, or when
            // the measurement kind differs from the last one. The very first call always
            // reconfigures because mLastMeasurement starts null.
            if (!wasOpen || mRequiresReset || mLastMeasurement != measurement)
            {
                Reset(measurement);
                mLastMeasurement = measurement;
            }

            //Discard old "READ?" commands
            port.DiscardInBuffer();
            port.DiscardOutBuffer();

            //Send "READ?" command
            this.SendCommand("READ?");
            // The reply is collected by waiting a fixed 500 ms and taking whatever has arrived. An
            // empty or partial reply fails to parse, and the NaN initial value is returned.
            Thread.Sleep(500);

            string valstr = port.ReadExisting().Trim();

            try
            {
                // Invariant culture makes a reply such as 1.5E-03 parse with a dot as the decimal
                // separator whatever the machine's locale.
                value = Convert.ToDouble(valstr, CultureInfo.InvariantCulture);
            }
            catch
            {
            }

            // A port opened only for this read is closed again, so the caller's open or closed
            // state is unchanged.
            if (!wasOpen)
                Close();

            return value;
        }
        
        protected void SendCommand(string command)
        {
            // A command sent on a closed port is dropped without error. Each command is terminated
            // with CR LF.
            if (IsOpen)
            {
                port.Write(command + "\r\n");
            }
        }

        protected void Reset(AgilentMeasurement measurement)
        {
            if (IsOpen)
            {
                port.DiscardInBuffer();
                port.DiscardOutBuffer();

                // NotSet skips both the reset pair and any CONF command, yet still flushes both
                // buffers and clears mRequiresReset.
                if (measurement != AgilentMeasurement.NotSet)
                {
                    //Reset
                    this.SendCommand("*RST");
                    this.SendCommand("*CLS");
                }

                switch (measurement)
                {
                    case AgilentMeasurement.CurrentAC:
                        this.SendCommand("CONF:CURR:AC AUTO;");
                        break;

                    case AgilentMeasurement.CurrentDC:
                        this.SendCommand("CONF:CURR:DC AUTO;");
                        break;

                    case AgilentMeasurement.VoltageAC:
                        this.SendCommand("CONF:VOLT:AC AUTO;");
                        break;

                    case AgilentMeasurement.VoltageDC:
                        this.SendCommand("CONF:VOLT:DC AUTO;");
                        break;
                }

                mRequiresReset = false;
            }
        }
    }
}
