/*
 * Holds one stream's settings and results as plain settable properties, with no behavior or
 * validation of its own.
 */
using System.Windows.Forms;

namespace SyteTro.VantageBridge
{
    public class StreamItem
    {
        public bool Enabled { get; set; }
        public string StreamId { get; set; }
        public string StreamName { get; set; }
        public string SourceType { get; set; }
        public string ConnectionDetails { get; set; }
        public string FileOrQuery { get; set; }
        public string WatermarkCol { get; set; }
        public string SyncMode { get; set; }
        /// <summary>
        /// Starts at zero, and each string property starts as null, until a caller assigns it,
        /// because the class defines no constructor.
        /// </summary>
        public int DetectedRows { get; set; }
        public string ControlTotal { get; set; }
        public string Status { get; set; }
    }
}
