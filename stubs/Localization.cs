// Stand-in for the localization library (Fidelity.Localization, Fidelity.Singleton): a small working
// replacement. Locale reads the string table strings.tsv (one "id<TAB>text" per line) from beside the
// program; the table itself ships with src/.
using System;
using System.Collections.Generic;
using System.IO;
using Fidelity.Singleton;
using UnityEngine;

namespace Fidelity.Singleton
{
    public static class Singleton<T> where T : class, new()
    {
        static T instance;

        public static T Instance => instance ??= new T();
    }
}

namespace Fidelity.Localization
{
    public class Locale
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public Locale()
        {
            foreach (var line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "strings.tsv")))
            {
                var tab = line.IndexOf('\t');
                if (tab > 0)
                {
                    strings[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            }
        }

        /// <summary>
        /// The text of that id, or the id itself where the table has none.
        /// </summary>
        public string GetString(string id) => strings.TryGetValue(id, out var text) ? text : id;

        /// <summary>
        /// The text of that id with its {0}, {1}, ... placeholders filled.
        /// </summary>
        public string Format(string id, params object[] args) => string.Format(GetString(id), args);
    }

    /// <summary>
    /// Shows the text of its string id, filled with its template arguments.
    /// </summary>
    public class LocalizedText : MonoBehaviour
    {
        readonly List<object> templateArguments = new List<object>();

        public string stringId;

        public string text { get; private set; }

        public void ShowString(string id)
        {
            stringId = id;
            Refresh();
        }

        public void SetTemplateArgument(int index, string value)
        {
            while (templateArguments.Count <= index)
            {
                templateArguments.Add("");
            }

            templateArguments[index] = value;
            Refresh();
        }

        void Refresh() => text = Singleton<Locale>.Instance.Format(stringId, templateArguments.ToArray());
    }
}
