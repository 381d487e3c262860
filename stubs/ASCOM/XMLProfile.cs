// Stand-in for ASCOM's XMLProfile, which no registry here serves: only the members this project calls.
using ASCOM.Standard.Interfaces;

using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ASCOM.Standard.Utilities
{
    /// <summary>
    /// Keeps the values in one XML file. A missing file reads as empty, and its folders are made
    /// on the first write.
    /// </summary>
    public class XMLProfile : IProfile
    {
        private static readonly object FileLock = new object();

        private readonly string path;

        public XMLProfile(string path)
        {
            this.path = path;
        }

        public bool ContainsKey(string key)
        {
            return Find(Load(), key) != null;
        }

        public string GetValue(string key, string defaultValue = "")
        {
            return Find(Load(), key)?.Value ?? defaultValue;
        }

        public void WriteValue(string key, string value)
        {
            lock (FileLock)
            {
                XElement root = Load();
                XElement element = Find(root, key);
                if (element == null)
                {
                    root.Add(new XElement("Value", new XAttribute("Key", key), value));
                }
                else
                {
                    element.Value = value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                root.Save(path);
            }
        }

        public void Clear()
        {
            lock (FileLock)
            {
                File.Delete(path);
            }
        }

        private XElement Load()
        {
            lock (FileLock)
            {
                return File.Exists(path) ? XElement.Load(path) : new XElement("Profile");
            }
        }

        private static XElement Find(XElement root, string key)
        {
            return root.Elements("Value").FirstOrDefault(e => (string)e.Attribute("Key") == key);
        }
    }
}
