// Stand-in for the phone's isolated storage (System.IO.IsolatedStorage): a real folder that the
// host names, where `\` separates folders as on the phone, and the application settings kept in
// a file in it.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PhoneHost;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageException : Exception
    {
        public IsolatedStorageException(string message) : base(message) { }
    }

    public sealed class IsolatedStorageFile : IDisposable
    {
        private readonly string root;

        private IsolatedStorageFile(string root) { this.root = root; }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(Directory.CreateDirectory(ConsoleHost.StorageFolder).FullName);
        }

        internal string Map(string path) { return Path.Combine(root, path.Replace('\\', '/').TrimStart('/')); }

        public bool DirectoryExists(string dir) { return Directory.Exists(Map(dir)); }
        public void CreateDirectory(string dir) { Directory.CreateDirectory(Map(dir)); }

        public void DeleteFile(string file)
        {
            if (!File.Exists(Map(file))) throw new IsolatedStorageException("Unable to delete file.");
            File.Delete(Map(file));
        }

        public void DeleteDirectory(string dir) { Directory.Delete(Map(dir)); }

        /// <summary>The bare names of the files that the pattern ("Folder\*.dat") matches.</summary>
        public string[] GetFileNames(string searchPattern)
        {
            string pattern = Map(searchPattern);
            string dir = Path.GetDirectoryName(pattern);
            if (!Directory.Exists(dir)) return new string[0];
            return Directory.GetFiles(dir, Path.GetFileName(pattern)).Select(Path.GetFileName).ToArray();
        }

        public void Dispose() { }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf) : base(isf.Map(path), mode) { }
    }

    /// <summary>
    /// Typed values kept in the file __ApplicationSettings of the storage folder; a key that was
    /// never saved throws KeyNotFoundException. The host saves them at Closing and Deactivated.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null) applicationSettings = new IsolatedStorageSettings();
                return applicationSettings;
            }
        }

        private IsolatedStorageSettings()
        {
            string file = Path.Combine(ConsoleHost.StorageFolder, FileName);
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('\t');
                // Only values that Convert.ChangeType can rebuild from invariant-culture text,
                // such as numbers, strings and booleans, load back in this stub; the phone's
                // application settings also keep other serializable objects.
                values[Uri.UnescapeDataString(parts[0])] = Convert.ChangeType(Uri.UnescapeDataString(parts[2]), Type.GetType(parts[1]), CultureInfo.InvariantCulture);
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public void Save()
        {
            Directory.CreateDirectory(ConsoleHost.StorageFolder);
            File.WriteAllLines(Path.Combine(ConsoleHost.StorageFolder, FileName), values.Select(pair =>
                Uri.EscapeDataString(pair.Key) + "\t" + pair.Value.GetType().FullName + "\t" + Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))));
        }
    }
}
