using System;
using System.IO;
using System.Threading;

namespace JALVIRIO.Utilities
{
    /// <summary>
    ///     Moves a logger to a file named for the day or the week (beside the path that was set)
    ///     and on to the next name when the day or week turns. Extend it for custom increments.
    /// </summary>
    /// <remarks>
    ///     It sets the logger's OutputPath itself; Logger does not report those changes back
    ///     because they come from this type.
    /// </remarks>
    public class FileIncrementor : IDisposable
    {
        private readonly Logger _logger;
        private readonly Timer _timer;
        private string _basePath;
        private bool _basePathChanged;

        public FileIncrementor(Logger logger)
        {
            _logger = logger;
            _basePath = logger.OutputPath;
            UpdateIncrement();
            _timer = new Timer(checkIncrement, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        /// <summary>
        ///     Applies the logger's current FileIncrement: the dated file, or the plain path for NONE.
        /// </summary>
        public void UpdateIncrement()
        {
            switchPath();
        }

        /// <summary>
        ///     Called before the logger stores a new path, so that path becomes the base at the
        ///     next switch.
        /// </summary>
        public void UpdateOutputPath()
        {
            _basePathChanged = true;
        }

        /// <summary>
        ///     The file to write to at the given time: the base path with the day's date, or with
        ///     the date of the week's Monday, before its extension.
        /// </summary>
        protected virtual string GetIncrementedPath(string basePath, Logger.FileIncrements increment, DateTime now)
        {
            if (increment == Logger.FileIncrements.NONE)
                return basePath;

            DateTime day = now.Date;
            if (increment == Logger.FileIncrements.Weekly)
                day = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));

            return Path.Combine(Path.GetDirectoryName(basePath),
                Path.GetFileNameWithoutExtension(basePath) + "_" + day.ToString("yyyy-MM-dd") + Path.GetExtension(basePath));
        }

        private void checkIncrement(object state)
        {
            if (_logger.FileIncrement != Logger.FileIncrements.NONE)
                switchPath();
        }

        private void switchPath()
        {
            lock (this)
            {
                if (_basePathChanged)
                {
                    _basePath = _logger.OutputPath;
                    _basePathChanged = false;
                }
                if (_basePath == null)
                    return;

                // Logger's timestamps are UTC, so the file's date is too.
                string path = GetIncrementedPath(_basePath, _logger.FileIncrement, DateTime.UtcNow);
                if (path != _logger.OutputPath)
                    _logger.OutputPath = path;
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
