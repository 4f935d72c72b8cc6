using System.Collections.Generic;

namespace CardShopCoop.Api
{
    internal static class CoopLog
    {
        private static readonly HashSet<string> Warned = new HashSet<string>();

        /// <summary>
        /// Logs text through CoopApi.Log the first time key is seen; later calls with that key log
        /// nothing.
        /// </summary>
        internal static void WarnOnce(string key, string text)
        {
            lock (Warned)
            {
                if (!Warned.Add(key)) return;
            }
            CoopApi.Log?.LogWarning(text);
        }
    }
}
