/*
 * Switches the thread and default cultures in one call and notifies listeners. ChangeLocale
 * installs writable copies of the given cultures on the current thread and as defaults for new
 * threads, and clears their digit group separator. It then passes the UI culture to CultureManager
 * and raises UICultureChanged. The top-to-bottom checks stand apart and only inspect a culture's
 * language code and a string's characters.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Globalization;
using Infralution.Localization.Wpf;

namespace WELRORA.UtilsManaged
{
    public class UICultureChangedEventArgs : EventArgs
    {
        public readonly CultureInfo NewUICulture;
        public UICultureChangedEventArgs(CultureInfo newUICulture)
        {
            NewUICulture = newUICulture;
        }
    }
    public static class CultureInfoHelper
    {
        /// <summary>
        /// Raised at the end of each ChangeLocale call with a null sender, whether or not anything
        /// changed.
        /// </summary>
        public static event UICultureChangedEventHander UICultureChanged;
        private static void RaiseLocaleChanged(System.Globalization.CultureInfo newUICulture)
        {
            // The local copy keeps the null check and the call on the same handler list if a
            // handler is detached in between.
            var ev = UICultureChanged;
            ev?.Invoke(null, new UICultureChangedEventArgs(newUICulture));
        }

        public static void ChangeLocale(System.Globalization.CultureInfo newCulture, System.Globalization.CultureInfo newUICulture)
        {
            Trace.WriteLine($"{MethodBase.GetCurrentMethod().Name}(newCulture = '{(newCulture == null ? "null" : newCulture.DisplayName)}', newUICulture = '{(newUICulture == null ? "null" : newUICulture.DisplayName)}')");
            if (newCulture != null)
            {
                // Equals compares name and compare info, so an equal culture skips the whole block
                // and keeps its group separator as it is.
                if (!Thread.CurrentThread.CurrentCulture.Equals(newCulture))
                {
                    // Editing NumberFormat below would throw on a read-only culture, so a clone is
                    // installed instead; a writable culture passed in is itself modified.
                    if (newCulture.IsReadOnly) newCulture = (CultureInfo)newCulture.Clone();
                    Thread.CurrentThread.CurrentCulture = newCulture;
                    CultureInfo.DefaultThreadCurrentCulture = newCulture;

                    // Number BFG message 11,111.2 => 11111.2
                    newCulture.NumberFormat.NumberGroupSeparator = "";
                }
            }

            if (newUICulture != null)
            {
                if (!Thread.CurrentThread.CurrentUICulture.Equals(newUICulture))
                {
                    if (newUICulture.IsReadOnly) newUICulture = (CultureInfo)newUICulture.Clone();
                    Thread.CurrentThread.CurrentUICulture = newUICulture;
                    CultureInfo.DefaultThreadCurrentUICulture = newUICulture;

                    // Number BFG message 11,111.2 => 11111.2
                    newUICulture.NumberFormat.NumberGroupSeparator = "";
                }
            }

            try
            {
                // Only sync Thread.CurrentThread.CurrentCulture
                CultureManager.SynchronizeThreadCulture = false;

                // Only names are compared, so a second 'de-DE' instance leaves CultureManager
                // alone; with a null newUICulture this line throws and the catch below handles it.
                if (CultureManager.UICulture.Name != newUICulture.Name)
                {
                    Trace.WriteLine($"Changing {nameof(CultureManager)}.{nameof(CultureManager.UICulture)} from '{CultureManager.UICulture?.DisplayName}' to '{newUICulture?.DisplayName}'");
                    CultureManager.UICulture = newUICulture;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, showMessage: false);
            }

            // Placed after the catch, so listeners are told of the change even when the
            // CultureManager update failed.
            RaiseLocaleChanged(newUICulture);
        }

        #region TopToBottom
        public static bool IsTopToBottomLanguage(CultureInfo cultureInfo)
        {
            if (cultureInfo == null) return false;
            // Only the language part counts: 'ja-JP' and 'zh-TW' give true, 'en-US' gives false.
            var iso = cultureInfo.TwoLetterISOLanguageName;
            switch (iso)
            {
                case "ko":
                case "zh":
                case "ja":
                    return true;
            }
            return false;
        }

        public static bool IsTopToBottomLanguageAndText(CultureInfo cultureInfo, string text)
        {
            // Short-circuits, so the text is scanned only for Korean, Chinese or Japanese
            // cultures.
            return IsTopToBottomLanguage(cultureInfo) && IsTopToBottomText(text);
        }

        /// <summary>
        /// One UTF-16 unit inside 0x2000–0xFA2D is enough, a range wider than the blocks listed
        /// below; e.g. 'abcあ' gives true, yet any U+30FC in the text gives false.
        /// </summary>
        public static bool IsTopToBottomText(string text)
        {
            //Hangul
            //1. Modern Hangul compatibility jamo: U+3130- U+318F
            //2. Compatibility jamo( extended) : U + A960–U + A97F
            //3. Hangul syllables: U+AC00–U+D7AF
            //4. Hangul jamo extended(B): U+D7B0– U+D7FF
            //
            //Hiragana https://en.wikipedia.org/wiki/Hiragana_(Unicode_block)
            //Hiragana: U+3040–U+309F
            //
            //Katakana https://en.wikipedia.org/wiki/Katakana
            //1. Katakana: U+30A0–U+30FF
            //2. Katakana phonetic extensions: U+31F0–U+31FF

            if (string.IsNullOrEmpty(text)) return false;
            // exception text contains prolonged or repeated sound mark
            if (text.Any(f => (int)f == 0x30fc)) return false;
            // Lightweight precheck
            return text.Any(f => 0x2000 <= (int)f && (int)f <= 0xFA2D);
        }
        #endregion
    }

}
