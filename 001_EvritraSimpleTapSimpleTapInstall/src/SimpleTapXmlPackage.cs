using System;
using System.Xml;

namespace Evritra.SimpleTap.SimpleTapPackage
{
    /// <summary>
    /// The author part of a package manifest.
    /// </summary>
    public class PackageAuthor
    {
        public string Company { get; set; }
    }

    /// <summary>
    /// A package manifest, the .xml file at the root of a .staddon package:
    /// <code>
    /// &lt;Package&gt;
    ///   &lt;Name&gt;Weather&lt;/Name&gt;
    ///   &lt;Version&gt;1.2.0.0&lt;/Version&gt;
    ///   &lt;ReqdVersion&gt;2.0&lt;/ReqdVersion&gt;
    ///   &lt;Author&gt;&lt;Company&gt;GarroTo&lt;/Company&gt;&lt;/Author&gt;
    /// &lt;/Package&gt;
    /// </code>
    /// </summary>
    public class SimpleTapXmlPackage
    {
        private readonly bool m_read;

        public string Name { get; private set; }

        /// <summary>The package's own version; null when the manifest gives none.</summary>
        public Version Version { get; private set; }

        /// <summary>The SimpleTap version the add-on requires; null when the manifest gives none.</summary>
        public Version ReqdVersion { get; private set; }

        public PackageAuthor Author { get; private set; }

        /// <summary>
        /// Reads the manifest at manifestPath. A file that can't be read or parsed, or a version
        /// that is not a version, leaves the package invalid.
        /// </summary>
        public SimpleTapXmlPackage(string manifestPath)
        {
            Author = new PackageAuthor();
            try
            {
                XmlDocument manifest = new XmlDocument();
                manifest.Load(manifestPath);
                XmlElement root = manifest.DocumentElement;
                Name = Text(root, "Name");
                Version = ToVersion(Text(root, "Version"));
                ReqdVersion = ToVersion(Text(root, "ReqdVersion"));
                Author.Company = Text(root, "Author/Company");
                m_read = true;
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Reading manifest '" + manifestPath + "'",
                    "SimpleTapXmlPackage",
                    ex);
            }
        }

        /// <summary>
        /// True when the manifest was read and names the add-on and its company.
        /// </summary>
        public bool isValid()
        {
            return m_read && !String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(Author.Company);
        }

        private static string Text(XmlElement root, string path)
        {
            XmlNode node = root.SelectSingleNode(path);
            return node == null ? null : node.InnerText.Trim();
        }

        private static Version ToVersion(string text)
        {
            return String.IsNullOrEmpty(text) ? null : new Version(text);
        }
    }
}
