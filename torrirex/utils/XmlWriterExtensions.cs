/*
 * Opens an XML element on construction and closes it on Dispose, so a using block around the
 * WriteElement extension call brackets the writes inside it between the start and end tags.
 */
using System;
using System.Xml;

namespace torrirex.utils
{
    public class WriteElement : IDisposable
    {
        private readonly XmlWriter w;

        public WriteElement(XmlWriter w, string localName)
        {
            this.w = w;
            w.WriteStartElement(localName);
        }

        public WriteElement(XmlWriter w, string localName, string ns)
        {
            this.w = w;
            w.WriteStartElement(localName, ns);
        }

        public void Dispose()
        {
            // Closes whichever element is innermost open on the writer, so nested instances must
            // be disposed in reverse order of creation.
            w.WriteEndElement();
        }
    }

    public static class XmlWriter_WriteElement_extension
    {
        public static WriteElement WriteElement(this XmlWriter w, string localName)
        {
            return new WriteElement(w, localName);
        }

        public static WriteElement WriteElement(this XmlWriter w, string localName, string ns)
        {
            return new WriteElement(w, localName, ns);
        }
    }
}
