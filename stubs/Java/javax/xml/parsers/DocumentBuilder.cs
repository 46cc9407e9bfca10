// Stand-in for javax.xml.parsers (JAXP, as the IKVM runtime supplied it): DocumentBuilder, parsing XML into a DOM with System.Xml.
using System.IO;
using System.Xml;

namespace javax.xml.parsers
{
	public sealed class DocumentBuilder : java.lang.Object
	{
		// A DOCTYPE is tolerated but not read, and nothing outside the document is ever fetched.
		private static readonly XmlReaderSettings Settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

		internal DocumentBuilder()
		{
		}

		public org.w3c.dom.Document newDocument() => (org.w3c.dom.Document)org.w3c.dom.Node.Of(new XmlDocument());

		public org.w3c.dom.Document parse(java.io.File f)
		{
			if (f == null)
				throw new java.lang.IllegalArgumentException("File cannot be null");
			f.CheckValid();
			Stream input;
			try
			{
				input = new FileStream(f.MachinePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException || e is System.ArgumentException || e is System.NotSupportedException)
			{
				throw new java.io.FileNotFoundException(f.getPath() + " (" + java.io.IOException.Reason(e) + ")");
			}
			using (input)
				return Parse(XmlReader.Create(input, Settings));
		}

		public org.w3c.dom.Document parse(org.xml.sax.InputSource source)
		{
			if (source?.CharacterStream == null)
				throw new java.lang.IllegalArgumentException("InputSource cannot be null");
			return Parse(XmlReader.Create(source.CharacterStream.BaseReader, Settings));
		}

		// Malformed XML comes out as SAXException and read failures as java.io.IOException, as in the JDK.
		// White space is kept as text nodes, but Java's DOM has no node for the XML declaration nor for white
		// space outside the root element.
		private static org.w3c.dom.Document Parse(XmlReader reader)
		{
			var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
			try
			{
				using (reader)
					document.Load(reader);
			}
			catch (XmlException e)
			{
				throw new org.xml.sax.SAXException(e.Message);
			}
			catch (System.Exception e) when (e is IOException || e is System.ObjectDisposedException)
			{
				throw java.io.IOException.From(e);
			}
			XmlNode child = document.FirstChild;
			while (child != null)
			{
				XmlNode next = child.NextSibling;
				if (child.NodeType == XmlNodeType.XmlDeclaration || child.NodeType == XmlNodeType.Whitespace)
					document.RemoveChild(child);
				child = next;
			}
			return (org.w3c.dom.Document)org.w3c.dom.Node.Of(document);
		}
	}
}
