/*
 * Holds one scan's metadata, recognised text, file paths and pages. The constructor gives each
 * instance a fresh Guid, the current UTC time and a title derived from that time.
 */
using System;
using System.Collections.Generic;

namespace ZendeRio.Core.Models
{
    public class ScannedDocument
    {
        public Guid Id { get; set; }
        public DateTime ScanDate { get; set; }
        public string Title { get; set; } = string.Empty;
        public string RecognizedText { get; set; }
        public string OriginalImagePath { get; set; }
        public string AudioFilePath { get; set; }
        public bool IsProcessed { get; set; }
        public List<DocumentPage> Pages { get; set; } = [];
        public string DateDisplay => ScanDate.ToString("dd/MM/yyyy");
        public string TimeDisplay => ScanDate.ToString("HH:mm");

        public ScannedDocument()
        {
            Id = Guid.NewGuid();
            ScanDate = DateTime.UtcNow;
            IsProcessed = false;
            // The title is built after ScanDate is set and uses the UTC value as day-month plus
            // 24-hour time. DateDisplay and TimeDisplay format the same UTC value.
            Title = $"Digitalização {ScanDate:dd-MM HH:mm}";
        }
    }
}
