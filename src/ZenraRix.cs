using System;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

// ZenraRix usage in managed code

// returns the version number of a specified work product
// the work product is identified by a name included in
// the ISD file
// System.String s = ZenraRix.getVersion("AppName");

// returns the version number of a specified component contained
// in a specified work product
// the work product and component are identified by a name included in
// the ISD file
// System.String s = ZenraRix.getVersion("AppName", "AppsCmp");

// Is application allowed to run?
// bool b = ZenraRix.isAllowed(88);

// Return option list
// System.Array a = ZenraRix.getOptionList()

// Return list of applications
// System.Array a = ZenraRix.getApplicationList()

// Return feature from instrument work product
// System.String s = ZenraRix.getFeature("Work Product Name", "Feature Name")

public struct AppListEntry
{
    public AppListEntry(String menu, String menuName, String target)
    {
        this.menu = menu;
        this.menuName = menuName;
        this.target = target;
    }
    public String menu;
    public String menuName;
    public String target;
}

internal class AppListEntryWithAppNum : IComparable
{
    public int appNumber;
    public AppListEntry appEntry;

    public int CompareTo(object obj)
    {
        AppListEntryWithAppNum other = (AppListEntryWithAppNum)obj;
        if (appNumber > other.appNumber)
        {
            return 1;
        }
        if (other.appNumber == appNumber)
        {
            return 0;
        }
        return -1;
    }
}

public class ZenraRix
{
    private static string _cfgFile = @"C:\Zalrotor\ISD.xml"; 
    private static string _cfgFileBackupDir = @"C:\Zalrotor\xml.bak\"; 

    public static string cfgFile
    {
        get { return _cfgFile; }
        set { _cfgFile = value; }
    }

	public static string getISWDPath()
	{
		// Falls back to the default path when the registry read fails, and creates the folder,
		// stylesheet and database for the path that is returned.
		Object returnValue = @"C:\Zalrotor\ISD.xml";
        try
        {
            RegistryKey rkey = Registry.LocalMachine;
            // open the 'software branch, assume x86 sytem
            RegistryKey skey = rkey.OpenSubKey(@"SOFTWARE\Zalrotor\", true);
            returnValue = skey.GetValue("InstalledSoftwareDatabase");
            // if the key does not exist
            if (returnValue == null) {
                // Writes the default path into the registry on first use, so later runs read the
                // same value.
                skey.SetValue("InstalledSoftwareDatabase", @"C:\Zalrotor\ISD.xml");
                returnValue = skey.GetValue("InstalledSoftwareDatabase");
            }
        }
        catch
        {
        }
        try
        {
			// create the folder on initial launch if it doesnt exist
			string dir = Directory.GetParent(returnValue.ToString()).ToString();
			if (!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
			// create the stylesheets directory on startup
			string xslDir = dir + @"\stylesheets";
			string xslFile = xslDir + @"\BeltaraISD.xsl";
			if (!Directory.Exists(xslDir)) {
				Directory.CreateDirectory(xslDir);
			}
            // The stylesheet is copied from an embedded resource only when it is missing. An
            // existing file is never overwritten.
            if (!File.Exists(xslFile)) {
				// open a stream
		    	FileStream fileStream = new FileStream(xslFile, FileMode.Create, FileAccess.ReadWrite);
                // create a writer on the stream
                StreamWriter streamWriter = new StreamWriter(fileStream, new UTF8Encoding());
                // get the current assembly
                Assembly assembly = Assembly.GetExecutingAssembly();
                // ask the assembly to return the proper stream
                Stream xslStream = assembly.GetManifestResourceStream("ZenraRix.BeltaraISD.xsl");
                // create a reader
                StreamReader sr = new StreamReader(xslStream);
                // read the contents of the file into a string
                String xmlIn = sr.ReadToEnd();
				// write the string to the file
                streamWriter.Write(xmlIn);
				streamWriter.Flush();
				// close the stream
				fileStream.Close();
                // close the opened streams
                xslStream.Close();
            } //xslFile check
			// create ISD.xml file (if needed) on startup
			if (!File.Exists(returnValue.ToString())) {
				// create a new ISD.xml
				XmlTextWriter tw = new XmlTextWriter(returnValue.ToString(), System.Text.Encoding.GetEncoding("UTF-8"));
				tw.WriteStartDocument();
                // The href is relative to the database folder and names the stylesheet written above.
                tw.WriteProcessingInstruction("xml-stylesheet", "type='text/xsl' href='stylesheets\\BeltaraISD.xsl'");
				// Creates an empty root. All XPath lookups in this class start at this element
				// name.
				tw.WriteStartElement("ZalrotorInstalledSoftwareDatabase", "");
				tw.WriteEndElement();
				tw.Close();
			}
        }
        catch
        {
        }
		return (string)returnValue;
	}

    /// <summary>
    /// Joins the first word and the text after the second space, up to the last digit, with a dot.
    /// "Version 1 2 (beta)" gives "Version.2". The input comes back unchanged when there are fewer
    /// than two spaces, when no digit follows the second space, or when the call throws.
    /// </summary>
    public static string ConvertStringToVerNumber(string theString)
    {
        char[] nums = "0123456789".ToCharArray (); 
        try
        {
            int i = theString.IndexOf(" ");
            if (i < 0) { return theString; }
            string retval = theString.Substring(0, i) + ".";
            int j = theString.IndexOf(" ", i+1);
            if (j < 0) { return theString; }
            // k is the length from just past the second space through the last digit, so the
            // substring keeps that digit.
            int k = theString.LastIndexOfAny(nums) - j;
            if (k < 0) { return theString; }
            string m = theString.Substring(j+1, k);
            retval += m;
            return retval;
        }
        catch
        {
            return theString;
        }
    }

    /// <summary>
    /// Returns the inner text of the first node at xpath, or an empty string when there is no match
    /// or the load fails.
    /// </summary>
    public static string getField(string xpath)
    {
        string returnValue = string.Empty;
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            XmlNode node = xmlDoc.SelectSingleNode(xpath);
            if (node != null)
            {
                returnValue = node.InnerText;
            }
        }
        catch
        {
        }
        return returnValue;
    }

	/// <summary>
	/// Returns null when there is no match or the load fails. The node belongs to a document that
	/// is not saved.
	/// </summary>
	public static XmlNode getNode(string xpath)
	{
		XmlNode returnValue = null;
        try
        {
			XmlDocument xmlDoc = new XmlDocument();
			loadDoc(xmlDoc);
			returnValue = xmlDoc.SelectSingleNode(xpath);
        }
        catch
        {
        }
        return returnValue;
    }

    public static string getVersion(string workproductName)
    {
        string returnValue = string.Empty;
        try
        {
            // Create the XmlDocument using the default config file if no paramter is passed in
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            // Get the workproduct from the xml config file
            XmlNode node = xmlDoc.SelectSingleNode(@"/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=""" + 
                workproductName + @"""]/VERSION");
            if (node != null)
            {
                returnValue = node.InnerText;
            }
        }
        catch
        {
        }
        return returnValue;
    }

    public static string getVersion(string workproductName, string componentName)
    {
        string returnValue = string.Empty;
        try
        {
            // Create the XmlDocument using the default config file if no paramter is passed in
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            // Get the component from the xml config file
            XmlNode node = xmlDoc.SelectSingleNode(@"/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=""" + 
                workproductName + @"""]/COMPONENT[NAME=""" +
                componentName + @"""]/VERSION");
            if (node != null)
            {
                returnValue = node.InnerText;
            }
        }
        catch
        {
        }
		return returnValue;
    }

    public static string getFeature(string workproductName, string featureName)
    {
        // Get the option from the xml config file
        try
        {
            // Create the XmlDocument using the default config file if no paramter is passed in
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            // featureName is used as an element path step, so it must be a valid XML name.
            XmlNode node = xmlDoc.SelectSingleNode(@"/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=""" +
                workproductName + @"""]/FEATURES/" + featureName);
            if (node != null)
            {
                return node.InnerText;
            }
        }
        catch
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// Creates FEATURES and the feature element when they are missing. Returns false when the work
    /// product does not exist or the update throws. Saves without a backup.
    /// </summary>
    public static bool setFeature(string workproductName, string featureName, string featureValue)
    {
        // Get the option from the xml config file
        try
        {
            // Create the XmlDocument using the default config file if no paramter is passed in
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
			XmlNode workproductNode = xmlDoc.SelectSingleNode(@"/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=""" +
				workproductName + @"""]");
			if (workproductNode == null)
			{
            	return false;
			}
			// Get the features element
			XmlNode featuresNode = workproductNode.SelectSingleNode("FEATURES");
			if (featuresNode == null)
			{
				//Features element doesnt exist, create it
				XmlElement featuresElement = xmlDoc.CreateElement("FEATURES");
				featuresNode = workproductNode.AppendChild(featuresElement);
			}

			XmlNode newNode = featuresNode.SelectSingleNode(featureName);
			if (newNode != null)
			{
				newNode.InnerText = featureValue;
			}
			else
			{
				XmlElement newElement = xmlDoc.CreateElement(featureName);
				XmlText newText = xmlDoc.CreateTextNode(featureValue);
				newElement.AppendChild(newText);
				featuresNode.AppendChild(newElement);
			}
            saveDoc(xmlDoc, false);
			return true;
        }
		catch (Exception exc)
        {
			Console.WriteLine("Exception caught here" + exc.ToString());
        }
        return false;
    }

    public static string[] getOptionList()
    {
        // Create a list of all options on the system
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
			ArrayList options = new ArrayList();
			// Collects every OPTION in the database, whatever its parent.
			XmlNodeList OptionsList = xmlDoc.SelectNodes("descendant::OPTION");
			// return null if no options exist
			if (OptionsList.Count == 0)
			{
				return null;
			}
			foreach(XmlNode optNode in OptionsList)
			{
				// An OPTION without APPNUMBER, NOMENCLATURE or NAME throws here and the whole list
				// becomes null.
				string appNum = optNode.SelectSingleNode("APPNUMBER").InnerText;
				string nom = optNode.SelectSingleNode("NOMENCLATURE").InnerText;
				string name = optNode.SelectSingleNode("NAME").InnerText;
				options.Add(appNum + " " + nom + ": " + name);
			}
            if (options.Count == 0)
            {
                return null;
            }
            // sort the list
            options.Sort();
            string[] l = new string[options.Count];
            int i = 0;
            foreach(object o in options)
            {
                l[i++] = o.ToString();
            }
            return l;
        }
        catch (Exception exc)
        {
            Console.WriteLine("Exception caught here" + exc.ToString());
        }
        return null;
    }

    public static AppListEntry[] getApplicationList()
    {
        return getApplicationList(false);
    }

    /// <summary>
    /// Lists the allowed applications' menu entries, without duplicates and ordered by application
    /// number. Returns null when there are none or on any error.
    /// </summary>
    public static AppListEntry[] getApplicationList(bool CWAppsOnly)
    {
        // Create a list of all applications on the system
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            string selector;
            if (CWAppsOnly) {
                selector = "TYPE = 'CWAPP'";
            } else {
                selector = "TYPE = 'APP'";
            }
            ArrayList applicationList = new ArrayList();
            ArrayList applicationListWithAppNum = new ArrayList();
            XmlNodeList appList = xmlDoc.SelectNodes(@"descendant::WORKPRODUCT[" + selector + @"]/COMPONENT/OPTION");
            // return null if no options exist
            if (appList.Count == 0)
            {
                return null;
            }
            foreach(XmlNode appNode in appList)
            {
                string appNum = appNode.SelectSingleNode("APPNUMBER").InnerText;
                // Each call reloads the database, once for every option.
                if (isAllowed(Int32.Parse(appNum)))
                {
                    string menu;
                    string menuName;
                    string target;
                    try {
                        menu = appNode.SelectSingleNode("MENUENTRY/MENU").InnerText;
                    } catch (NullReferenceException) {
                        menu = "Unknown";
                    }
                    try {
                        menuName = appNode.SelectSingleNode("MENUENTRY/MENUNAME").InnerText;
                    } catch (NullReferenceException) {
                        menuName = "Unknown";
                    }
                    try {
                        target = appNode.SelectSingleNode("MENUENTRY/TARGET").InnerText;
                    } catch (NullReferenceException) {
                        target = "Unknown";
                    }
                    AppListEntry appEntry = new AppListEntry(menu, menuName, target);
                    AppListEntryWithAppNum awn = new AppListEntryWithAppNum();
                    awn.appEntry = appEntry;
                    awn.appNumber = Int32.Parse(appNum);
                    // Only add unique entries
                    if (!applicationList.Contains(awn.appEntry))
                    {
                        applicationList.Add(awn.appEntry);
                        applicationListWithAppNum.Add(awn);
                    }
                }
            }
            if (applicationListWithAppNum.Count == 0)
            {
                return null;
            }
            // sort the list
            applicationListWithAppNum.Sort();
            AppListEntry[] apps = new AppListEntry[applicationListWithAppNum.Count];
            int i = 0;
            foreach(AppListEntryWithAppNum awn in applicationListWithAppNum)
            {
                apps[i++] = awn.appEntry;
            }
            return apps;
        }
        catch (Exception exc)
        {
            Console.WriteLine("Exception caught here" + exc.ToString());
        }
        return null;
    }

    public static bool isAllowed(int appNumber)
    {
        // Check to see if a application is allowed to run
        try {
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            // SelectNodes returns an empty list rather than null when nothing matches. An
            // application with no required features then passes, because zero matches equals a
            // count of zero.
            XmlNodeList nodeList = xmlDoc.SelectNodes(@"descendant::OPTION[APPNUMBER=""" + appNumber + @"""]/RQDFEATURE");
            if (nodeList == null)
            {
                return true;
            }
            return verifyRequiredFeatures(nodeList);
        }
        catch (Exception exc) {
            Console.WriteLine("Exception caught here" + exc.ToString());
        }
        return false;
    }

    public static bool isInstallAllowed(string pathToSRM)
    {
        try {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
        	xmlDoc.Load(pathToSRM);
            XmlNodeList nodeList = xmlDoc.SelectNodes("descendant::RQDFEATURE");
            if (nodeList == null)
            {
                return true;
            }
            return verifyRequiredFeatures(nodeList);
        }
        catch (Exception exc) {
            Console.WriteLine("Exception caught here" + exc.ToString());
        }
        return false;
    }

    /// <summary>
    /// The sign is reversed from the usual order. "1" means version2 is newer and "-1" means
    /// version1 is newer. Only the shared leading numbers are compared, so "1.2" and "1.2.5" give
    /// "0". "1.10" against "1.9" gives "-1", because each part is compared as a number.
    /// </summary>
    private static string compareVersions(string version1, string version2)
    {
        MatchCollection v1 = Regex.Matches(version1, @"(\d+)");
        MatchCollection v2 = Regex.Matches(version2, @"(\d+)");
        for(int i=0; i<Math.Min(v1.Count, v2.Count); i++)
        {
            if (Int32.Parse(v1[i].Value) > Int32.Parse(v2[i].Value))
            {
                return "-1";
            }
            else if (Int32.Parse(v1[i].Value) < Int32.Parse(v2[i].Value))
            {
                return "1";
            }
        }
        return "0";
    }
    
    /// <summary>
    /// Returns true only when every node in nodeList counts as a match. Any exception gives false,
    /// for example a missing FROM or COMPARATOR element, a non-numeric value, or an unknown
    /// comparator.
    /// </summary>
    private static bool verifyRequiredFeatures(XmlNodeList nodeList)
    {
        try {
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            int matches = 0;
            foreach (XmlNode node in nodeList) {
                string fromString = node.SelectSingleNode("FROM").InnerText;
                string comparatorString = node.SelectSingleNode("COMPARATOR").InnerText;
                if (comparatorString.Equals("EXISTS"))
                {
                    // EXISTS matches when any NAME element anywhere in the database equals FROM,
                    // not only a work product's NAME.
                    XmlNodeList workProductNodeList = xmlDoc.SelectNodes(@"descendant::NAME");
                    foreach(XmlNode wpNode in workProductNodeList)
                    {
                        if (fromString.Equals(wpNode.InnerText))
                        {
                            matches++;
                            break;
                        }
                    }
                    continue;
                }
                string featureName = node.SelectSingleNode("FEATURENAME").InnerText; 
                string featureValue = node.SelectSingleNode("FEATUREVALUE").InnerText; 
                string curVal = string.Empty;
                if (featureName.Equals("VERSION"))
                {
                        // The version check becomes "curVal >= 0" under ATLEAST. With "1" meaning
                        // installed is newer, a required "2.0" against an installed "2.1" gives 1
                        // >= 0, which is a match. A work product that is not installed leaves curVal empty.
                        string installedVersion = getVersion(fromString);
                        if (!installedVersion.Equals(string.Empty))
                        {
                            curVal = compareVersions(featureValue, installedVersion);
                        }
                        featureValue = "0";
                }
				else if (featureName.Equals("ENABLEDOPTIONS"))
				{
					// If this work product has no ENABLEDOPTIONS feature, the requirement counts
					// as met whatever the comparator.
					XmlNode options = xmlDoc.SelectSingleNode(@"/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=""Performance DPO Firmware""]/FEATURES/ENABLEDOPTIONS");
					if (options == null)
					{
						matches++;
						continue;
					}
					else
					{
						curVal = getFeature(fromString, featureName);
					}
				}
                else
                {
                    curVal = getFeature(fromString, featureName);
                }
                // An empty current value means the feature or version was not found. Only
                // DOESNOTHAVE and NOTEQUAL count that as a match.
                if (!curVal.Equals(string.Empty)) {
                    if (comparatorString.Equals("ATLEAST")) {
                        if (Int32.Parse(curVal) >= Int32.Parse(featureValue)) {
                            matches++;
                        }
                    }
                    else if (comparatorString.Equals("ATMOST")) {
                        if (Int32.Parse(curVal) <= Int32.Parse(featureValue)) {
                            matches++;
                        }
                    }
                    else if (comparatorString.Equals("EQUAL")) {
                        if (Int32.Parse(curVal) == Int32.Parse(featureValue)) {
                            matches++;
                        }
                    }
                    else if (comparatorString.Equals("NOTEQUAL")) {
                        if (Int32.Parse(curVal) != Int32.Parse(featureValue)) {
                            matches++;
                        }
                    }
                    else if (comparatorString.Equals("LESSTHAN")) {
                        if (Int32.Parse(curVal) < Int32.Parse(featureValue)) {
                            matches++;
                        }
                    }
                    else if (comparatorString.Equals("GREATERTHAN")) {
                        if (Int32.Parse(curVal) > Int32.Parse(featureValue)) {
                            matches++;
                        }
                    }
                    else if (comparatorString.Equals("DOESNOTHAVE")) {
						// DOESNOTHAVE and HAS compare as substrings, so a value of "1" is found
						// inside "10".
						if (curVal.IndexOf(featureValue) == -1) {
                            matches++;
                        }
                    }
					else if (comparatorString.Equals("HAS")) {
						// check for the word 'has'
						// first, look for 'nL' pattern
						string pattern = @"(\d+)(\w+)L";
    					Match match_target = Regex.Match(featureValue, pattern);
    					Match match_cur = Regex.Match(curVal, pattern);
						// if we re both using the pattern, just verify our values against that one
						if (match_target.Success && match_cur.Success)
						{
							string target_string = Regex.Replace(match_target.ToString(), pattern, "$1");
							string current_string = Regex.Replace(match_cur.ToString(), pattern, "$1");
							if (Int32.Parse(current_string) >= Int32.Parse(target_string)) {
								matches++;
							}
						}
						// otherwise, look for contains
                        else if (curVal.IndexOf(featureValue) != -1) {
                            matches++;
                        }
					}
                    else {
                        // This throw is caught below, so an unknown comparator fails the whole
                        // check.
                        throw new Exception("Bad comparator");
                    }
                }
                // If not found and the comparator is DOESNOTHAVE, it will count as a match
                // If not found and the comparator is NOTEQUAL, it will count as a match
                else if (comparatorString.Equals("DOESNOTHAVE") || comparatorString.Equals("NOTEQUAL")) {
                    matches++;
                }
            }
            if (matches == nodeList.Count) {
                return true;
            }
        }
        catch (Exception exc)
        {
            Console.WriteLine("Exception caught here" + exc.ToString());
        }
        return false;
    }

    public static void removeWorkProduct(string workproductName)
    {
           try
        {
            removeElement(@"/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=""" + 
                workproductName + @"""]");
        }
        catch
        {
        }
    }

    public static bool removeElement(string key)
    {
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            XmlNodeList nodeList = xmlDoc.SelectNodes(key);
			// The file is saved, with a backup, once for each removed node. Backups made in the
			// same minute overwrite each other.
			foreach (XmlNode node in nodeList) {
				if (node != null) {
					XmlNode parent = node.ParentNode;
					parent.RemoveChild(node);
					saveDoc(xmlDoc, true);
				}
			}
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool replaceElement(string key, XmlNode newNode)
    {
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            loadDoc(xmlDoc);
            // Get the element from the xml config file
            XmlNode oldNode = xmlDoc.SelectSingleNode(key);
            if (oldNode == null) {
                // split out the element name;
                int nameStart = key.LastIndexOf("/") + 1;
                int nameLength = (key.LastIndexOf("[") < nameStart ? key.Length : key.LastIndexOf("[")) - nameStart;
                string elementName = key.Substring(nameStart, nameLength);
                // create parent if it doesnt exist
                XmlElement newElement = xmlDoc.CreateElement(elementName);
                // The new element is always appended to the root, whatever parent the key names.
                oldNode = xmlDoc.DocumentElement.AppendChild(newElement);
            }
            oldNode.InnerXml = newNode.InnerXml;
            saveDoc(xmlDoc, true);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void saveDoc(XmlDocument doc, bool createBackup)
    {
        // Writing is skipped when the configured file is "web.config". A failed write of the
        // database throws to the caller; a failed backup is ignored.
        if (_cfgFile.Equals("web.config"))
        {
            return;
        }
		// save the file to a format that can be read on windows
		XmlTextWriter tw = new XmlTextWriter(_cfgFile, null);
		try
		{
			tw.Formatting = Formatting.Indented;
			doc.WriteTo(tw);
			tw.Flush();
		}
		finally
		{
			tw.Close();
		}
        try
        {
			if (createBackup) {
				if (!Directory.Exists(_cfgFileBackupDir))
				{
					Directory.CreateDirectory(_cfgFileBackupDir);
					// Hide the backup directory
					File.SetAttributes(_cfgFileBackupDir, FileAttributes.Hidden);
				}
				// save a backup
	            XmlTextWriter tw2 = new XmlTextWriter(_cfgFileBackupDir + @"ISD.xml." + DateTime.Now.ToString("yyyy-MM-dd.HH.mm"), null);
				try
				{
					tw2.Formatting = Formatting.Indented;
					doc.WriteTo(tw2);
					tw2.Flush();
				}
				finally
				{
					tw2.Close();
				}
			}
        }
        catch
        {
        }
    }

    private static void loadDoc(XmlDocument doc)
    {
		// A null resolver stops external DTDs and entities from being fetched while loading.
		doc.XmlResolver = null;
		doc.Load(_cfgFile);
    }

	public static string GetValue(string key)
	{
		return Convert.ToString(GetValue(key, typeof(string)));
	}

	/// <summary>
	/// Load errors propagate from this method, because loadDoc runs outside the try. Conversion
	/// errors return an empty string, not a value of the requested type.
	/// </summary>
	private static object GetValue(string key, Type sType)
	{
		XmlDocument xmlDoc = new XmlDocument();
		object returnValue = string.Empty;
		loadDoc(xmlDoc);
		try
		{
			XmlNode node = xmlDoc.SelectSingleNode(key);
			if (node != null)
			{
				returnValue = node.InnerText;
			}
			if (sType == typeof(string)) {
				return Convert.ToString(returnValue);
			}
			if (sType == typeof(bool))
			{
				// Only the exact strings "True" and "False" convert. Anything else gives false.
				if (returnValue.Equals("True") || returnValue.Equals("False"))
				{
	              		return Convert.ToBoolean(returnValue);
				}
				else {
					return false;
				}
			}
			if (sType == typeof(int))
			{
   	         	return Convert.ToInt32(returnValue);
			}
			if (sType == typeof(double))
			{
       	     	return Convert.ToDouble(returnValue);
			}
			if (sType == typeof(DateTime))
			{
				return Convert.ToDateTime(returnValue);
			}
			// If someone asks for an object we don't currently
			// support, return a string.
            return Convert.ToString(returnValue);
		}
		catch
		{
		}
		return string.Empty;
	}
}
