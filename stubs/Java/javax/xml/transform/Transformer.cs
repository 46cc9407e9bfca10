// Stand-in for javax.xml.transform (JAXP, as the IKVM runtime supplied it): Transformer, the identity transform from a DOM tree to a file.
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace javax.xml.transform
{
	// Writes the XML text the way the JDK's serializer does: a declaration with standalone="no", attributes in
	// name order, empty elements as <a/>, and with indent="yes" one element per line.
	public sealed class Transformer : java.lang.Object
	{
		private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

		internal Transformer()
		{
		}

		// Every key is kept; only encoding, omit-xml-declaration, standalone, indent and the Xalan/XSLT
		// indent-amount have an effect.
		public void setOutputProperty(string name, string value)
		{
			if (name == null)
				throw new java.lang.NullPointerException();
			properties[name] = value;
		}

		public void transform(Source xmlSource, Result outputTarget)
		{
			var source = xmlSource as global::javax.xml.transform.dom.DOMSource;
			var result = outputTarget as global::javax.xml.transform.stream.StreamResult;
			if (source == null || result == null || result.Target == null)
				throw new TransformerException("Only a DOMSource written to a StreamResult on a file is supported");

			string encodingName = Property("encoding") ?? "UTF-8";
			var writer = new XmlText(Property("indent") == "yes" ? IndentAmount() : -1);
			if (Property("omit-xml-declaration") != "yes")
				writer.Declaration(encodingName, Property("standalone") ?? "no");
			if (source.Root != null)
			{
				lock (source.Root.Lock)
					writer.Write(source.Root.Xml);
			}
			byte[] bytes = EncodingNamed(encodingName).GetBytes(writer.ToString());

			try
			{
				result.Target.CheckValid();
				System.IO.File.WriteAllBytes(result.Target.MachinePath, bytes);
			}
			catch (java.io.FileNotFoundException e)
			{
				throw new TransformerException("java.io.FileNotFoundException: " + e.getMessage());
			}
			catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException || e is System.ArgumentException || e is System.NotSupportedException)
			{
				throw new TransformerException("java.io.FileNotFoundException: " + result.Target.getPath() + " (" + java.io.IOException.Reason(e) + ")");
			}
		}

		private string Property(string name) => properties.TryGetValue(name, out string value) ? value : null;

		private int IndentAmount()
		{
			string amount = Property("{http://xml.apache.org/xalan}indent-amount") ?? Property("{http://xml.apache.org/xslt}indent-amount");
			return int.TryParse(amount, out int n) && n >= 0 ? n : 0;
		}

		// Bytes are written without a byte order mark; an unknown encoding name falls back to UTF-8.
		private static Encoding EncodingNamed(string name)
		{
			try
			{
				return Encoding.GetEncoding(name);
			}
			catch (System.ArgumentException)
			{
				return Encoding.UTF8;
			}
		}

		private sealed class XmlText
		{
			private readonly StringBuilder text = new StringBuilder();

			// Spaces per level, or -1 for no line breaks at all.
			private readonly int indent;

			internal XmlText(int indent)
			{
				this.indent = indent;
			}

			public override string ToString() => indent >= 0 ? text + System.Environment.NewLine : text.ToString();

			internal void Declaration(string encoding, string standalone)
			{
				text.Append("<?xml version=\"1.0\" encoding=\"").Append(encoding).Append("\" standalone=\"").Append(standalone).Append("\"?>");
			}

			internal void Write(XmlNode node)
			{
				if (node.NodeType == XmlNodeType.Document)
				{
					for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
						Write(child, 0, indent >= 0);
				}
				else
				{
					Write(node, 0, indent >= 0);
				}
			}

			// ownLine: the node goes on a line of its own, which is the case for element-only content when
			// indenting; white space between such nodes is then left out.
			private void Write(XmlNode node, int depth, bool ownLine)
			{
				switch (node.NodeType)
				{
					case XmlNodeType.Element:
						StartLine(depth, ownLine);
						Element((XmlElement)node, depth);
						break;
					case XmlNodeType.Text:
					case XmlNodeType.Whitespace:
					case XmlNodeType.SignificantWhitespace:
						if (!ownLine)
							Escape(node.Value, false);
						break;
					case XmlNodeType.CDATA:
						text.Append("<![CDATA[").Append(node.Value).Append("]]>");
						break;
					case XmlNodeType.EntityReference:
						for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
							Write(child, depth, ownLine);
						break;
					case XmlNodeType.Comment:
						StartLine(depth, ownLine);
						text.Append("<!--").Append(node.Value).Append("-->");
						break;
					case XmlNodeType.ProcessingInstruction:
						StartLine(depth, ownLine);
						text.Append("<?").Append(node.Name).Append(' ').Append(node.Value).Append("?>");
						break;
				}
			}

			private void Element(XmlElement element, int depth)
			{
				text.Append('<').Append(element.Name);
				var attributes = new List<XmlAttribute>();
				foreach (XmlAttribute attribute in element.Attributes)
					attributes.Add(attribute);
				attributes.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
				foreach (XmlAttribute attribute in attributes)
				{
					text.Append(' ').Append(attribute.Name).Append("=\"");
					Escape(attribute.Value, true);
					text.Append('"');
				}
				if (!element.HasChildNodes)
				{
					text.Append("/>");
					return;
				}
				text.Append('>');
				bool ownLines = indent >= 0 && !HasText(element);
				for (XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
					Write(child, depth + 1, ownLines);
				StartLine(depth, ownLines);
				text.Append("</").Append(element.Name).Append('>');
			}

			private static bool HasText(XmlElement element)
			{
				for (XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
				{
					if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA || child.NodeType == XmlNodeType.EntityReference)
						return true;
				}
				return false;
			}

			private void StartLine(int depth, bool ownLine)
			{
				if (ownLine && text.Length > 0)
					text.Append(System.Environment.NewLine).Append(' ', depth * indent);
			}

			// Control characters, which XML 1.0 cannot carry as such, are written as character references.
			private void Escape(string value, bool attribute)
			{
				foreach (char c in value)
				{
					switch (c)
					{
						case '&':
							text.Append("&amp;");
							break;
						case '<':
							text.Append("&lt;");
							break;
						case '>':
							text.Append("&gt;");
							break;
						case '"' when attribute:
							text.Append("&quot;");
							break;
						case '\n' when attribute:
						case '\t' when attribute:
						case '\r':
							text.Append("&#").Append((int)c).Append(';');
							break;
						default:
							if (c < ' ' && c != '\n' && c != '\t')
								text.Append("&#").Append((int)c).Append(';');
							else
								text.Append(c);
							break;
					}
				}
			}
		}
	}
}
