using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using System;

namespace Swiftly.Api.Applications.Events
{
    /// <summary>
    /// Аргументы события прогресса загрузки файла.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Общий размер файла в байтах (если известен), иначе null.
        /// </summary>
        public long? TotalBytes { get; }

        /// <summary>
        /// Количество уже загруженных байт.
        /// </summary>
        public long BytesReceived { get; }

        /// <summary>
        /// Процент выполнения загрузки (0-100), либо null, если TotalBytes неизвестна.
        /// </summary>
        public double? ProgressPercentage { get; }

        /// <summary>
        /// Текущая скорость загрузки в байтах в секунду, либо null, если неизвестно.
        /// </summary>
        public double? SpeedBytesPerSecond { get; }

        /// <summary>
        /// Прошло времени с начала загрузки (TimeSpan).
        /// </summary>
        public TimeSpan Elapsed { get; }

        /// <summary>
        /// Оценочное оставшееся время (TimeSpan), либо null, если нельзя рассчитать.
        /// </summary>
        public TimeSpan? Remaining { get; }
        /// <summary>
        /// The application being downloaded, passed through unchanged so handlers can tell
        /// concurrent downloads apart.
        /// </summary>
        public ApplicationResponse<string> Application { get; }

        /// <summary>
        /// Values are stored as given, with no cross-checks. The service computes percent as read /
        /// total * 100, so 40,960 of 81,920 bytes gives 50.
        /// </summary>
        public DownloadProgressEventArgs(
            long? totalBytes,
            long bytesReceived,
            double? progressPercentage,
            double? speedBytesPerSecond,
            TimeSpan elapsed,
            TimeSpan? remaining,
            ApplicationResponse<string> application)
        {
            TotalBytes = totalBytes;
            BytesReceived = bytesReceived;
            ProgressPercentage = progressPercentage;
            SpeedBytesPerSecond = speedBytesPerSecond;
            Elapsed = elapsed;
            Remaining = remaining;
            Application = application;
        }
    }
}
