/*
 * Exposes serial-port output settings as strings that raise change notifications, and sends
 * message values over a SerialPort built from them. Open creates the port on first use and applies
 * the settings through InitialSerialPort only while the port is closed, so edits made while it is
 * open take effect after Close and a new Open. Send writes one line per message and adds to the
 * counter shared by all outputs. Open and Send log exceptions rather than throw them.
 */
using NLog;
using GalaSoft.MvvmLight;
using System;
using System.IO.Ports;
using System.Xml.Serialization;
using SimulatorManager.DAL;

namespace SimulatorManager.ViewModel
{
    public class OutputComPortViewModel : OutputViewModelBase, IOutput
    {
        /// <summary>
        /// Null until Open runs or the property setter assigns it; Send and Close read it without
        /// creating it.
        /// </summary>
        private SerialPort outputSerialPort;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Delay between messages in milliseconds, kept as text and parsed by the sender before
        /// each pause.
        /// </summary>
        private string _UpdateRate;

        #region Constructors
        public OutputComPortViewModel()
        {
            // A new instance waits one second between messages until the user changes this.
            UpdateRate = "1000";
        }
        #endregion

        #region Public Properties

        public SerialPort OutputSerialPort
        {
            get { return outputSerialPort; }
            set { outputSerialPort = value; }
        }

        public string UpdateRate
        {
            get { return _UpdateRate; }
            set
            {
                _UpdateRate = value;
                RaisePropertyChanged("UpdateRate");
            }
        }

        private string comPort;
        public string ComPort
        {
            get { return comPort; }
            set
            {
                comPort = value;
                RaisePropertyChanged("ComPort");
            }
        }

        private string baudRate;
        public string BaudRate
        {
            get { return baudRate; }
            set
            {
                baudRate = value;
                RaisePropertyChanged("BaudRate");
            }
        }

        private string dataBits;
        public string DataBits
        {
            get { return dataBits; }
            set
            {
                dataBits = value;
                RaisePropertyChanged("DataBits");
            }
        }

        private string parity;
        public string Parity
        {
            get { return parity; }
            set
            {
                parity = value;
                RaisePropertyChanged("Parity");
            }
        }


        private string stopBits;
        public string StopBits
        {
            get { return stopBits; }
            set
            {
                stopBits = value;
                RaisePropertyChanged("StopBits");
            }
        }

        private string handShake;
        public string HandShake
        {
            get { return handShake; }
            set
            {
                handShake = value;
                RaisePropertyChanged("HandShake");
            }
        }
        /// <summary>
        /// Built on every read, for example "COM3  Baud Rate=9600  Update Rate= 1000 ms"; no change
        /// notification is raised for it.
        /// </summary>
        public string TemplateDetail
        {
            get { return string.Format("{0}  Baud Rate={1}  Update Rate= {2} ms", ComPort, BaudRate, UpdateRate); }
        }

        /// <summary>
        /// Excluded from XML serialization because the list is computed again on each read from the
        /// ports present on this machine.
        /// </summary>
        [XmlIgnore]
        public string[] ArrayComPortsNames
        {
            get { return SerialPort.GetPortNames(); }
        }

        /// <summary>
        /// The enum names, such as "None" or "Even", are the exact strings InitialSerialPort parses
        /// back.
        /// </summary>
        [XmlIgnore]
        public string[] ArrayParities
        {
            get { return Enum.GetNames(typeof(Parity)); }
        }

        [XmlIgnore]
        public string[] ArrayStopBits
        {
            get { return Enum.GetNames(typeof(StopBits)); }
        }

        [XmlIgnore]
        public string[] ArrayHandshakes
        {
            get { return Enum.GetNames(typeof(Handshake)); }
        }
        #endregion

        public void Open()
        {
            try
            {


                if (outputSerialPort == null)
                {
                    outputSerialPort = new SerialPort();
                }

                // Settings are applied only to a closed port, because several SerialPort
                // properties cannot be changed on an open one.
                if (!outputSerialPort.IsOpen)
                {
                    InitialSerialPort();
                    outputSerialPort.Open();
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "OutputComPortViewModel::Open() - Error to open com port {0}. ", outputSerialPort.PortName);
            }
        }

        public void Send(message dataObj)
        {
            try
            {
                outputSerialPort.WriteLine(dataObj.message_value);
                // Counted only after WriteLine returns, so a failed write is not counted.
                OutputViewModelBase.MessagesSent++;
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "OutputComPortViewModel::Send() - Error to send raw data through the com port {0}. The raw data is '{1}'. ", outputSerialPort.PortName, dataObj.message_value);
            }
        }

        public void Close()
        {
            try
            {
                if (outputSerialPort.IsOpen)
                {
                    // Pending unsent bytes are dropped rather than flushed, so Close does not wait
                    // on the device.
                    outputSerialPort.DiscardOutBuffer();
                    outputSerialPort.Close();
                }
            }
            catch (System.IO.IOException exc)
            {
                _logger.Error(exc, "OutputComPortViewModel::Close() - Error to close com port {0}.", outputSerialPort.PortName);
            }
        }

        /// <summary>
        /// Any parse failure throws inside Open's try block, is logged there, and leaves the port
        /// closed.
        /// </summary>
        private void InitialSerialPort()
        {
            outputSerialPort.PortName = this.comPort;
            outputSerialPort.BaudRate = int.Parse(this.baudRate);
            // Matching is case-sensitive, so "Even" gives Parity.Even while "even" throws.
            outputSerialPort.Parity = (Parity)Enum.Parse(typeof(Parity), this.parity, false);
            outputSerialPort.DataBits = Int16.Parse(this.dataBits);
            outputSerialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), this.stopBits, false);
            outputSerialPort.Handshake = (Handshake)Enum.Parse(typeof(Handshake), this.handShake, false);
            // A write that stalls for 10 seconds throws TimeoutException, which Send logs.
            outputSerialPort.WriteTimeout = 10000;
        }

    }
}
