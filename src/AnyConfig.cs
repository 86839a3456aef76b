using System;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Xml;

public class AnyConfig : AppSettingsReader
{
    private XmlNode node = null;

    private string _cfgFile;

    public string cfgFile
    {
        get { return _cfgFile; }
        set { _cfgFile = value; }
    }

    public AnyConfig()
    { }

    public string GetValue(String key)
    {
        return Convert.ToString(GetValue(key, typeof(String)));
    }

    /// <summary>
    /// Reads the inner text of the node selected by key and converts it to string, bool, int, double or DateTime.
    /// Other types are returned as string.
    /// </summary>
    public object GetValue(String key, Type sType)
    {
        XmlDocument xDoc = new XmlDocument();
        object value = String.Empty;

        // Loading sits outside the try, so a missing or malformed file throws to the caller
        // instead of returning the empty-string fallback.
        loadDoc(xDoc);

        try
        {
            node = xDoc.SelectSingleNode(key);
            if (node != null)
                value = node.InnerText;

            if (sType == typeof(string))
            {
                return Convert.ToString(value);
            }

            if (sType == typeof(bool))
            {
                // "True" and "False" are parsed in any case; any other text, or an absent node,
                // yields false.
                if (((string)value).Equals("True", StringComparison.OrdinalIgnoreCase) || ((string)value).Equals("False", StringComparison.OrdinalIgnoreCase))
                    return Convert.ToBoolean(value);
                else
                    return false;
            }

            if (sType == typeof(int))
                return Convert.ToInt32(value);

            if (sType == typeof(double))
                return Convert.ToDouble(value);

            if (sType == typeof(DateTime))
                return Convert.ToDateTime(value);

            return Convert.ToString(value);

        }
        catch (Exception)
        {
            // A failed conversion returns the default of the type that was asked for.
            return sType.IsValueType ? Activator.CreateInstance(sType) : String.Empty;
        }
    }

    /// <summary>
    /// Removes every node selected by key from its parent and saves the document.
    /// </summary>
    public bool removeElement(String key)
    {
        XmlDocument xDoc = new XmlDocument();
        loadDoc(xDoc);

        try
        {
            XmlNodeList nodes = xDoc.SelectNodes(key);

            foreach (XmlNode node in nodes)
            {
                if (node != null)
                {
                    this.node = node.ParentNode;
                    this.node.RemoveChild(node);
                    // The document is saved once per removed node, and true is returned even when
                    // nothing matched.
                    saveDoc(xDoc, _cfgFile);
                }
            }
            return true;
        }
        catch
        {
            return false;
        }

    }

    public XmlNode GetNode(string key)
    {
        XmlDocument xDoc = new XmlDocument();

        loadDoc(xDoc);

        try
        {
            this.node = xDoc.SelectSingleNode(key);

            return this.node;

        }
        catch
        {
            return null;
        }
    }

    public bool replaceElement(String key, XmlNode newNode)
    {
        XmlDocument xDoc = new XmlDocument();
        loadDoc(xDoc);

        try
        {
            this.node = xDoc.SelectSingleNode(key);
            if (this.node == null)
            {
                //locate the section string
                int nameStart = key.LastIndexOf("/") + 1;
                // The new element's name is the text between the last "/" and the last "[", or the
                // end of the key, so a key like "a/b[@x='1']" gives "b" with the attribute x="1".
                int nameLength = (key.LastIndexOf("[") < nameStart ? key.Length : key.LastIndexOf("[")) - nameStart;
                string elementName = key.Substring(nameStart, nameLength);

                //add a new node if none exist
                XmlElement newElement = xDoc.CreateElement(elementName);
                foreach (Match attribute in Regex.Matches(key.Substring(nameStart + nameLength), @"@([\w.:-]+)\s*=\s*(?:'([^']*)'|""([^""]*)"")"))
                    newElement.SetAttribute(attribute.Groups[1].Value, attribute.Groups[2].Value + attribute.Groups[3].Value);
                this.node = xDoc.DocumentElement.AppendChild(newElement);
            }

            // Only the children of newNode are copied; its own attributes are not carried over.
            node.InnerXml = newNode.InnerXml;

            saveDoc(xDoc, _cfgFile);

            return true;
        }
        catch
        {
            return false;
        }
    }

    #region "Private"
    private void saveDoc(XmlDocument doc, String docPath)
    {
        // Changes are kept in memory only when the file name is exactly "web.config", matched
        // case-sensitively, yet callers still get true. A failed write throws to the caller.
        if (_cfgFile.Equals("web.config"))
        {
            return;
        }

        XmlTextWriter writer = new XmlTextWriter(docPath, null);
        try
        {
            writer.Formatting = Formatting.Indented;
            doc.WriteTo(writer);
            writer.Flush();
        }
        finally
        {
            writer.Close();
        }
    }

    private void loadDoc(XmlDocument doc)
    {
        // With no resolver set, DTDs and external entities referenced by the file are not fetched
        // while loading.
        doc.XmlResolver = null;
        doc.Load(_cfgFile);
    }
    #endregion

}
