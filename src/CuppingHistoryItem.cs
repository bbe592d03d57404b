/*
 * Plain mutable record whose text fields start empty rather than null, alongside a
 * string-to-string map and a numeric score, with no behavior of its own.
 */
using System.Collections.Generic;

namespace DORVOLOR
{
    // Model buat riwayat (History screen)
    public class CuppingHistoryItem
    {
        public string SessionDate { get; set; } = "";
        public string Panelist { get; set; } = "";
        public string Origin { get; set; } = "";
        public Dictionary<string, string> Data { get; set; } = new();
        public string FilePath { get; set; } = string.Empty;
        public double FinalScore { get; set; }

    }
}
