/*
 * Keeps one observable article list per category key and syncs them with the article list fetched
 * from ArticleService. Each list starts with a single loading placeholder, and LoadItems changes
 * the lists in place. On each load, changed articles are replaced, unknown ones are added to the
 * matching lists, and any article missing from the fetched list is removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace App1
{
    public class ArticleModel : INotifyPropertyChanged
    {
        private static readonly string KEY_LIST_ALL = "all";
        private static readonly string KEY_LIST_HAUPTVEREIN = "hauptverein";
        private static readonly string KEY_LIST_FUSSBALL = "fussball";
        private static readonly string KEY_LIST_SKI = "ski";
        private static readonly string KEY_LIST_FITNESS = "fitness";
        private static readonly string KEY_LIST_BIKE = "bike";
        private static readonly string KEY_LIST_STOCKSCHUETZEN = "stockschuetzen";

        /// <summary>
        /// Maps each list key to the numeric category id that AddNewArticles compares with
        /// item.catid. The "all" entry's -1 is never compared, because that list takes every
        /// article. The dictionary is static and rebuilt by each constructor call.
        /// </summary>
        public static Dictionary<string, int> Categories { get; private set; }
        /// <summary>
        /// Holds one collection per Categories key. Items are inserted and removed in place, so
        /// bound views get individual change notifications instead of a new collection.
        /// </summary>
        public Dictionary<string, ObservableCollection<ArticleDataItem>> ArticleCollections = new Dictionary<string, ObservableCollection<ArticleDataItem>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ArticleModel()
        {
            // Runs before InitCategories, so the service is set up before any LoadItems call.
            ArticleService.Init();

            InitCategories();
        }

        private void InitCategories()
        {
            Categories = new Dictionary<string, int>() {
                { KEY_LIST_ALL, -1 },
                { KEY_LIST_HAUPTVEREIN, 16 },
                { KEY_LIST_FUSSBALL, 17 },
                { KEY_LIST_SKI, 18 },
                { KEY_LIST_FITNESS, 19 },
                { KEY_LIST_BIKE, 98 },
                { KEY_LIST_STOCKSCHUETZEN, 20 }
            };
            foreach(string key in Categories.Keys)
            {
                ArticleCollections.Add(key, new ObservableCollection<ArticleDataItem>());
                // Placeholder shown while nothing is loaded. It stays until RemoveDeletedArticles
                // finds no fetched article with the same id.
                ArticleDataItem item = new ArticleDataItem
                {
                    backgroundcolor = Color.FromHex("#222222"),
                    isloading = true,
                };
                ArticleCollections[key].Add(item);
            }
        }

        public async Task LoadItems()
        {
            Console.WriteLine("Try load Items");
            // When offline, or when the service returns null, every collection is left as is,
            // placeholders included.
            if (!ConnectivityManager.IsConnected)
            {
                Console.WriteLine("Loading not possible. No internet.");
                return;
            }
            List<ArticleDataItem> items = await ArticleService.LoadArticles();
            if (items == null)
            {
                return;
            }
            Console.WriteLine("Articles loaded");
            // Replacement runs first, then addition, then removal. The removal pass uses the
            // fetched list, so it keeps the newly added items and drops the placeholders.
            UpdateModifiedArticles(items);
            AddNewArticles(items);
            RemoveDeletedArticles(items);
        }

        private void UpdateModifiedArticles(List<ArticleDataItem> items)
        {
            foreach (string key in ArticleCollections.Keys)
            {
                ObservableCollection<ArticleDataItem> articles = ArticleCollections[key];
                for (int i = articles.Count - 1; i >= 0; i--)
                {
                    ArticleDataItem article = articles[i];
                    for (int j = 0; j < items.Count; j++)
                    {
                        ArticleDataItem item = items[j];
                        // Compares by id and modified value only. A changed article is put back at
                        // the same index, so its place in the list is kept.
                        if (article.id == item.id && article.modified != item.modified)
                        {
                            // Article has been modified
                            articles.RemoveAt(i);
                            articles.Insert(i, item);
                        }
                    }
                }
            }
        }

        private void AddNewArticles(List<ArticleDataItem> items)
        {
            foreach (string key in ArticleCollections.Keys)
            {
                ObservableCollection<ArticleDataItem> articles = ArticleCollections[key];
                // Walks the fetched list backwards and inserts each item at index 0, so new items
                // keep their fetched order at the top. For new items [A, B], B is inserted first,
                // then A goes above it, giving [A, B, ...].
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    ArticleDataItem item = items[i];
                    if (!articles.Any(d => d.id == item.id))
                    {
                        // Article has been added
                        if (key == KEY_LIST_ALL || Categories[key] == item.catid)
                        {
                            articles.Insert(0, item);
                        }
                    }
                }
            }
        }

        private void RemoveDeletedArticles(List<ArticleDataItem> items)
        {
            foreach (string key in ArticleCollections.Keys)
            {
                ObservableCollection<ArticleDataItem> articles = ArticleCollections[key];
                // Walks backwards so that RemoveAt does not shift the items still to be checked.
                for (int i = articles.Count - 1; i >= 0; i--)
                {
                    ArticleDataItem article = articles[i];
                    if (!items.Any(d => d.id == article.id))
                    {
                        // Article has been deleted
                        articles.RemoveAt(i);
                    }
                }
            }
        }
    }
}
