/*
 * Loads an RSS feed over HTTP, turns up to maxItems of its items into ListView rows, and draws
 * each row through RenderItem, which the list calls for every item. A reload starts from
 * OnRssUrlChanged. It runs when the URL watcher polled in Update sees rssUrl change, or when the
 * language version watcher reports a change (polled only when localizable). Before starting a new
 * LoadRss coroutine, OnRssUrlChanged stops the one in progress, so at most one load runs. With
 * useCache on, each successful response is written to a file in persistentDataPath, and that file
 * is parsed instead when a later request fails.
 */
namespace App.View
{
    using Common.Types;
    using Common.Unity.Ext;
    using Common.Unity.Views;
    using Common.UX;
    using Common.View;
    using System.Collections;
    using System;
    using System.IO;
    using System.Xml;
    using UnityEngine;
    using UnityEngine.Networking;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Plain row payload: ParseRss stores it in ListViewItem.Value and RenderItem reads it back.
    /// LocalizedDate stays null when pubDate is missing or not in the expected format.
    /// </summary>
    public class RssNewsItem
    {
        public string Title;
        public string Link;
        public string Description;
        public string ImageUrl;
        public string LocalizedDate;
    }

    public class RSSNewsView : MonoBehaviour
    {
        [Header("RSS")]
        [SerializeField] private string rssUrl;
        [SerializeField] private bool localizable;
        [SerializeField] private ListView listView;
        /// <summary>
        /// Cap on parsed items. ParseRss stops once this many are added, so 0 or a negative value
        /// yields an empty list.
        /// </summary>
        [SerializeField] private int maxItems = 3;

        [Header("Cache")]
        [SerializeField] private bool useCache = false;

        [SerializeField] private string cacheFileName = "RssNewsCache.xml";

        /// <summary>
        /// Set in Awake from persistentDataPath and cacheFileName, and read or written only by
        /// LoadRss.
        /// </summary>
        private string cacheFilePath;
        private StringValueWatcher rssUrlWatcher;

        /// <summary>
        /// Handle of the running LoadRss, or null when none runs. LoadRss clears it when it
        /// finishes normally.
        /// </summary>
        private Coroutine coroutine;
        /// <summary>
        /// The callback ignores both version values and passes the current rssUrl as old and new,
        /// so a language change reloads the same feed with the new language parameter.
        /// </summary>
        private ULongValueWatcher L18NWatcher;

        /// <summary>
        /// Setting this does not load anything by itself; rssUrlWatcher notices the new value in a
        /// later Update and triggers the reload.
        /// </summary>
        public string RssUrl
        {
            get => rssUrl;
            set => rssUrl = value;
        }

        private void Awake()
        {
            cacheFilePath = Path.Combine(Application.persistentDataPath, cacheFileName);
            listView.OnRenderItem.AddListener(RenderItem);
            // Subscribing here rather than in Start means the list can already call RenderItem
            // before the first load.
            L18NWatcher = L18N.VersionWatcher((value, newValue) => OnRssUrlChanged(rssUrl, rssUrl));
        }

        /// <summary>
        /// Items whose Value is not an RssNewsItem are left as they are. The image loader, URL
        /// button and "Text" child are each optional, and a missing one is skipped.
        /// </summary>
        private void RenderItem(ListViewItem item, Transform tr)
        {
            if (item.Value is RssNewsItem rssNewsItem)
            {
                ImageUrlLoader imageLoader = tr.GetComponentInChildren<ImageUrlLoader>();
                if (imageLoader != null)
                {
                    imageLoader.URL = rssNewsItem.ImageUrl;
                }

                if (tr.TryGetComponent<UrlButton>(out var urlButton))
                {
                    urlButton.URL = rssNewsItem.Link;
                }

                if (tr.TryFindDeepChild("Text", out TMPro.TMP_Text textComponent))
                {
                    bool hasDate = rssNewsItem.LocalizedDate != null;
                    // With a date, the row shows the date in bold on one line and the title on the
                    // next. Otherwise it shows only the title.
                    if (hasDate)
                    {
                        textComponent.text = RichTexts.Bolded(rssNewsItem.LocalizedDate) + "\n" + rssNewsItem.Title;
                    }
                    else
                    {
                        textComponent.text = rssNewsItem.Title;
                    }
                }
            }
        }

        private void Start()
        {
            rssUrlWatcher =
                StringValueWatcher.Create(() => rssUrl,
                    OnRssUrlChanged);
        }

        private void Update()
        {
            rssUrlWatcher?.Update();
            // The language watcher is polled only here, so a non-localizable view never reloads on
            // language change.
            if (localizable)
            {
                L18NWatcher?.Update();
            }
        }

        private void OnRssUrlChanged(string oldvalue, string newvalue)
        {
            // Unity's null check, so a missing or destroyed list view starts no load at all.
            if (listView)
            {
                // Stops the earlier load so a slower, older response cannot overwrite the list
                // after the new one.
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                    coroutine = null;
                }
                coroutine = StartCoroutine(LoadRss(newvalue));
            }
        }

        private IEnumerator LoadRss(string url)
        {
            // Clears the list at once, so old rows disappear during the request and stay gone if
            // it fails without a cache.
            listView.Items = Array.Empty<ListViewItem>();
            if (localizable)
            {
                // Appends ?l= plus the current language's long code, lower-cased, so each language
                // gets its own feed response.
                url += $"?l={L18N.CurrentLanguage.LongCode.ToLower()}";
            }

            using UnityWebRequest webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                // Falls back to the last saved response only when caching is on and a cache file
                // already exists. Otherwise it logs an error and leaves the list empty.
                if (useCache && File.Exists(cacheFilePath))
                {
                    Debug.LogWarning($"Failed to load RSS, use cache: {webRequest.error}");
                    string cachedRssData = File.ReadAllText(cacheFilePath);
                    ParseRss(cachedRssData);
                }
                else
                {
                    Debug.LogError($"Failed to load RSS: {webRequest.error}");
                }
            }
            else
            {
                string rssData = webRequest.downloadHandler.text;
                // The finally block makes the list update even when writing the cache throws. That
                // exception then propagates after parsing.
                try
                {
                    if (useCache)
                    {
                        File.WriteAllText(cacheFilePath, rssData);
                    }
                }
                finally
                {
                    ParseRss(rssData);
                }
            }

            coroutine = null;
        }

        /// <summary>
        /// XmlResolver is null so DTDs and external entities are not fetched while loading.
        /// Malformed XML makes LoadXml throw out of the calling coroutine. The path is relative to
        /// the document, so the root element must be rss. An empty channel still sets an empty
        /// array.
        /// </summary>
        private void ParseRss(string rssData) {
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(rssData);

            var itemNodes = xmlDoc.SelectNodes("rss/channel/item");
            if (itemNodes != null)
            {
                List<ListViewItem> items = new();

                var count = 0;
                foreach (XmlNode itemNode in itemNodes)
                {
                    if (count >= maxItems) break;

                    var title = itemNode.SelectSingleNode("title")?.InnerText;
                    var link = itemNode.SelectSingleNode("link")?.InnerText;
                    var description = itemNode.SelectSingleNode("description")?.InnerText;
                    // Image URL comes from the url attribute of the enclosure element, and stays
                    // null if either is absent.
                    var imageUrl = itemNode.SelectSingleNode("enclosure")?.Attributes?["url"]?.Value;
                    string localizedDate = null;
                    string originalDate = itemNode.SelectSingleNode("pubDate")?.InnerText;
                    // Parses the RSS date form (weekday, day, month abbreviation, year, time,
                    // offset) in the invariant culture. The offset makes the result local time,
                    // which is reformatted as day, short month and year in the current culture. A
                    // null pubDate throws ArgumentNullException and a mismatched one throws
                    // FormatException; both are swallowed and leave localizedDate null.
                    try
                    {
                        localizedDate = System.DateTime.ParseExact(originalDate,
                                "ddd, dd MMM yyyy HH:mm:ss K",
                                System.Globalization.CultureInfo.InvariantCulture)
                            .ToString("dd MMM yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    catch (System.Exception e) when (e is System.FormatException || e is System.ArgumentNullException)
                    {
                    }

                    // Stripped before storing, so both the ListViewItem and the RssNewsItem get
                    // the cleaned text.
                    title = RemoveEmoji(title);
                    description = RemoveEmoji(description);

                    items.Add(new ListViewItem(title, null, description)
                    {
                        Value = new RssNewsItem()
                        {
                            Title = title,
                            Link = link,
                            Description = description,
                            ImageUrl = imageUrl,
                            LocalizedDate = localizedDate
                        }
                    });
                    count++;
                }

                listView.Items = items.ToArray();
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. The class matches UTF-16 code units from D83C
        /// to DBFF and from DC00 to DFFF, and each run of them is removed. For example, "Hi 😀"
        /// (U+1F600, stored as D83D DE00) becomes "Hi ".
        /// </summary>
        public static string RemoveEmoji(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            
            string pattern = @"[\uD83C-\uDBFF\uDC00-\uDFFF]+";
            return System.Text.RegularExpressions.Regex.Replace(input, pattern, string.Empty);
        }
    }
}
