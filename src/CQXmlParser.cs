/*
 * Reads lists of files and their dependents from XML, and pulls a version string out of a
 * package-list document. parseXML and parseFolderXML both read every "node" element from a file on
 * disk. Each takes the node's trimmed leading text as the file path and its child elements' text
 * as dependent paths, decodes those paths, and keeps only the relative ones, with backslashes
 * turned into slashes. parseFolderXML also splits the nodes into groups keyed by a "target"
 * attribute. Each method logs and swallows java exceptions, returning what it built so far, or
 * null.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

	public class CQXmlParser : global::java.lang.Object
	{
		[Signature("(Ljava/lang/String;)Ljava/util/ArrayList<LCQFileNode;>;")]
		[LineNumberTable(new byte[]
		{
			159, 135, 66, 135, 136, 172, 103, 104, 106, 207,
			114, 108, 116, 109, 136, 113, 110, 127, 34, 111,
			106, 106, 109, 131, 109, 244, 54, 239, 77, 241,
			45, 255, 4, 88, 3, 99, 201
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static global::java.util.ArrayList parseXML(string xmlFile)
		{
			// Returned as is when the file does not exist, so a missing file and an empty one both
			// give an empty list.
			global::java.util.ArrayList fileNodes = new global::java.util.ArrayList();
			global::java.io.File file = new global::java.io.File(xmlFile);
			if (file.exists())
			{
				try
				{
					javax.xml.parsers.DocumentBuilderFactory documentBuilderFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
					// These three settings stop the parser from reading external entities or an
					// external DTD while it parses the file.
					documentBuilderFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
					documentBuilderFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
					documentBuilderFactory.setFeature("http://apache.org/xml/features/nonvalidating/load-external-dtd", false);
					javax.xml.parsers.DocumentBuilder documentBuilder = documentBuilderFactory.newDocumentBuilder();
					org.w3c.dom.Document document = documentBuilder.parse(file);
					org.w3c.dom.NodeList elementsByTagName = document.getElementsByTagName("node");
					int i = 0;
					while (i < elementsByTagName.getLength())
					{
						org.w3c.dom.Node node = elementsByTagName.item(i);
						// The path comes from the node's first child, normally its leading text. A
						// node with no children throws a NullPointerException, which the catch
						// logs, ending the parse with only the earlier nodes in the list.
						string filePath = global::java.lang.String.instancehelper_trim(node.getFirstChild().getNodeValue());
						global::CQConnectorUtil.WriteStringToLog("XML PARSE: New node", filePath);
						global::java.util.ArrayList dependents = new global::java.util.ArrayList();
						// Walks the children from the first one again; non-element children, such
						// as the text just read, are skipped below.
						global::org.w3c.dom.Node child = node.getFirstChild();
						while (child != null)
						{
							if (child.getNodeType() == org.w3c.dom.Node.__Fields.ELEMENT_NODE)
							{
								string dependentPath = global::java.lang.String.instancehelper_trim(child.getFirstChild().getNodeValue());
								// Turns "%20" into a space and escapes every other "%" and "+" so
								// that URLDecoder.decode keeps them as written: "a%20b+c%d"
								// becomes "a b%2bc%25d" and decodes to "a b+c%d".
								dependentPath = global::java.lang.String.instancehelper_replaceAll(global::java.lang.String.instancehelper_replaceAll(dependentPath, "%20", " "), "%", "%25");
								dependentPath = global::java.lang.String.instancehelper_replaceAll(dependentPath, "\\+", "%2b");
								dependentPath = global::java.net.URLDecoder.decode(dependentPath, "UTF-8");
								global::java.io.File dependentFile = new global::java.io.File(dependentPath);
								// Absolute dependent paths are logged and dropped; only relative
								// ones are kept.
								if (!dependentFile.isAbsolute())
								{
									global::CQConnectorUtil.WriteStringToLog("XML PARSE: Dependent added", dependentPath);
									dependents.add(global::java.lang.String.instancehelper_replace(dependentPath, '\\', '/'));
								}
								else
								{
									global::CQConnectorUtil.WriteStringToLog("XML PARSE: Dependent not added", dependentPath);
								}
							}
							child = child.getNextSibling();
						}
						fileNodes.add(new global::CQFileNode(filePath, dependents));
						i++;
					}
				}
				catch (Exception ex)
				{
					global::java.lang.Exception ex2 = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
					if (ex2 == null)
					{
						throw;
					}
					// Nodes parsed before the failure stay in fileNodes and are returned.
					global::CQConnectorUtil.WriteStackToLog(ex2, xmlFile);
				}
			}
			return fileNodes;
		}

		[Signature("(Ljava/lang/String;)Ljava/util/List<Ljava/util/Map$Entry<Ljava/lang/String;Ljava/util/ArrayList<LCQFileNode;>;>;>;")]
		[LineNumberTable(new byte[]
		{
			159, 123, 66, 135, 136, 236, 69, 103, 104, 106,
			175, 104, 168, 146, 108, 148, 138, 147, 108, 170,
			101, 168, 116, 109, 136, 113, 110, 127, 19, 111,
			106, 106, 109, 131, 109, 244, 54, 239, 77, 242,
			30, 236, 101, 147, 108, 255, 4, 69, 3, 99,
			233, 69
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static global::java.util.List parseFolderXML(string xmlFile)
		{
			// Holds (target, list of CQFileNode) pairs in document order.
			global::java.util.ArrayList groups = new global::java.util.ArrayList();
			global::java.io.File file = new global::java.io.File(xmlFile);
			if (file.exists())
			{
				try
				{
					javax.xml.parsers.DocumentBuilderFactory documentBuilderFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
					documentBuilderFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
					documentBuilderFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
					documentBuilderFactory.setFeature("http://apache.org/xml/features/nonvalidating/load-external-dtd", false);
					javax.xml.parsers.DocumentBuilder documentBuilder = documentBuilderFactory.newDocumentBuilder();
					org.w3c.dom.Document document = documentBuilder.parse(file);
					org.w3c.dom.NodeList elementsByTagName = document.getElementsByTagName("node");
					global::java.util.ArrayList groupNodes = new global::java.util.ArrayList();
					// Stays empty until the first node with a target attribute. Nodes seen before
					// then are collected but then discarded, because an empty groupTarget is never
					// flushed and that first target replaces groupNodes.
					string groupTarget = "";
					int i = 0;
					while (i < elementsByTagName.getLength())
					{
						org.w3c.dom.Node node = elementsByTagName.item(i);
						// getAttribute returns an empty string when the attribute is absent, so
						// only a non-empty target starts a new group. Example: A(target=x), B,
						// C(target=y), D gives [(x, [A, B]), (y, [C, D])].
						string target = ((org.w3c.dom.Element)node).getAttribute("target");
						if (!global::java.lang.String.instancehelper_isEmpty(target))
						{
							if (!global::java.lang.String.instancehelper_isEmpty(groupTarget) && groupNodes.size() != 0)
							{
								global::java.util.AbstractMap.SimpleEntry group = new global::java.util.AbstractMap.SimpleEntry(groupTarget, groupNodes);
								groups.add(group);
							}
							groupTarget = target;
							groupNodes = new global::java.util.ArrayList();
						}
						string filePath = global::java.lang.String.instancehelper_trim(node.getFirstChild().getNodeValue());
						global::CQConnectorUtil.WriteStringToLog("XML PARSE: New node", filePath);
						global::java.util.ArrayList dependents = new global::java.util.ArrayList();
						global::org.w3c.dom.Node child = node.getFirstChild();
						while (child != null)
						{
							if (child.getNodeType() == org.w3c.dom.Node.__Fields.ELEMENT_NODE)
							{
								string dependentPath = global::java.lang.String.instancehelper_trim(child.getFirstChild().getNodeValue());
								// Unlike parseXML, "%20" is not turned into a space first, so it
								// is escaped to "%2520" and survives decoding as the literal text
								// "%20".
								dependentPath = global::java.lang.String.instancehelper_replaceAll(global::java.lang.String.instancehelper_replaceAll(dependentPath, "%", "%25"), "\\+", "%2b");
								dependentPath = global::java.net.URLDecoder.decode(dependentPath, "UTF-8");
								global::java.io.File dependentFile = new global::java.io.File(dependentPath);
								if (!dependentFile.isAbsolute())
								{
									global::CQConnectorUtil.WriteStringToLog("XML PARSE: Dependent added", dependentPath);
									dependents.add(global::java.lang.String.instancehelper_replace(dependentPath, '\\', '/'));
								}
								else
								{
									global::CQConnectorUtil.WriteStringToLog("XML PARSE: Dependent not added", dependentPath);
								}
							}
							child = child.getNextSibling();
						}
						groupNodes.add(new global::CQFileNode(filePath, dependents));
						i++;
					}
					// Flushes the last group, which the loop leaves open. If an exception happens
					// first, this group is lost and only earlier groups are returned.
					if (!global::java.lang.String.instancehelper_isEmpty(groupTarget) && groupNodes.size() != 0)
					{
						global::java.util.AbstractMap.SimpleEntry group = new global::java.util.AbstractMap.SimpleEntry(groupTarget, groupNodes);
						groups.add(group);
					}
				}
				catch (Exception ex)
				{
					global::java.lang.Exception ex2 = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
					if (ex2 == null)
					{
						throw;
					}
					global::CQConnectorUtil.WriteStackToLog(ex2, xmlFile);
				}
			}
			return groups;
		}

		[LineNumberTable(new byte[] { 159, 105, 162, 103, 104, 136, 141, 137, 151, 117, 144, 159, 9, 131, 168 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetVersionFromCQPackageList(string packmgr)
		{
			try
			{
				javax.xml.parsers.DocumentBuilderFactory documentBuilderFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
				documentBuilderFactory.setValidating(false);
				documentBuilderFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
				documentBuilderFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
				documentBuilderFactory.setFeature("http://apache.org/xml/features/nonvalidating/load-external-dtd", false);
				javax.xml.parsers.DocumentBuilder documentBuilder = documentBuilderFactory.newDocumentBuilder();
				// Parses the XML text passed in, not a file path.
				org.xml.sax.InputSource inputSource = new org.xml.sax.InputSource(new global::java.io.StringReader(packmgr));
				org.w3c.dom.Document document = documentBuilder.parse(inputSource);
				// Selects the version child of each package element whose group child equals the
				// fixed group name; only the first match is read.
				javax.xml.xpath.XPathExpression xpathExpression = javax.xml.xpath.XPathFactory.newInstance().newXPath().compile("//package[group='com.adobe.fmdita']/version");
				org.w3c.dom.NodeList nodeList = (org.w3c.dom.NodeList)xpathExpression.evaluate(document, javax.xml.xpath.XPathConstants.NODESET);
				// With no match, item(0) is null, so getTextContent throws a NullPointerException
				// and the catch returns null, as it does for text that can't be parsed.
				org.w3c.dom.Element element = (org.w3c.dom.Element)nodeList.item(0);
				return element.getTextContent();
			}
			catch (Exception ex)
			{
				global::java.lang.Exception ex2 = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(ex2);
				return null;
			}
		}

		[LineNumberTable(23)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CQXmlParser()
		{
		}
	}
