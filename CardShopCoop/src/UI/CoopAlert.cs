using UnityEngine;

namespace CardShopCoop.UI
{
    // Single shared error/event popup shown centre-screen. Anything calls
    // CoopAlert.Show(title, detail) to surface an in-game alert.
    // The last alert is kept until the next one replaces it or it is dismissed
    // (a re-show of the same alert just bumps a repeat count instead of
    // spamming the display).
    static class CoopAlert
    {
        const string DefaultHeader = "CO-OP ERROR";

        static string _header = DefaultHeader;
        static string _title = "";
        static string _detail = "";
        static int _repeatCount;

        public static bool Active => _title.Length > 0;

        // The banner label, "CO-OP ERROR" by default. Render as-is.
        public static string Header => _header;
        public static string Title => _title;
        public static string Detail => _detail;
        public static int RepeatCount => _repeatCount;

        public static void Show(string title, string detail)
            => Show(title, detail, null);

        // Empty / null header falls back to "CO-OP ERROR".
        public static void Show(string title, string detail, string header)
        {
            // Nulls become empty strings so the equality check below and the Active test never see
            // null.
            title ??= "";
            detail ??= "";
            header = string.IsNullOrEmpty(header) ? DefaultHeader : header;

            // Repeats count only while an alert is showing. A changed header counts as a new alert
            // and restarts the count at 1.
            if (_title.Length > 0 && _title == title && _detail == detail && _header == header)
            {
                _repeatCount++; // identical repeat — don't flicker, just count
                return;
            }

            _header = header;
            _title = title;
            _detail = detail;
            _repeatCount = 1;
        }

        public static void Dismiss()
        {
            // Restoring the default header lets a later Show without a header compare against it.
            _header = DefaultHeader;
            _title = "";
            _detail = "";
            _repeatCount = 0;
        }
    }
}
