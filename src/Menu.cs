/*
 * Holds a named menu entry with a type and an ordered list of URLs, each paired by position with
 * an optional label. Every add appends to both lists together, so index i of the labels matches
 * index i of the URLs, and a null label marks an unlabelled URL. The getters return null or false
 * for out-of-range indices, and the first URL serves as the default.
 */
using System.Collections.Generic;
using Android.Content;
using Java.Lang;
using Android.Util;

namespace CalsaBex
{
    public class Menu
    {
        public string fontAwesomeClass { get; set; }
        public string name { get; set; }
        public string type;
        public int urlcount;
        private List<string> urlLabels;
        private List<string> url;
        public Menu()
        {
            fontAwesomeClass = "";
            name = "X";
            type = "Y";
            urlcount = 0;
            urlLabels = new List<string>();
            url = new List<string>();
        }
        public Menu(string name, string type, string url)
        {
            fontAwesomeClass = "";
            this.name = name;
            this.type = type;
            urlcount = 1;
            urlLabels = new List<string>();
            urlLabels.Add(null);
            this.url = new List<string>(0);
            this.url.Add(url);
        }

        public void addUrl(string url)
        {
            urlLabels.Add(null);
            this.url.Add(url);
        }

        public void addUrl(string urlLabel, string url)
        {
            urlLabels.Add(urlLabel);
            this.url.Add(url);
        }

        /// <summary>
        /// True once any URL exists; the no-argument constructor starts with none, while the
        /// three-argument one starts with one.
        /// </summary>
        public bool hasDefaultURL()
        {
            return this.url.Count > 0;
        }

        public string getDefaultURL()
        {
            if (!this.hasDefaultURL())
                return null;
            return url[0];
        }

        public int getUrlCount()
        {
            return url.Count;
        }

        public string getUrlAt(int index)
        {
            if (index < 0 || index >= getUrlCount())
                return null;
            return url[index];
        }

        public bool hasUrlLabel(int index)
        {
            if (index < 0 || index >= getUrlCount())
                return false;
            return urlLabels[index] != null;
        }

        public string getUrlLabelAt(int index)
        {
            if (index < 0 || index >= getUrlCount())
                return null;
            return urlLabels[index];
        }

        /// <summary>
        /// Returns the URL of the first matching label by string equality, so a null label finds
        /// the first unlabelled URL; with labels [null, "a"], passing null returns the URL at index
        /// 0.
        /// </summary>
        public string getUrlForLabel(string label)
        {
            for (int i = 0; i < getUrlCount(); i++)
            {
                if (urlLabels[i] == label)
                    return url[i];
            }
            return null;
        }
    }
}
