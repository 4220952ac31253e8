using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Timers;

using JALVIRIO.Encryption;
using JALVIRIO.Utilities.Authentication;

namespace JALVIRIO.Utilities.Communications {

	/// <summary>
	/// Class to attempt sending mail
	/// </summary>
	/// <remarks>
	/// <pre>
	/// Action ->
	/// 1) Insure the type of thing you are sending is properly serialized, but Mailer will also attempt to serialize itself
	/// 2) Create an instance of the mailer
	/// 3) Open a non disposed of filestream from the created data file
	/// 4) Create an instance of <see cref="DataToSend" /> with the mailer instance
	/// 5) Add any other mail properties to the mailer that you would like
	/// 6) Send the message with <see cref="Mailer.SendMessage()" />
	/// </pre>
	/// </remarks>
	public sealed class Mailer : IDisposable {
		#region " Public Variables "
		/// <summary>
		/// Enum to hold the security settings we use with a given SMTP mail server
		/// </summary>
		public enum MailSecurity { SSL3, TLS, None }
		/// <summary>
		/// Default possible ports to attempt to connect to with SMTP server
		/// </summary>
		public static readonly int[] SmtpServerPorts = new int[] { 25, 587 };
		#endregion

		#region " Private Variables "
		private string _appVersion;
		private string _body;
		private bool _ignoreCertErrors = false;
		private DataToSend _dataToSend;

		private Logger _logger;
		/// <summary>
		/// Server Port (Typically 25)
		/// </summary>
		private int _port = 25;
		/// <summary>
		/// SMTP server name
		/// </summary>
		private string _server;

		#region " Countout Error Variables "
		private int _mailAbortThreshold = -1;
		private int _mailThresholdCount = 0;
		private System.Timers.Timer _timer;
		#endregion

		#region " Event Handler Holders "
		private MailErrorEventHandler mailError;
		private MailSentEventHandler mailSent;
		#endregion

		#region " Optional IMAP properties "
		private string _from;
		private string _subject;
		private string _to;
		private string _toCC;
		private MailSecurity _encryption = MailSecurity.None;
		#endregion
		#endregion

		#region " Constructor "
		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="serverAddress">(Optional)<see cref="IPAddress" /> property of the SMTP Server</param>
		public Mailer(IPAddress serverAddress)
			: this(serverAddress, 25, MailSecurity.TLS) {
		}
		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="serverAddress">(Optional)<see cref="IPAddress" /> property of the SMTP Server</param>
		/// <param name="port">(Optional) <see cref="Int32" /> Port to go through (typically 25)</param>
		public Mailer(IPAddress serverAddress, Int32 port)
			: this(serverAddress, port, MailSecurity.TLS) {
		}
		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="serverAddress">(Optional)<see cref="IPAddress" /> property of the SMTP Server</param>
		/// <param name="port">(Optional) <see cref="Int32" /> Port to go through (typically 25)</param>
		/// <param name="encryption">(Optional) <see cref="MailSecurity" /> for the email</param>
		public Mailer(IPAddress serverAddress, Int32 port, MailSecurity encryption)
			: this(serverAddress.ToString(), port, encryption) {
		}
		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="serverName">(Optional)<see cref="String" /> name of the SMTP Server</param>
		public Mailer(String serverName)
			: this(serverName, 25, MailSecurity.TLS) {
		}
		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="serverName">(Optional)<see cref="String" /> name of the SMTP Server</param>
		/// <param name="port">(Optional) <see cref="Int32" /> Port to go through (typically 25)</param>
		public Mailer(String serverName, Int32 port)
			: this(serverName, port, MailSecurity.TLS) {
		}
		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="serverName">(Optional)<see cref="String" /> name of the SMTP Server</param>
		/// <param name="port">(Optional) <see cref="Int32" /> Port to go through (typically 25)</param>
		/// <param name="encryption">(Optional) <see cref="MailSecurity" /> for the email</param>
		public Mailer(String serverName, Int32 port, MailSecurity encryption) {
			FilesToAttach = new List<FileInfo>();
			AbortThreshold = -1;
			if (_logger == null) {
				_logger = Logger.GetInstance();
			}

			if (_logger.OutputPath == null) {
				_logger.OutputPath = Assembly.GetExecutingAssembly().Location + ".log";
			}

			BodyText = "";
			SMTPServer = serverName;
			Port = port;
			Encryption = encryption;
			_to = null;
			_toCC = null;
		}
		#endregion

		#region " Events "
		/// <summary>
		/// Event handler for when a custom exception is thrown
		/// </summary>
		/// <remarks>
		/// Using <see cref="fireError(Exception)" />
		/// </remarks>
		public event MailErrorEventHandler OnMailError {
			add {
				MailErrorEventHandler prevHandler;
				MailErrorEventHandler newHandler = mailError;
				do {
					prevHandler = newHandler;
					MailErrorEventHandler combinedHandler = (MailErrorEventHandler)Delegate.Combine(prevHandler, value);
					newHandler = Interlocked.CompareExchange<MailErrorEventHandler>(ref mailError, combinedHandler, prevHandler);
				} while (newHandler != prevHandler);
			}
			remove {
				MailErrorEventHandler prevHandler;
				MailErrorEventHandler newHandler = mailError;
				do {
					prevHandler = newHandler;
					MailErrorEventHandler combinedHandler = (MailErrorEventHandler)Delegate.Remove(prevHandler, value);
					newHandler = Interlocked.CompareExchange<MailErrorEventHandler>(ref mailError, combinedHandler, prevHandler);
				} while (newHandler != prevHandler);
			}
		}
		/// <summary>
		/// Event handler for when an email has been sent successfully
		/// </summary>
		/// <remarks>
		/// Using <see cref="fireMailSent" />
		/// </remarks>
		public event MailSentEventHandler OnMailSent {
			add {
				MailSentEventHandler prevHandler;
				MailSentEventHandler newHandler = mailSent;
				do {
					prevHandler = newHandler;
					MailSentEventHandler combinedHandler = (MailSentEventHandler)Delegate.Combine(prevHandler, value);
					newHandler = Interlocked.CompareExchange<MailSentEventHandler>(ref mailSent, combinedHandler, prevHandler);
				} while (newHandler != prevHandler);
			}
			remove {
				MailSentEventHandler prevHandler;
				MailSentEventHandler newHandler = mailSent;
				do {
					prevHandler = newHandler;
					MailSentEventHandler combinedHandler = (MailSentEventHandler)Delegate.Remove(prevHandler, value);
					newHandler = Interlocked.CompareExchange<MailSentEventHandler>(ref mailSent, combinedHandler, prevHandler);
				} while (newHandler != prevHandler);
			}
		}
		#endregion

		#region " Properties "
		/// <summary>
		/// Define a number of times that this instance is ALLOWED to send emails within a minute
		/// </summary>
		/// <value><see cref="Int32" /> number of emails that are allowed to be sent within a minute (resets after a minute)</value>
		/// <returns><see cref="Int32" /></returns>
		/// <remarks>(Optional)A value less than or equal to 0 effectively turns this property off</remarks>
		public Int32 AbortThreshold {
			get { return _mailAbortThreshold; }
			set {
				_mailAbortThreshold = value;
				enableMailThreshold(value > 0);
			}
		}

		/// <summary>
		/// Store the version of the application triggering the email
		/// </summary>
		/// <value><see cref="String" /> version of the application</value>
		/// <returns><see cref="String" /></returns>
		/// <remarks>(Optional) Included in the notification email to notify developers of which version of application was running</remarks>
		public String AppVersion {
			get { return _appVersion; }
			set { _appVersion = value; }
		}
		/// <summary>
		/// Body of the email
		/// </summary>
		/// <value><see cref="String" /> Body of the email</value>
		/// <returns><see cref="String" /></returns>
		/// <remarks>(Optional) Change the standard string that is used to create the mesasge body</remarks>
		public String BodyText {
			get { return _body; }
			set {
				StringBuilder sb = new StringBuilder();

				string senderName = Dns.GetHostName();

				//Create body text
				sb.Append(value);
				sb.Append(Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append(
					"***********************************************************************************************");
				sb.Append(Environment.NewLine);
				if (_appVersion != null) {
					sb.Append("Message sent from application v");
					sb.Append(_appVersion);
					sb.Append(" from");
				} else {
					sb.Append("From");
				}
				sb.Append(" \"");
				sb.Append(senderName);

				_logger.WriteLine("Changed mail setting \"Body\"", 2);
				_body = sb.ToString();
			}
		}
		/// <summary>
		/// CC address
		/// </summary>
		/// <value><see cref="String" /> of the CC Address</value>
		/// <returns><see cref="String" /></returns>
		/// <remarks>(Optional) Add a CC Address to the ridiculous header complexity</remarks>
		public String CC {
			get { return _toCC; }
			set {
				_logger.WriteLine("Changed mail setting \"To (CC)\" from \"" + _toCC + "\" to \"" + value + "\"", 2);
				_toCC = value;
			}
		}
		/// <summary>
		/// Data that will be attached to an email
		/// </summary>
		/// <value><see cref="DataToSend" /> structure containing the filename AND fileStream</value>
		/// <returns><see cref="DataToSend" /></returns>
		/// <remarks><see cref="DataToSend.IsEmpty" /></remarks>
		public DataToSend DataToAttach {
			get { return _dataToSend; }
			set {
				_logger.WriteLine("Attaching data to email", 2);
				_dataToSend = value;
			}
		}
		public List<FileInfo> FilesToAttach { get; set; }

		/// <summary>
		/// What encryption do you use to send an email over SMTP (normal)
		/// </summary>
		/// <value><see cref="MailSecurity" /></value>
		/// <returns><see cref="MailSecurity" /></returns>
		/// <remarks>(Optional) Changes the type of security to use when sending email</remarks>
		public MailSecurity Encryption {
			get { return _encryption; }
			set {
				_logger.WriteLine(
					"Changed mail setting \"Encryption\" from \"" + _encryption + "\" to \"" + value + "\"", 2);
				_encryption = value;
				if (value == MailSecurity.TLS) {
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
				} else {
					ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
				}
			}
		}
		/// <summary>
		/// From address
		/// </summary>
		/// <value><see cref="String" /> of the From address</value>
		/// <returns><see cref="String" /></returns>
		/// <remarks>(Optional) Sets the From email address</remarks>
		public String From {
			get { return _from; }
			set {
				_logger.WriteLine("Changed mail setting \"From\" from \"" + _from + "\" to \"" + value + "\"", 2);
				_from = value;
			}
		}
		/// <summary>
		/// Property describing whether certificate errors should be ignored, such as errors due to an untrusted certificate
		/// </summary>
		/// <value><see cref="Boolean" /></value>
		/// <returns><see cref="bool" /></returns>
		/// <remarks>[Optional] Used to keep mailer from using certificate validation.</remarks>
		public bool IgnoreCertificateErrors {
			get { return _ignoreCertErrors; }
			set { _ignoreCertErrors = value; }
		}
		/// <summary>
		/// Port used by the SMTP Server
		/// </summary>
		/// <value><see cref="Int32" /> port to send through (Typically 25)</value>
		/// <returns><see cref="Int32" /></returns>
		public Int32 Port {
			get { return _port; }
			private set {
				_logger.WriteLine(
					"Changed mail setting \"Port\" from \"" + _port + "\" to \"" + value + "\"", 2);
				_port = value;
			}
		}
		/// <summary>
		/// Name of the SMTP Server being used
		/// </summary>
		/// <value><see cref="String" /> server name</value>
		/// <returns><see cref="String" /></returns>
		public String SMTPServer {
			get { return _server; }
			private set {
				_logger.WriteLine(
					"Changed mail setting \"SMTP Server\" from \"" + _server + "\" to \"" + value + "\"", 2);
				_server = value;
			}
		}
		/// <summary>
		/// Subject of the email being sent
		/// </summary>
		/// <value><see cref="String" /> subject</value>
		/// <returns><see cref="String" /></returns>
		public String Subject {
			get { return _subject; }
			set {
				_logger.WriteLine("Changed mail setting \"Subject\" from \"" + _subject + "\" to \"" + value + "\"", 2);
				_subject = value;
			}
		}
		/// <summary>
		/// To address
		/// </summary>
		/// <value><see cref="String" /> of the To address (or addresses, semicolon delimited)</value>
		/// <returns><see cref="String" /></returns>
		public String To {
			get { return _to; }
			set {
				_logger.WriteLine("Changed mail setting \"To\" from \"" + _to + "\" to \"" + value + "\"", 2);
				_to = value;
			}
		}
		/// <summary>
		/// Property describing the user credentials to authenticate when sending the SMTP message
		/// </summary>
		/// <value><see cref="UserCredentials" /></value>
		/// <returns><see cref="UserCredentials" /></returns>
		public JALVIRIO.Utilities.Authentication.UserCredentials SMTPAuthCredentials {
			get { return _smtpAuthCredentials; }
			set { _smtpAuthCredentials = value; }
		}
		private UserCredentials _smtpAuthCredentials;
		#endregion

		#region " Private Properties "
		private bool isAbortThresholdEnabled {
			get {
				lock (this) {
					return AbortThreshold > 0;
				}
			}
			set { enableMailThreshold(value); }
		}
		#endregion

		#region " Methods "
		#region " Public "
		/// <summary>
		/// Used to override .NET's default certificate handling when sending mail.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="certificate"></param>
		/// <param name="chain"></param>
		/// <param name="sslPolicyErrors"></param>
		/// <returns></returns>
		public static bool RemoteServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
			return true;
		}

		/// <summary>
		/// Dispose of the instance of this object
		/// </summary>
		public void Dispose() {
			if (_timer != null) {
				try {
					_timer.Dispose();
				} catch {
				}
			}
		}
		/// <summary>
		/// Attempt to send a message
		/// </summary>
		public void SendMessage() {
			SendMessage(false);
		}
		/// <summary>
		/// Attempt to send a message either threaded or single process
		/// </summary>
		/// <param name="threaded">Boolean value describing whether to run the send message within a ThreadPool (<term>True</term>) or whether to block until complete (<term>False</term>)</param>
		public void SendMessage(bool threaded) {
			_logger.WriteLine("Starting process to send a new SMTP message...");
			if (threaded) {
				ThreadPool.QueueUserWorkItem(sendMsg, new Object());
			} else {
				sendMsg(null);
			}
		}
		#endregion

		#region " Private "
		private void enableMailThreshold(bool enabled) {
			lock (this) {
				if (enabled) {
					if (_timer != null) _timer.Dispose();
					_timer = new System.Timers.Timer();
					_timer.Interval = 60000; //1 Minute
					_timer.Elapsed += thresholdTimer_Elapsed;
					_timer.Start();
					_mailThresholdCount = 0;
				} else {
					_mailThresholdCount = 0;
					if (_timer != null) {
						_timer.Stop();
						_timer.Elapsed -= thresholdTimer_Elapsed;
						_timer.Dispose();
						_timer = null;
					}
				}
			}
		}
		/// <summary>
		/// Check if the application has reached its threshold
		/// </summary>
		/// <returns><see cref="Boolean" /> whether threshold was met. TRUE if met, FALSE if not</returns>
		private bool exceedsAbortThreshold() {
			if (isAbortThresholdEnabled) {
				if (_mailThresholdCount < AbortThreshold) {
					_mailThresholdCount++;
				} else {
					_logger.WriteErrorLine("Mail Abort Threshold reached!  Aborting send of SMTP message!",
						new Exception("Body: " + BodyText));
					return true;
				}
			} else if (AbortThreshold > 0) {
				isAbortThresholdEnabled = true;
			}
			return false;
		}
		/// <summary>
		/// Fire the event that an error has occurred and throw it up to the invoker
		/// </summary>
		/// <param name="e"><see cref="Exception"/></param>
		private void fireError(Exception e) {
			_logger.WriteErrorLine("Error in mail handler!", e);
			if (e.InnerException != null && e.InnerException.Message != null) {
				_logger.WriteErrorLine("Addtional Error Details: " + e.InnerException.Message);
			}
			if (mailError != null) {
				mailError.Invoke(this, e);
			}
		}
		/// <summary>
		/// Fire the event that the email has been sent
		/// </summary>
		private void fireMailSent() {
			if (DataToAttach.DataStream != null) {
				if (DataToAttach.DataStream.CanRead) {
					DataToAttach.DataStream.Close();
				}
			}
			DataToAttach = DataToSend.Empty;
			_logger.WriteLine("Mail sent successfully.");
			if (mailSent != null) {
				mailSent.Invoke(this, new EventArgs());
			}
		}
		/// <summary>
		/// Private thread safe consolidation method for sending a mail
		/// </summary>
		/// <param name="o"></param>
		private void sendMsg(object o) {
			if (!validateSetup()) {
				_logger.WriteLine("Invalid setup of mail message, unable to send...");
				return;
			}
			if (exceedsAbortThreshold()) {
				return;
			}
			Stream dataStream = null;
			try {
				_logger.WriteLine("Generating message.", 1);
				using (MailMessage msg = new MailMessage(From, To.Replace(';', ','), Subject, BodyText)) {
					if (CC != null && CC.Length > 0) {
						msg.CC.Add(CC);
					}
					foreach (var file in FilesToAttach) {
						if (file.Exists) {
							_logger.WriteLine("Attaching file - " + file.FullName, 1);
							msg.Attachments.Add(new Attachment(file.FullName));
						}
					}
					if (DataToAttach.DataStream != null) {
						dataStream = DataToAttach.DataStream;
						_logger.WriteLine("Attaching datastream.", 1);
						msg.Attachments.Add(new Attachment(dataStream, DataToAttach.NameOfFile));
					} else if (DataToAttach.PathToAttachment != null) {
						_logger.WriteLine("Creating / attaching datastream.", 1);
						if (!File.Exists(DataToAttach.PathToAttachment)) {
							dataStream = new FileStream(
								DataToAttach.PathToAttachment + ".xml", FileMode.Open, FileAccess.Read,
								FileShare.Read);
						} else {
							dataStream = new FileStream(DataToAttach.PathToAttachment, FileMode.Open,
								FileAccess.Read, FileShare.Read);
						}
						msg.Attachments.Add(new Attachment(dataStream,DataToAttach.NameOfFile));
					}
					_logger.WriteLine("Creating SMTP client.", 1);
					if(IgnoreCertificateErrors == true) {
						ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteServerCertificateValidationCallback);
					}
					SmtpClient smtp = new SmtpClient(SMTPServer, Port);
					smtp.EnableSsl = Encryption != MailSecurity.None;
					if (_smtpAuthCredentials.Initialized) {
						smtp.UseDefaultCredentials = false;
						smtp.Credentials = new NetworkCredential(
							_smtpAuthCredentials.UserName,
							EncryptionManager.ConvertToInsecureString(
								EncryptionManager.DecryptString(_smtpAuthCredentials.EncryptedPwd))
							);
					}
					_logger.WriteLine("Sending mail.", 1);
					smtp.Send(msg);
				}
				fireMailSent();
			} catch(Exception ex) {
				if(ex.Message.StartsWith("Unable to connect")) {
					fireError(new System.IO.IOException("Unable to connect to the mail server!"));
				} else
					fireError(ex);
			} finally {
				if (dataStream != null) {
					try {
						try {
							dataStream.Dispose();
						} catch {
						}
					} finally {
						dataStream = null;
					}
				}
			}
		}
		/// <summary>
		/// Thread safe method for resetting the timer threshold count
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"><see cref="ElapsedEventArgs" /></param>
		private void thresholdTimer_Elapsed(object sender, ElapsedEventArgs e) {
			_mailThresholdCount = 0;
		}
		/// <summary>
		/// Validates that this instance has enough information in the class for sending a message
		/// </summary>
		/// <returns><see cref="Boolean" /></returns>
		private bool validateSetup() {
			bool setupValid = true;
			if (From == null) {
				setupValid = false;
				fireError(new ApplicationException("Please enter a valid FROM Email Address before sending mail!"));
			}
			if (To == null) {
				setupValid = false;
				fireError(new ApplicationException("Please enter a valid TO Email Address before sending mail!"));
			}
			if (SMTPServer == null) {
				setupValid = false;
				fireError(new ApplicationException("Invalid SMTPServer!"));
			}
			return setupValid;
		}
		#endregion
		#endregion

		#region " Internal Structures "
		/// <summary>
		/// Data necessary to attach to a mail message for sending - using a dataStream or a filepath
		/// </summary>
		public struct DataToSend {
			private Stream _dataToSend;
			private string _nameOfFile;
			private string _pathToAttachment;

			/// <summary>
			/// Constructor - with name and datastream
			/// </summary>
			/// <param name="name"><see cref="string" /> - name of the attached file</param>
			/// <param name="dataStream"><see cref="Stream" /> - datastream of the attached file</param>
			public DataToSend(string name, Stream dataStream) {
				_nameOfFile = name;
				_dataToSend = dataStream;
				_pathToAttachment = null;
			}

			/// <summary>
			/// Constructor - with name and pathToAttachment
			/// </summary>
			/// <param name="name"><see cref="string" /> - name of the attached file</param>
			/// <param name="pathToAttachment"><see cref="string" /> - path to the attached file</param>
			public DataToSend(string name, string pathToAttachment) {
				_nameOfFile = name;
				_pathToAttachment = pathToAttachment;
				_dataToSend = null;
			}

			/// <summary>
			/// Gets an empty instance
			/// </summary>
			public static DataToSend Empty {
				get { return new DataToSend(); }
			}

			/// <summary>
			/// Gets whether the object is empty or not
			/// </summary>
			public bool IsEmpty {
				get {
					if (_nameOfFile == null && _dataToSend == null) {
						return true;
					} else
						return false;
				}
			}

			/// <summary>
			/// Gets the path to the attachment, if one is present
			/// </summary>
			public string PathToAttachment {
				get { return _pathToAttachment; }
			}
			/// <summary>
			/// Gets the datastream for an attached file
			/// </summary>
			internal Stream DataStream {
				get { return _dataToSend; }
			}
			/// <summary>
			/// Gets the name of the file if it is present
			/// </summary>
			internal string NameOfFile {
				get { return _nameOfFile; }
			}
		}
		#endregion

		#region " Delegate Definitions "
		/// <summary>
		/// Delegate shared across instances of this class of type MailError
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void MailErrorEventHandler(object sender, Exception e);
		/// <summary>
		/// Delegate shared across instances of this class of type MailSent
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void MailSentEventHandler(object sender, EventArgs e);
		#endregion
	}
}
