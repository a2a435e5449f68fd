/*
 * Keeps localized strings in memory and fills placeholders in them. AddLocalizationFiles and
 * AddLocalizationFile collect XML documents per culture, and the culture is taken from each file
 * name. ParseLocalizationFiles then copies their strings into a flat table keyed by culture,
 * dot-joined namespace and key. Every Get overload ends in the four-argument Get, which looks the
 * string up for a culture or its parent and replaces {name} or {name:format} placeholders. A
 * string becomes visible to Get only after ParseLocalizationFiles has run over the document that
 * holds it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Lib.Localization
{
    public abstract class CoreTextManager : ITextManager
    {
        /// <summary>
        /// Documents loaded but not yet parsed, grouped by culture; Get never reads them directly.
        /// </summary>
        protected readonly ConcurrentDictionary<CultureInfo, ConcurrentBag<XDocument>> mLocalizationFiles =
           new ConcurrentDictionary<CultureInfo, ConcurrentBag<XDocument>>();

        /// <summary>
        /// Keyed by (culture, namespace, key), e.g. (da, "App.Code", "Title"); the shown code only
        /// adds with TryAdd, so the first value stored for a key stays.
        /// </summary>
        protected readonly ConcurrentDictionary<Tuple<CultureInfo, string, string>, string> mLocalizationValues =
           new ConcurrentDictionary<Tuple<CultureInfo, string, string>, string>();

        /// <summary>
        /// Matches one brace pair with no braces inside; the text between is a field name,
        /// optionally followed by a colon and a format.
        /// </summary>
        protected static readonly Regex cParamRegex = new Regex("\\{([^\\{\\}]+)\\}", RegexOptions.Compiled);
        private CultureInfo mCurrentCulture;

        protected CoreTextManager()
        {

        }

        public string Get<T>(string key, params object[] values)
            where T: class
        {
            return Get<T>(CurrentCulture, key, values);
        }
        
        /// <summary>
        /// The namespace of T is used as the lookup namespace.
        /// </summary>
        public string Get<T>(CultureInfo culture, string key, params object[] values)
            where T: class
        {
            return Get(culture, typeof(T).Namespace, key, values);
        }

        public string Get(string nameSpace, string key, params object[] values)
        {
            return Get(CurrentCulture, nameSpace, key, values);
        }

        /// <summary>
        /// Returns an empty string when the key is found neither for culture nor, unless it is
        /// invariant, for its parent; a da-DK lookup falls back to da.
        /// </summary>
        public string Get(CultureInfo culture, string nameSpace, string key, params object[] values)
        {
            string result = string.Empty;

            Tuple<CultureInfo, string, string> cultureKey = Tuple.Create(culture, nameSpace, key);

            if (mLocalizationValues.ContainsKey(cultureKey))
            {
                mLocalizationValues.TryGetValue(cultureKey, out result);
            }
            else if (culture.Parent != CultureInfo.InvariantCulture)
            {
                cultureKey = Tuple.Create(culture.Parent, nameSpace, key);

                if (mLocalizationValues.ContainsKey(cultureKey))
                {
                    mLocalizationValues.TryGetValue(cultureKey, out result);
                }
            }

            // Only the first element of values supplies parameters; with no arguments the set is
            // empty and the text comes back unchanged, and a string argument makes
            // ParamsToParameterSet throw.
            if (!string.IsNullOrWhiteSpace(result))
            {
                var parameterSet = ObjectHelper.ParamsToParameterSet(values.FirstOrDefault(), false);

                var matches = cParamRegex.Matches(result);

                foreach (Match match in matches)
                {
                    // Strips the braces: "{count:N0}" becomes "count:N0", split below at the first
                    // colon into field "count" and format "N0".
                    string cField = match.Value.Substring(1, match.Value.Length - 2);

                    string cFormat = null;

                    int colonIndex = cField.IndexOf(':');

                    if (colonIndex != -1)
                    {
                        cFormat = cField.Substring(colonIndex + 1);

                        cField = cField.Substring(0, colonIndex);
                    }

                    // Keys are lowercased on both sides, so {Count} matches a Count property;
                    // placeholders without a matching parameter stay in the text.
                    if (parameterSet.Contains(cField))
                    {
                        // E.g. {count:N0} with Count = 1500 under en gives "1,500"; Replace fills
                        // every copy of the same placeholder at once.
                        result = result.Replace(match.Value, string.Format(culture, cFormat == null ? "{0}" : "{0:" + cFormat + "}", parameterSet.GetObject(cField)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// While no culture is set, the thread's UI culture is read on each access; setting null
        /// restores that fallback.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get
            {
                if (mCurrentCulture == null)
                    return Thread.CurrentThread.CurrentUICulture;

                return mCurrentCulture;
            }
            set
            {
                mCurrentCulture = value;
            }
        }

        public void AddLocalizationFiles(DirectoryInfo folder)
        {
            if (folder.Exists)
            {
                var files = folder.GetFiles("*.xml");

                foreach (FileInfo file in files)
                {
                    // "Texts.da.xml" loads as da, while "Texts.xml" has only two parts and counts
                    // as en; an unknown culture name makes the CultureInfo constructor throw.
                    var parts = file.Name.Split('.');

                    CultureInfo culture = new CultureInfo("en");

                    if (parts.Length > 2)
                    {
                        culture = new CultureInfo(parts[parts.Length - 2]);
                    }

                    ConcurrentBag<XDocument> bag;

                    if (!mLocalizationFiles.TryGetValue(culture, out bag))
                    {
                        bag = new ConcurrentBag<XDocument>();

                        mLocalizationFiles.TryAdd(culture, bag);
                    }

                    bag.Add(XDocument.Load(file.FullName));
                }
            }
        }

        public void AddLocalizationFile(string name, Stream s)
        {
            var parts = name.Split('.');

            CultureInfo culture = new CultureInfo("en");

            if (parts.Length > 2)
            {
                culture = new CultureInfo(parts[parts.Length - 2]);
            }

            ConcurrentBag<XDocument> bag;

            if (!mLocalizationFiles.TryGetValue(culture, out bag))
            {
                bag = new ConcurrentBag<XDocument>();

                mLocalizationFiles.TryAdd(culture, bag);
            }

            // Disposing the StreamReader also disposes s.
            using (var reader = new StreamReader(s))
            {
                var content = reader.ReadToEnd();

                bag.Add(XDocument.Parse(content));
            }
        }

        public void ParseLocalizationFiles()
        {
            foreach (var kvp in mLocalizationFiles)
            {
                foreach (XDocument doc in kvp.Value)
                {
                    AddLocalizedValues(kvp.Key, doc.Root);
                }
            }
        }

        /// <summary>
        /// &lt;namespace name="App"&gt;&lt;namespace name="Code"&gt;&lt;string key="Title"&gt; is
        /// stored under "App.Code"/"Title"; string elements directly under the root are skipped
        /// since no namespace has been entered yet.
        /// </summary>
        void AddLocalizedValues(CultureInfo culture, XElement element, string currentNamespace = null)
        {
            if (!string.IsNullOrWhiteSpace(currentNamespace))
            {
                var strings = element.Elements(XName.Get("string"));

                foreach (var s in strings)
                {
                    // A string element without a key attribute, or a namespace without a name,
                    // makes Attribute return null and reading Value throw.
                    string key = s.Attribute(XName.Get("key")).Value;

                    mLocalizationValues.TryAdd(Tuple.Create(culture, currentNamespace, key), s.Value);
                }
            }

            var nss = element.Elements(XName.Get("namespace"));

            foreach (var ns in nss)
            {
                string cNewNs = currentNamespace;

                if (!string.IsNullOrWhiteSpace(currentNamespace))
                {
                    cNewNs += ".";
                }

                cNewNs += ns.Attribute(XName.Get("name")).Value;

                AddLocalizedValues(culture, ns, cNewNs);
            }
        }
    }
}
