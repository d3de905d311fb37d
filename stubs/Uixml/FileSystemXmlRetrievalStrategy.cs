// Stand-in for the command-definition library's reader of definition files from one folder.
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace NationalInstruments.Internal.Uixml
{
    public class FileSystemXmlRetrievalStrategy
    {
        private readonly string _folder;

        public FileSystemXmlRetrievalStrategy(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Reads the root element of a file in the folder. A file that carries a DTD is refused
        /// before any of it is used; a missing or malformed file gives Error_Unknown.
        /// </summary>
        public XmlLoadResult Load(string fileName, out XElement root)
        {
            root = null;
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
            try
            {
                using (var stream = File.OpenRead(Path.Combine(_folder, fileName)))
                using (var reader = XmlReader.Create(stream, settings))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.DocumentType)
                        {
                            return XmlLoadResult.Error_XmlDisallowed;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            root = XElement.Load(reader);
                        }
                    }
                }
                return XmlLoadResult.Success;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
            {
                root = null;
                return XmlLoadResult.Error_Unknown;
            }
        }
    }
}
