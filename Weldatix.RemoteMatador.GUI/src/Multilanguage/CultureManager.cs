using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Resources;
using System.Globalization;
using System.Reflection;

namespace Weldatix.RemoteMatador.GUI.Multilanguage
{
    /// <summary>
    /// CultureManager provides the program support for internationalization. Translated resources are stored in .resx embedded assembly resource. Multiple groups of resources (ex, Main and Messages)
    /// could be stored in different .resx.
    ///<list type="number">
    ///<item>Main, is provided for GUI component.</item>
    ///<item>Messages, is provided for MessageBox</item>
    ///</list>
    /// </summary>
    public static class CultureManager
    {
        static ILog log = LogManager.GetLogger("CultureManager");
        /// <summary>
        /// Culture used whenever no current culture has been set, and the culture that formatted
        /// arguments are written in.
        /// </summary>
        static CultureInfo defaultCulture = new CultureInfo("en");

        /// <summary>
        /// Every item in here will be used for program GUI.
        /// </summary>
        private static TranslationGroup main = new TranslationGroup();
        public static TranslationGroup Main { get { return main; } }

        /// <summary>
        /// Every item in here will be used for program Message.
        /// </summary>
        private static TranslationGroup messages = new TranslationGroup();
        public static TranslationGroup Messages { get { return messages; } }
        public static CultureInfo DefaultCulture { get { return defaultCulture; } }

        private static CultureInfo currentCulture;
        public static CultureInfo CurrentCulture
        {
            get
            {
                // Lazy fallback: this also runs after CurrentCulture is set to null, so the getter
                // never returns null.
                if (currentCulture == null)
                    currentCulture = defaultCulture;

                return currentCulture; 
            }
            set
            {
                currentCulture = value;
            }
        }

        /// <summary>
        /// Set current culture, should be called before resource utilization
        /// </summary>        
        public static void SetCulture(string culture)
        {
            // Replaces the current culture. An unknown culture name throws, and the previous
            // culture is kept.
            currentCulture = new CultureInfo(culture);
        }

        /// <summary>
        /// polygon count to display string
        /// </summary>        
        public static string PolygonCountToString(int polygons)
        {
            // Exact name match only, so "zh" or "zh-TW" take the million-based branch below.
            if (CurrentCulture.Name == "zh-CN")
                return Multilanguage.ChineseHelper.BigIntTo10_000base(polygons);
            else
            {
                // Shown in millions with one decimal, e.g. 2,500,000 gives "2.5". The separators
                // come from the thread's culture, not CurrentCulture.
                return ((float)polygons / 1e6f).ToString("#,#0.0");
            }
        }

        /// <summary>
        /// pixel number to display string
        /// </summary>        
        public static string PixelsToString(int pixels)
        {
            if (CurrentCulture.Name == "zh-CN")
                return Multilanguage.ChineseHelper.BigIntTo10_000base(pixels) + "像素";
            else
            {
                // Same scaling as polygon counts, e.g. 12,000,000 gives "12.0MPx".
                return ((float)pixels / 1e6f).ToString("#,#0.0") + "MPx";
            }
        }

    }

    /// <summary>
    /// TranslationGroup utilize .net Resource feature, it provides with an extra feature:
    /// for resources that currentCulture doesn't support, program will return default string
    /// rather than return string from defaultCulture
    /// </summary>
    public class TranslationGroup
    {
        static ILog log = LogManager.GetLogger("TranslationGroup");

        private ResourceManager resourceManager;

        /// <summary>
        /// baseName is NAMESPACE.RESOURCE_FILE_NAME(WithOUT extention)
        /// </summary>
        /// <param name="baseName"></param>
        public void Init(string baseName, Assembly assembly)
        {
            // Lookups go through ResourceManager, which falls back along parent cultures to the
            // neutral resources.
            resourceManager = new ResourceManager(baseName, assembly);
            // Keys match regardless of letter case.
            resourceManager.IgnoreCase = true;
        }

        /// <summary>
        /// For debug purpose, sometimes, we would like to see the resource in English, in those case, we need to add culture "en"
        /// rather than silentlly report default value(string in code).
        /// </summary>
        /// <param name="culture"></param>
        public void AddSupportedCulture(string culture)
        {
            // Names must match CurrentCulture.Name exactly; adding "en" does not cover "en-US".
            // Adding a name twice has no extra effect.
            supportedCultures.Add(culture);
        }

        /// <summary>
        /// In some case, many key are missing. This program is unlikey to be released like this. This is just for debug.
        /// </summary>
        private List<string> supportedCultures = new List<string>();

        /// <summary>
        /// Keys whose missing translation has already been logged with call stack
        /// </summary>
        private Dictionary<string, string> duplicatedErrorDict = new Dictionary<string, string>();
        /// <summary>
        /// After this many distinct keys have been logged with a call stack, further misses are
        /// logged without one.
        /// </summary>
        static int maxDumpCount = 30;

        /// <summary>
        /// Will get translated text using the value itself as key, trailing ":", "..." or ".." are kept out of the key
        /// and appended to the translated text
        /// </summary>
        public string GetString(string value)
        {
            // ":" and "..." are tested before "..", so "Open..." looks up "Open" rather than
            // "Open.". Null or empty input goes straight to the two-argument lookup.
            if (!string.IsNullOrEmpty(value) && value.EndsWith(":"))
            {
                string key = value.Substring(0, value.Length - 1);
                return GetString(key, key) + ":";
            }
            else if (!string.IsNullOrEmpty(value) && value.EndsWith("..."))
            {
                string key = value.Substring(0, value.Length - 3);
                return GetString(key, key) + "...";
            }
            else if (!string.IsNullOrEmpty(value) && value.EndsWith(".."))
            {
                string key = value.Substring(0, value.Length - 2);
                return GetString(key, key) + "..";
            }
            else
                return GetString(value, value);
        }

        /// <summary>
        /// will get translated text using defaultValue for reference.
        /// </summary>
        /// <param name="messageId">The id for the ResourceKey to be loaded from compiled recource file</param>
        /// <param name="defaultValue">The value to use when failing to load the key</param>
        public string GetString(string messageId, string defaultValue)
        {
            if (string.IsNullOrEmpty(messageId))
                return defaultValue;

            if (resourceManager == null)
                return defaultValue;

            // Unless the current culture was added as supported, the default text is always
            // returned and no resource lookup happens.
            if (!supportedCultures.Contains(CultureManager.CurrentCulture.Name))
                return defaultValue;

            try
            {
                // Returns null when no resource set along the fallback chain has the key.
                string retVal = resourceManager.GetString(messageId, CultureManager.CurrentCulture);

                if (retVal == null)
                {
                    // A key already logged, or a full log list, gets a short message with no stack
                    // trace.
                    if (duplicatedErrorDict.ContainsKey(messageId) || duplicatedErrorDict.Count >= maxDumpCount)
                        log.Error("Error, can not find translation for name = " + messageId + " defaultValue = " + defaultValue);
                    else
                    {
                        //Dump original strings
                        duplicatedErrorDict.Add(messageId, defaultValue);
                        log.Error("Error, can not find translation for name = " + messageId + " defaultValue = " + defaultValue + "\nCall Stack:\n" + Environment.StackTrace);
                    }
                    return defaultValue;
                }
                else
                    return retVal;
            }
            catch
            {
                // Failures of the lookup itself, such as missing resources, are treated the same
                // as a missing key.
                if (duplicatedErrorDict.ContainsKey(messageId) || duplicatedErrorDict.Count >= maxDumpCount)
                    log.Error("Error, can not find translation for name = " + messageId + " defaultValue = " + defaultValue);
                else
                {
                    //Dump original strings
                    duplicatedErrorDict.Add(messageId, defaultValue);
                    log.Error("Error, can not find translation for name = " + messageId + " defaultValue = " + defaultValue + "\nCall Stack:\n" + Environment.StackTrace);
                }

                return defaultValue;
            }
        }

        public string GetString(string messageId, string defaultValue, params object[] args)
        {
            try
            {
                string strFormat = GetString(messageId, defaultValue);
                // Arguments are formatted with the default culture, so numbers and dates look the
                // same whatever language is shown.
                return string.Format(CultureManager.DefaultCulture, strFormat, args);
            }
            catch (Exception e)
            {
                if (duplicatedErrorDict.ContainsKey(messageId))
                    log.Error("Error for name = " + messageId + " defaultValue = " + defaultValue + " " + e.ToString());
                else
                {
                    //Dump original strings
                    duplicatedErrorDict.Add(messageId, defaultValue);
                    log.Error("Error for name = " + messageId + " defaultValue = " + defaultValue + " " + e.ToString() + "\nCall Stack:\n" + Environment.StackTrace);
                }

                // Retries with the untranslated text. An exception thrown here reaches the caller.
                return string.Format(CultureManager.DefaultCulture, defaultValue, args);
            }
        }

    }
}
