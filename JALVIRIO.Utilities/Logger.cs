using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace JALVIRIO.Utilities
{
    /// <summary>
    ///     Main logger class which handles all logging requests from the program.
    /// </summary>
    public sealed class Logger : IDisposable
    {
        #region Constants

        /// <summary>
        /// GetInstance("MAIN_LOGGER") and GetInstance() share this key and return the same
        /// instance. Its path depends on which call created it first.
        /// </summary>
        private const string DEFAULT_KEY = "MAIN_LOGGER";

        #endregion

        #region Static Fields

        private static Dictionary<string, Logger> _instances;

        #endregion

        #region Nested type: LoggerArgs

        /// <summary>
        ///     Common event arguments class for logger event handlers.
        /// </summary>
        public class LoggerArgs : EventArgs
        {
            #region Fields

            public readonly Exception Ex;
            public readonly string Message;
            public readonly string Path;
            public readonly DateTime Time;

            #endregion

            #region Constructors

            /// <summary>
            /// Ex is set only for ErrorLogged; the other events pass null. Path is the file path at
            /// the moment the event is raised.
            /// </summary>
            internal LoggerArgs(string msg, DateTime date, string path, Exception e)
            {
                Message = msg;
                Time = date;
                Path = path;
                Ex = e;
            }

            internal LoggerArgs(string msg, DateTime date, string path)
            {
                Message = msg;
                Time = date;
                Path = path;
                Ex = null;
            }

            #endregion
        }

        #endregion

        #region Enums

        /// <summary>
        ///     Levels of file incrementation tracked by the logger.
        /// </summary>
        public enum FileIncrements
        {
            NONE,
            Daily,
            Weekly
        }

        /// <summary>
        ///     The two types of default loggers available - general output or error logging.
        /// </summary>
        /// <remarks>
        ///     Use the Logger.GetInstance() method to get an instance of the general logger.
        /// </remarks>
        public enum DefaultLoggers
        {
            General,
            Error
        }

        #endregion

        #region Fields

        private FileIncrements _fileIncrement = FileIncrements.NONE;
        private FileIncrementor _fileIncrementor;
        private string _filePath = null;
        private StreamWriter _logStream;
        private bool _isRetryingWrite;

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor generated via the singleton factory method.
        /// </summary>
        private Logger(string loggerName)
        {
            Name = loggerName;
            DateTimeFormat = "R";
            DateTimeDelimiter = " - ";
            // Enabled and non-continuous by default, so each write reopens the file until
            // IsContinuous is set.
            IsEnabled = true;
        }

        #endregion

        #region Events

        /// <summary>
        ///     Event raised when an error is logged via the logger.
        /// </summary>
        /// <remarks>
        ///     This event is raised whenever a call is made to one of the error logging methods.
        /// </remarks>
        public event EventHandler<LoggerArgs> ErrorLogged;

        /// <summary>
        /// Event raised when an internal logging error occurs.
        /// </summary>
        /// <remarks>
        /// Internal logging errors are logging errors that occur from
        /// incorrectly set path names, filenames, or dates.
        /// </remarks>
        public event EventHandler<LoggerArgs> InternalLoggingError;

        /// <summary>
        ///     Event raised after a message is logged via the logger.
        /// </summary>
        public event EventHandler<LoggerArgs> MessageLogged;

        #endregion

        #region Properties

        /// <summary>
        ///     Delimiter string used as the time/date delimiter when writing to the logger.
        /// </summary>
        public string DateTimeDelimiter { get; set; }

        /// <summary>
        ///     The DateTime format string for formatting the DateTime representation used in
        ///     writing to the logger.
        /// </summary>
        /// <remarks>
        ///     A The default format string is "R", which is an RFC1123 compliant DateTime format.
        /// </remarks>
        public string DateTimeFormat { get; set; }

        /// <summary>
        ///     Increment property for the file incrementation.
        /// </summary>
        /// <remarks>Defaults to no increment, custom increments can be made through extending FileIncrementor class.</remarks>
        public FileIncrements FileIncrement
        {
            get { return _fileIncrement; }
            set
            {
                // The first assignment creates the incrementor, and later ones ask it to update.
                _fileIncrement = value;
                if (_fileIncrementor != null)
                {
                    _fileIncrementor.UpdateIncrement();
                }
                else
                    _fileIncrementor = new FileIncrementor(this);
            }
        }

        /// <summary>
        ///     Primary logger switch for indicating whether logging is continuous or single entry
        ///     on the fly.
        /// </summary>
        /// <remarks>
        ///     If the logger is writing in continuous mode, it will not write detailed exceptions
        ///     the moment Write or WriteLine is called. Continuous mode just leaves the file stream
        ///     open to allow for quicker writes to the filesystem. However, if a crash occurs,
        ///     unwritten data stored in the logger may be lost. Failure to correctly Dispose of the
        ///     logger in continuous mode may result in a lack of updated data being written to disk.
        /// </remarks>
        public bool IsContinuous { get; set; }

        /// <summary>
        ///     Primary logger switch for indication whether logging should occur or not.
        /// </summary>
        /// <remarks>
        ///     The logger can be enabled or disabled at will throughout the program's
        ///     lifetime. Any calls made to write data to the logger's output stream
        ///     will be ignored if the logger is not enabled.
        ///     Also, dependent on whether the logger is continuous or not, set the
        ///     switch to false before setting the output path to avoid attempting to
        ///     write a log file.
        /// </remarks>
        public bool IsEnabled { get; set; }

        /// <summary>
        ///     The name of the logger set through the singleton.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        ///     The output path of the logger.
        /// </summary>
        /// <remarks>Throws an exception if the path is a directory, or if the logger cannot successfully write to the filesystem.</remarks>
        public string OutputPath
        {
            get { return _filePath; }
            set
            {
                try
                {
                    if (_fileIncrementor != null)
                    {
                        // Only callers whose declaring type's full name does not end in
                        // "FileIncrementor" notify the incrementor. A path change made from that
                        // type therefore is not reported back to it. GetFrame(1) is the method
                        // that invoked this setter.
                        if (new StackTrace().GetFrame(1).GetMethod().DeclaringType.FullName.EndsWith("FileIncrementor") == false)
                            _fileIncrementor.UpdateOutputPath();
                    }

                    // The closing line has to be written before _filePath changes, so it lands in
                    // the old file and not the new one.
                    if (_logStream != null)
                    {
                        WriteLine("Closing logger session");
                        _logStream.Close();
                        _logStream = null;
                    }

                    FileInfo f;

                    if (_filePath != null)
                    {
                        f = new FileInfo(_filePath);
                        // When switching away, an old file under 175 bytes is deleted rather than
                        // kept.
                        if (f.Exists && f.Length < 175)
                            f.Delete();
                    }

                    // Assigned before the null check, so setting null clears the path and leaves
                    // no stream open.
                    _filePath = value;

                    if (value == null)
                        return;

                    f = new FileInfo(value);
                    if (!f.Directory.Exists)
                        f.Directory.Create();

                    // Only continuous mode opens a stream here; otherwise each write opens and
                    // closes the file itself. AutoFlush pushes every write to the file, and the
                    // two blank lines separate sessions appended to the same file.
                    if (IsContinuous)
                    {
                        _logStream = new StreamWriter(value, true);
                        _logStream.AutoFlush = true;
                        _logStream.WriteLine();
                        _logStream.WriteLine();
                        WriteLine("Starting new logger session");
                    }
                }
                catch (Exception e)
                {
                    // With no InternalLoggingError listener the exception reaches whoever set the
                    // path. With a listener, it is reported and swallowed.
                    if (InternalLoggingError != null)
                        OnInternalLoggerError("Error setting output path for logger!" + Environment.NewLine + e.Message, DateTime.UtcNow);
                    else throw;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Singleton instance factory method for default logger and parameterless call.
        /// </summary>
        /// <remarks>
        ///     Singleton instances are treated on a per-app-domain basis.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static Logger GetInstance()
        {
            if (_instances == null)
                _instances = new Dictionary<string, Logger>();

            if (!_instances.ContainsKey(DEFAULT_KEY))
            {
                // The instance is registered before its path is set, so a failing path setter
                // still leaves it in the dictionary.
                _instances.Add(DEFAULT_KEY, new Logger(DEFAULT_KEY));
                // The path is the calling assembly's location plus ".log", so "App.exe" gives
                // "App.exe.log".
                _instances[DEFAULT_KEY].OutputPath = Assembly.GetCallingAssembly().Location + ".log";
            }

            return _instances[DEFAULT_KEY];
        }

        /// <summary>
        ///     Singleton instance factory method.
        /// </summary>
        /// <param name="loggerName">Name of the logger instance to get or create.</param>
        /// <remarks>
        ///     Singleton instances are treated on a per-app-domain basis.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static Logger GetInstance(string loggerName)
        {
            if (_instances == null)
                _instances = new Dictionary<string, Logger>();

            // Keys use the dictionary's default case-sensitive comparer; a null name makes
            // ContainsKey throw ArgumentNullException.
            if (_instances.ContainsKey(loggerName))
                return _instances[loggerName];
            else
            {
                Logger l = new Logger(loggerName);
                _instances.Add(loggerName, l);
                // For example, "App.exe" with name "Audit" gives "App.exe_Audit.log". Reusing an
                // existing name returns the existing instance with its current path.
                l.OutputPath = Assembly.GetCallingAssembly().Location + "_" + loggerName + ".log";

                return l;
            }
        }

        /// <summary>
        ///     Writes a blank string to the console and the current logger instance.
        /// </summary>
        public static void WriteToConsoleAndLogfile()
        {
            WriteToConsoleAndLogfile("");
        }

        /// <summary>
        ///     Writes a message to the console and the current logger instance indenting accordingly.
        /// </summary>
        /// <param name="msg">Message string to write.</param>
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.String.Substring(System.Int32,System.Int32)")]
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.String.Replace(System.String,System.String)")]
        public static void WriteToConsoleAndLogfile(string msg)
        {
            Console.WriteLine(msg);

            int index = 0;
            // Leading tabs are stripped and counted into the indent, which generatePrefix turns
            // into two spaces per tab. For example, "\t\tDone" is written as "Done" with index 2,
            // giving four spaces after the delimiter. A string of only tabs is written unchanged
            // with index equal to its length. A null message throws here after reaching the
            // console.
            for (index = 0; index < msg.Length; index++)
            {
                if (msg[index] != '\t')
                {
                    msg = msg.Substring(index);
                    break;
                }
            }

            GetInstance().WriteLine(msg, index);
        }

        /// <summary>
        ///     Disposes of inner readers/writers and closes the logger output stream.
        /// </summary>
        /// <remarks>ALWAYS CALL THIS. It is good practice to wrap a using block around the logger instance or when in continuous mode to always call Dispose in a finally block to ensure disposal of logger for continuous mode.</remarks>
        public void Dispose()
        {
            // Fields are not cleared, so any later write in continuous mode goes to a disposed
            // writer.
            if (_fileIncrementor != null)
                _fileIncrementor.Dispose();
            if (_logStream != null)
                _logStream.Dispose();
        }

        /// <overloads>Writes messages to the disk.</overloads>
        /// <summary>
        ///     Writes a string to disk without a trailing newline.
        /// </summary>
        /// <param name="str">String to write.</param>
        /// <remarks>
        ///     This is a thread-safe method.
        /// </remarks>
        public void Write(string str)
        {
            // Monitor locks are re-entrant, so the nested lock(this) calls in the overload chain
            // do not deadlock.
            lock (this)
            {
                Write(str, 0);
            }
        }

        /// <summary>
        ///     Writes a string to the output stream with an indent and without a trailing newline.
        /// </summary>
        /// <param name="str">String to write.</param>
        /// <param name="index">Indent offset to index the string.</param>
        /// <remarks>Output file is updated in real time.</remarks>
        public void Write(string str, int index)
        {
            lock (this)
            {
                writeToDisk(str, index);
            }
        }

        /// <summary>
        ///     Writes a string to the output stream with an indent and without a trailing newline, indicating whether to include a message prefix or not.
        /// </summary>
        /// <param name="str">String to write.</param>
        /// <param name="index">Indent offset to index the string.</param>
        /// <param name="includeTimestamp">Boolean tag to indicate whether to include a timestamp or not.</param>
        /// <remarks>Output file is updated in real time.</remarks>
        public void Write(string str, int index, bool includeTimestamp)
        {
            lock (this)
            {
                writeToDisk(str, index, includeTimestamp);
            }
        }

        /// <overloads>Writes an error message to the disk.</overloads>
        /// <summary>
        ///     Writes a formatted error message to the disk.
        /// </summary>
        /// <param name="msg">Error message to write.</param>
        /// <remarks>Error messages are always formatted to include details about what happened. Output file is updated in real time.</remarks>
        public void WriteErrorLine(string msg)
        {
            WriteErrorLine(msg, new string[0]);
        }

        /// <summary>
        ///     Writes a formatted error message to the disk using the information on an error.
        /// </summary>
        /// <param name="msg">Error message to write.</param>
        /// <param name="e">Exception instance containing detailed exception information.</param>
        /// <remarks>Writes exception message, inner exception and stack traces for the error.</remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "System.IO.StreamWriter.#ctor(System.String,System.Boolean)")]
        public void WriteErrorLine(string msg, Exception e)
        {
            WriteErrorLine(msg, new string[0], e);
        }

        /// <summary>
        ///     Writes a formatted error message to the disk with additional error information.
        /// </summary>
        /// <param name="msg">Error message to write.</param>
        /// <param name="additionalInfo">Additional lines of error information.</param>
        /// <remarks>Output file is updated in real time.</remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "System.IO.StreamWriter.#ctor(System.String,System.Boolean)")]
        public void WriteErrorLine(string msg, List<string> additionalInfo)
        {
            WriteErrorLine(msg, additionalInfo.ToArray());
        }

        /// <summary>
        ///     Writes a formatted error message to the disk with the exception details and additional error information.
        /// </summary>
        /// <param name="msg">Error message to write.</param>
        /// <param name="additionalInfo">Additional lines of error information.</param>
        /// <param name="e">Exception instance containing detailed exception information.</param>
        /// <remarks>Writes exception message, inner exception and stack traces for the error.</remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "System.IO.StreamWriter.#ctor(System.String,System.Boolean)")]
        public void WriteErrorLine(string msg, List<string> additionalInfo, Exception e)
        {
            WriteErrorLine(msg, additionalInfo.ToArray(), e);
        }

        /// <summary>
        ///     Writes a formatted error message to the disk with additional error information.
        /// </summary>
        /// <param name="msg">Error message to write.</param>
        /// <param name="additionalInfo">Additional lines of error information.</param>
        /// <remarks>Output file is updated in real time.</remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "System.IO.StreamWriter.#ctor(System.String,System.Boolean)")]
        public void WriteErrorLine(string msg, string[] additionalInfo)
        {
            WriteErrorLine(msg, additionalInfo, null);
        }

        /// <summary>
        ///     Writes a formatted error message to the disk with the exception details and additional error information.
        /// </summary>
        /// <param name="msg">Error message to write.</param>
        /// <param name="additionalInfo">Additional lines of error information.</param>
        /// <param name="e">Exception instance containing detailed exception information.</param>
        /// <remarks>Writes exception message, inner exception and stack traces for the error.</remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "System.IO.StreamWriter.#ctor(System.String,System.Boolean)")]
        public void WriteErrorLine(string msg, string[] additionalInfo, Exception e)
        {
            lock (this)
            {
                writeToDisk(Environment.NewLine, 0, false);
                // Only the top border carries a timestamp, and isErrorMsg makes the timestamp end
                // in a newline instead of the delimiter. All other box lines are written without a
                // prefix.
                writeToDisk("**************************************************************************************************************" + Environment.NewLine, 0, true, true);
                writeToDisk("*" + Environment.NewLine, 0, false);
                writeToDisk("* ERROR: " + formatMultiline(msg) + Environment.NewLine, 0, false);

                if (additionalInfo != null)
                    foreach (string s in additionalInfo)
                    {
                        writeToDisk("*" + Environment.NewLine, 0, false);
                        writeToDisk("*  " + formatMultiline(s) + Environment.NewLine, 0, false);
                    }

                writeToDisk("*" + Environment.NewLine, 0, false);

                if (e != null)
                {
                    writeToDisk("* Exception: " + formatMultiline(e.Message) + Environment.NewLine, 0, false);
                    writeToDisk("*" + Environment.NewLine, 0, false);
                    // formatMultiline keeps continuation lines inside the box. For example,
                    // "a\r\nb" becomes "a\r\n  *\tb". A null stack trace yields just the label
                    // line.
                    writeToDisk("* Stack Trace: " + Environment.NewLine + "  *\t" + formatMultiline(e.StackTrace) + Environment.NewLine, 0, false);
                    writeToDisk("*" + Environment.NewLine, 0, false);

                    if (e.InnerException != null)
                    {
                        writeToDisk("* Inner Exception: " + formatMultiline(e.InnerException.Message) + Environment.NewLine, 0, false);
                        writeToDisk("*" + Environment.NewLine, 0, false);
                        writeToDisk("* Stack Trace: " + Environment.NewLine + "  *\t" + formatMultiline(e.InnerException.StackTrace) + Environment.NewLine, 0, false);
                        writeToDisk("*" + Environment.NewLine, 0, false);
                    }
                }

                writeToDisk("**************************************************************************************************************" + Environment.NewLine, 0, false);
                writeToDisk(Environment.NewLine, 0, false);
            }

            // Raised outside the lock, after the whole box is written, and regardless of
            // IsEnabled.
            OnErrorLogged(msg, DateTime.UtcNow, e);
        }

        /// <overloads>Writes messages to the disk with a trailing newline.</overloads>
        /// <summary>
        ///     Writes a blank line to the output stream.
        /// </summary>
        /// <remarks>Output file is updated in real time.</remarks>
        /// <filterpriority>1</filterpriority>
        public void WriteLine()
        {
            lock (this)
            {
                WriteLine("", 0);
            }
        }

        /// <summary>
        ///     Writes a string to disk with a trailing newline.
        /// </summary>
        /// <param name="str">String to write.</param>
        /// <remarks>Output file is updated in real time.</remarks>
        public void WriteLine(string str)
        {
            lock (this)
            {
                WriteLine(str, 0);
            }
        }

        /// <summary>
        ///     Writes a string to the output stream with an indent with a trailing newline.
        /// </summary>
        /// <param name="str">String to write.</param>
        /// <param name="index">Indent offset to index the string.</param>
        /// <remarks>Output file is updated in real time.</remarks>
        public void WriteLine(string str, int index)
        {
            lock (this)
            {
                // The newline is appended before the prefix is added, so it ends the line rather
                // than preceding the timestamp.
                Write(str + Environment.NewLine, index);
            }
        }

        #endregion

        #region Non-Public Methods

        private static string generatePrefix(int index, bool isErrorPrefix, out DateTime date, string format, string delimiter)
        {
            // Timestamps are always UTC. An invalid format string throws FormatException, which
            // writeToDisk catches and reports.
            date = DateTime.UtcNow;
            string log = date.ToString(format);

            if (isErrorPrefix)
                log += Environment.NewLine;
            else
                log += delimiter;

            // Each indent level adds two spaces, so index 3 gives six spaces. Zero or negative
            // adds none.
            while (index > 0)
            {
                log += @"  ";
                index--;
            }

            return log;
        }

        private void OnErrorLogged(string msg, DateTime date, Exception e)
        {
            if (ErrorLogged != null)
                ErrorLogged(this, new LoggerArgs(msg, date, _filePath, e));
        }

        private void OnInternalLoggerError(string msg, DateTime date)
        {
            if (InternalLoggingError != null)
                InternalLoggingError(this, new LoggerArgs(msg, date, _filePath));
        }

        private void OnMessageLogged(string msg, DateTime date)
        {
            if (MessageLogged != null)
                MessageLogged(this, new LoggerArgs(msg, date, _filePath));
        }

        private string formatMultiline(string multilineString)
        {
            // Null passes through as null, so concatenating it leaves only the label.
            return multilineString == null ? null : multilineString.Replace(Environment.NewLine, Environment.NewLine + "  *\t");
        }

        private void writeToDisk(string str, int index)
        {
            writeToDisk(str, index, true);
        }

        private void writeToDisk(string str, int index, bool includePrefix)
        {
            writeToDisk(str, index, includePrefix, false);
        }

        private void writeToDisk(string str, int index, bool includePrefix, bool isErrorMsg)
        {
            try
            {
                // Non-continuous mode closes any leftover stream, appends through a fresh writer
                // and disposes it. _logStream is null again between writes. Continuous mode opens
                // its stream here if the path was set before IsContinuous was. A null OutputPath
                // makes the writer constructor throw, which is then reported as an internal error.
                if (IsContinuous)
                {
                    if (_logStream == null)
                        _logStream = new StreamWriter(this.OutputPath, true) { AutoFlush = true };
                    writeToStream(str, index, includePrefix, isErrorMsg);
                }
                else
                {
                    if (_logStream != null)
                        _logStream.Close();

                    using (_logStream = new StreamWriter(this.OutputPath, true))
                    {
                        _logStream.AutoFlush = true;
                        writeToStream(str, index, includePrefix, isErrorMsg);
                    }
                    _logStream = null;
                }
            }
            catch (Exception e)
            {
                // Failures are reported through InternalLoggingError and never rethrown from here.
                // If the log file has vanished, the stream is dropped and the path is reassigned
                // to itself. This recreates the directory and, in continuous mode, reopens the
                // stream. The write is then retried once through the prefixed overload, whatever
                // the original prefix flags were; a retry that fails too is only reported.
                OnInternalLoggerError("Error inside logger when writting to log file!" + Environment.NewLine + e.Message, DateTime.UtcNow);
                //reset the stream
                lock (this)
                {
                    if (!_isRetryingWrite && !File.Exists(this.OutputPath))
                    {
                        // The stream must be cleared before the path is reassigned, or the setter
                        // would try to write "Closing logger session" through the broken stream.
                        _logStream = null;
                        this.OutputPath = this.OutputPath;
                        _isRetryingWrite = true;
                        try { this.writeToDisk(str, index); }
                        finally { _isRetryingWrite = false; }
                    }
                }
            }
        }

        private void writeToStream(string msg, int index, bool includePrefix, bool isErrorMsg)
        {
            // In non-continuous mode the file is already opened for append, and so created, before
            // this check. A disabled logger can still create an empty log file. MessageLogged is
            // not raised while disabled.
            if (!IsEnabled)
                return;

            lock (this)
            {
                // A closed writer has a null BaseStream, and nothing is written then.
                if (this._logStream.BaseStream != null && this._logStream.BaseStream.CanWrite)
                {
                    DateTime date;
                    string log = generatePrefix(index, isErrorMsg, out date, this.DateTimeFormat, this.DateTimeDelimiter);
                    // Every message, prefixed or not, starts with two spaces. MessageLogged
                    // receives the message with those spaces but without the timestamp prefix.
                    msg = "  " + msg;

                    _logStream.Write(includePrefix ? log + msg : msg);
                    OnMessageLogged(msg, date);
                }
            }
        }

        #endregion
    }
}
