// Stand-in for the capture engine's COM collections (Galtarix.Cascade.*): the shared list bases and the JSON settings of the project, folder and document files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Galtarix.Cascade
{
    /// <summary>Zero-based list with the COM accessor get_ItemByIndex.</summary>
    public partial class CscList<T> : List<T>
    {
        public T get_ItemByIndex(int index) => this[index];
    }

    public partial interface ICscNamed
    {
        string Name { get; }
    }

    /// <summary>List looked up by item name (case-insensitive); an unknown name throws, as the COM collections do.</summary>
    public partial class CscNamedList<T> : CscList<T> where T : class, ICscNamed
    {
        public T this[string name] => get_ItemByName(name);

        /// <summary>For the COM indexed property syntax <c>X.ItemByName[name]</c>.</summary>
        public CscNamedList<T> ItemByName => this;

        public T get_ItemByName(string name) =>
            this.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"'{name}' is not in the collection.", nameof(name));
    }

    internal static class CscJson
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented
        };

        internal static T Read<T>(string file) => JsonConvert.DeserializeObject<T>(File.ReadAllText(file), Settings);

        internal static void Write(string file, object value) => File.WriteAllText(file, JsonConvert.SerializeObject(value, Settings));

        /// <summary>A path from a file, taken relative to the folder of that file.</summary>
        internal static string Resolve(string baseDir, string path) =>
            string.IsNullOrEmpty(path) ? path : Path.GetFullPath(Path.Combine(baseDir, path));

        internal static string Relative(string baseDir, string path)
        {
            var from = new Uri(Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            return Uri.UnescapeDataString(from.MakeRelativeUri(new Uri(path)).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }
    }

    /// <summary>Raises a change callback only when a stored value really changes.</summary>
    internal static class CscChange
    {
        internal static void Set<T>(ref T store, T value, Action changed)
        {
            if (EqualityComparer<T>.Default.Equals(store, value))
            {
                return;
            }
            store = value;
            changed();
        }
    }
}
