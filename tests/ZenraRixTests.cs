/*
 * Exercises the ZenraRix static calls, their instance wrapper and AnyConfig against a database
 * written fresh for each test. The constructor makes a GUID-named folder, makes it the working
 * folder, writes Database there as ISD.xml and points ZenraRix.cfgFile at it, so tests that edit
 * or delete data all start from the same content. Helpers build package files from RQDFEATURE
 * fragments, parse loose XML nodes, hold files open read-only so that saves fail, and check the
 * timestamped backup that a save leaves in the working folder. Dispose restores the earlier
 * working folder and deletes the test folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;

// ZenraRix.cfgFile, the registry and the working folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit creates a new instance for each test, so the constructor and Dispose run around every test
/// and each test gets its own dir.
/// </summary>
public class ZenraRixTests : IDisposable
{
    /// <summary>
    /// Scope (TYPE APP) has VERSION 2.1, MEMORY 10 and RECORDLENGTH 10ML; Tools (TYPE CWAPP) has no
    /// FEATURES element. Scope's options cover the cases the tests use: JIT needs MEMORY at least
    /// 8, PWR needs at least 16, SR has no MENUNAME and no requirement, and JIT2 repeats JIT's menu
    /// entry.
    /// </summary>
    const string Database = @"<ZalrotorInstalledSoftwareDatabase>
  <WORKPRODUCT><NAME>Scope</NAME><TYPE>APP</TYPE><VERSION>2.1</VERSION>
    <FEATURES><MEMORY>10</MEMORY><RECORDLENGTH>10ML</RECORDLENGTH></FEATURES>
    <COMPONENT><NAME>Core</NAME><VERSION>1.4</VERSION>
      <OPTION><APPNUMBER>20</APPNUMBER><NOMENCLATURE>JIT</NOMENCLATURE><NAME>Jitter</NAME>
        <MENUENTRY><MENU>Analyze</MENU><MENUNAME>Jitter</MENUNAME><TARGET>jit.exe</TARGET></MENUENTRY>
        <RQDFEATURE><FROM>Scope</FROM><FEATURENAME>MEMORY</FEATURENAME><FEATUREVALUE>8</FEATUREVALUE><COMPARATOR>ATLEAST</COMPARATOR></RQDFEATURE></OPTION>
      <OPTION><APPNUMBER>10</APPNUMBER><NOMENCLATURE>SR</NOMENCLATURE><NAME>Serial</NAME>
        <MENUENTRY><MENU>Analyze</MENU><TARGET>sr.exe</TARGET></MENUENTRY></OPTION>
      <OPTION><APPNUMBER>30</APPNUMBER><NOMENCLATURE>PWR</NOMENCLATURE><NAME>Power</NAME>
        <MENUENTRY><MENU>Analyze</MENU><MENUNAME>Power</MENUNAME><TARGET>pwr.exe</TARGET></MENUENTRY>
        <RQDFEATURE><FROM>Scope</FROM><FEATURENAME>MEMORY</FEATURENAME><FEATUREVALUE>16</FEATUREVALUE><COMPARATOR>ATLEAST</COMPARATOR></RQDFEATURE></OPTION>
      <OPTION><APPNUMBER>5</APPNUMBER><NOMENCLATURE>JIT2</NOMENCLATURE><NAME>Jitter</NAME>
        <MENUENTRY><MENU>Analyze</MENU><MENUNAME>Jitter</MENUNAME><TARGET>jit.exe</TARGET></MENUENTRY></OPTION>
    </COMPONENT></WORKPRODUCT>
  <WORKPRODUCT><NAME>Tools</NAME><TYPE>CWAPP</TYPE><VERSION>1.0</VERSION>
    <COMPONENT><NAME>Kit</NAME><VERSION>3</VERSION>
      <OPTION><APPNUMBER>40</APPNUMBER><NOMENCLATURE>KIT</NOMENCLATURE><NAME>Kit</NAME>
        <MENUENTRY><MENU>Tools</MENU><MENUNAME>Kit</MENUNAME><TARGET>kit.exe</TARGET></MENUENTRY></OPTION>
    </COMPONENT></WORKPRODUCT>
</ZalrotorInstalledSoftwareDatabase>";

    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the working folder from
    /// before the change.
    /// </summary>
    readonly string home = Environment.CurrentDirectory;

    public ZenraRixTests()
    {
        Directory.CreateDirectory(dir);
        // Under Mono the fixed backup folder C:\Zalrotor\xml.bak\ is a name in the working folder.
        Environment.CurrentDirectory = dir;
        // Tests that reassign cfgFile affect only their own run, because the next instance's
        // constructor sets it again.
        ZenraRix.cfgFile = Write("ISD.xml", Database);
    }

    public void Dispose()
    {
        // Restored first, so the process is no longer inside the folder that is deleted next.
        Environment.CurrentDirectory = home;
        // The recursive delete also removes backups, package files and any registry folder the
        // tests created.
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Writes into the test folder, overwriting any earlier file of that name, and returns the full
    /// path; Installs reuses package.srm this way.
    /// </summary>
    string Write(string name, string xml)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, xml);
        return path;
    }

    /// <summary>
    /// Builds one requirement in the shape Database uses: Rqd("Scope", "MEMORY", "8", "ATLEAST")
    /// gives FROM Scope, FEATURENAME MEMORY, FEATUREVALUE 8, COMPARATOR ATLEAST.
    /// </summary>
    static string Rqd(string from, string name, string value, string comparator)
    {
        return "<RQDFEATURE><FROM>" + from + "</FROM><FEATURENAME>" + name + "</FEATURENAME><FEATUREVALUE>" + value +
            "</FEATUREVALUE><COMPARATOR>" + comparator + "</COMPARATOR></RQDFEATURE>";
    }

    bool Installs(params string[] rqds)
    {
        // With no fragments the SRM root is empty, which the wrapper test expects to be allowed.
        return ZenraRix.isInstallAllowed(Write("package.srm", "<SRM>" + string.Concat(rqds) + "</SRM>"));
    }

    static XmlNode Node(string xml)
    {
        // The node is parsed in a document of its own, so replaceElement receives a node that
        // belongs to another document.
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    // While the stream is open, the file can be read but not written (Mono empties it).
    static FileStream Lock(string path)
    {
        // FileShare.Read lets the library still load the file while its save is refused, so the
        // call under test must return false.
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    // The newest backup must hold what was saved.
    void AssertBackedUp()
    {
        // Backup names contain backslashes, so they are plain files in dir whose names begin with
        // the Windows path. The stamp puts the year first and uses fixed widths, so Max, the
        // largest name as text, is the newest one. If there are no backups, Max returns null and
        // the next check fails.
        string backup = Directory.GetFiles(dir).Select(Path.GetFileName).Where(f => f.StartsWith(@"C:\Zalrotor\xml.bak\ISD.xml.")).Max();
        // The name must end in four digits, two dash-joined two-digit groups, then two dot-joined
        // two-digit groups.
        Assert.Matches(@"ISD\.xml\.\d{4}-\d\d-\d\d\.\d\d\.\d\d$", backup);
        // The backup must hold the same text as the database as it was saved.
        Assert.Equal(File.ReadAllText(ZenraRix.cfgFile), File.ReadAllText(Path.Combine(dir, backup)));
    }

    [Fact]
    public void GetISWDPathCreatesTheDatabaseOnFirstUse()
    {
        // Under Mono this variable moves registry storage into dir, so the keys written here are
        // deleted with it.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
        string folder = Path.Combine(dir, "new");
        string path = Path.Combine(folder, "ISD.xml");
        // The same name as the library's, so that both share Mono's registry handle.
        RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zalrotor\");
        // Neither the database nor its folder exists yet.
        key.SetValue("InstalledSoftwareDatabase", path);

        // The first call must return the registered path and create the folder, the stylesheet and
        // an empty database.
        Assert.Equal(path, ZenraRix.getISWDPath());
        // The path uses backslashes as the library writes it, so the same name is read on Windows
        // and under Mono.
        string xsl = folder + @"\stylesheets\BeltaraISD.xsl";
        Assert.Equal(new StreamReader(typeof(ZenraRix).Assembly.GetManifestResourceStream("ZenraRix.BeltaraISD.xsl")).ReadToEnd(),
            File.ReadAllText(xsl));
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        // The new database must point to the stylesheet by a relative path and have an empty root.
        Assert.Equal("type='text/xsl' href='stylesheets\\BeltaraISD.xsl'", doc.SelectSingleNode("processing-instruction('xml-stylesheet')").Value);
        Assert.Equal("ZalrotorInstalledSoftwareDatabase", doc.DocumentElement.Name);
        Assert.False(doc.DocumentElement.HasChildNodes);

        // On the second call, made through the wrapper, both files already exist and must be left
        // untouched.
        File.WriteAllText(xsl, "kept");
        File.WriteAllText(path, "kept");
        Assert.Equal(path, new ZenraRixStaticWrapper().getISWDPath());
        Assert.Equal("kept", File.ReadAllText(xsl));
        Assert.Equal("kept", File.ReadAllText(path));

        // Without the value the default is written; without the key it comes back and is created.
        Environment.CurrentDirectory = folder;
        // With only the value gone, the default path must be returned and written back into the
        // key.
        key.DeleteValue("InstalledSoftwareDatabase");
        Assert.Equal(@"C:\Zalrotor\ISD.xml", ZenraRix.getISWDPath());
        Assert.Equal(@"C:\Zalrotor\ISD.xml", key.GetValue("InstalledSoftwareDatabase"));
        // With the whole key gone, the default must still be returned and the key created again.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Zalrotor\");
        // In dir nothing exists yet at the default name, so the next call must create the database
        // there.
        Environment.CurrentDirectory = dir;
        Assert.Equal(@"C:\Zalrotor\ISD.xml", ZenraRix.getISWDPath());
        Assert.True(File.Exists(@"C:\Zalrotor\ISD.xml"));
    }

    [Fact]
    public void GetVersionReadsWorkProductAndComponent()
    {
        Assert.Equal("2.1", ZenraRix.getVersion("Scope"));
        Assert.Equal("1.4", ZenraRix.getVersion("Scope", "Core"));
        // A missing work product or component gives an empty string, not null.
        Assert.Equal("", ZenraRix.getVersion("Missing"));
        Assert.Equal("", ZenraRix.getVersion("Scope", "Missing"));
    }

    [Fact]
    public void SetFeatureUpdatesOrCreatesTheFeature()
    {
        Assert.Equal("10", ZenraRix.getFeature("Scope", "MEMORY"));
        Assert.True(ZenraRix.setFeature("Scope", "MEMORY", "12"));
        // Tools has no FEATURES element, yet the call must succeed and add SLOTS.
        Assert.True(ZenraRix.setFeature("Tools", "SLOTS", "4"));
        Assert.False(ZenraRix.setFeature("Missing", "SLOTS", "4"));
        Assert.Equal("12", ZenraRix.getFeature("Scope", "MEMORY"));
        Assert.Equal("4", ZenraRix.getFeature("Tools", "SLOTS"));
        // SLOTS was added under Tools only.
        Assert.Equal("", ZenraRix.getFeature("Scope", "SLOTS"));
        using (Lock(ZenraRix.cfgFile))
        {
            // With the file locked the save fails, so setFeature must report false.
            Assert.False(ZenraRix.setFeature("Scope", "MEMORY", "14"));
        }
    }

    [Fact]
    public void GetOptionListListsEveryOptionSorted()
    {
        // Entries read APPNUMBER, NOMENCLATURE, then NAME after a colon, and are sorted as text,
        // not as numbers: "5 JIT2" comes after "40 KIT" because "5" sorts after "4".
        Assert.Equal(new[] { "10 SR: Serial", "20 JIT: Jitter", "30 PWR: Power", "40 KIT: Kit", "5 JIT2: Jitter" }, ZenraRix.getOptionList());
        ZenraRix.cfgFile = Write("empty.xml", "<ZalrotorInstalledSoftwareDatabase/>");
        // A database with no options gives null, not an empty array.
        Assert.Null(ZenraRix.getOptionList());
    }

    [Fact]
    public void GetApplicationListListsTheAllowedMenuEntries()
    {
        // SR's missing MENUNAME shows as Unknown. JIT and JIT2 share menu, name and target, yet
        // only one Jitter entry is expected. PWR is left out because MEMORY 10 fails its ATLEAST
        // 16, and Tools' entry is not in the default list.
        Assert.Equal(new[] { new AppListEntry("Analyze", "Unknown", "sr.exe"), new AppListEntry("Analyze", "Jitter", "jit.exe") },
            ZenraRix.getApplicationList());
        // Passing true lists only the entry of the CWAPP work product.
        Assert.Equal(new[] { new AppListEntry("Tools", "Kit", "kit.exe") }, ZenraRix.getApplicationList(true));
        ZenraRix.cfgFile = Write("empty.xml", "<ZalrotorInstalledSoftwareDatabase/>");
        Assert.Null(ZenraRix.getApplicationList());
    }

    [Fact]
    public void IsAllowedChecksTheOptionsRequiredFeatures()
    {
        // JIT needs MEMORY at least 8 and 10 passes; PWR needs 16 and fails; SR has no
        // requirement.
        Assert.True(ZenraRix.isAllowed(20));
        Assert.False(ZenraRix.isAllowed(30));
        Assert.True(ZenraRix.isAllowed(10));
    }

    /// <summary>
    /// Each row checks one requirement against Scope's VERSION 2.1, MEMORY 10 and RECORDLENGTH
    /// 10ML. The feature stands on the left: MEMORY 10 LESSTHAN 11 is true. EXISTS checks only that
    /// the work product exists. VERSION compares as dotted numbers, so 2.1 is below 2.10. HAS on
    /// RECORDLENGTH passes for 4ML and ML but not for 16ML. A missing feature meets only
    /// DOESNOTHAVE and NOTEQUAL, and an unknown comparator fails.
    /// </summary>
    [Theory]
    [InlineData("Tools", "", "", "EXISTS", true)]
    [InlineData("Other", "", "", "EXISTS", false)]
    [InlineData("Scope", "VERSION", "2.0", "ATLEAST", true)]
    [InlineData("Scope", "VERSION", "2.10", "ATLEAST", false)]
    [InlineData("Missing", "VERSION", "1.0", "ATLEAST", false)]
    [InlineData("Scope", "ENABLEDOPTIONS", "SR9", "HAS", true)]
    [InlineData("Scope", "MEMORY", "10", "ATLEAST", true)]
    [InlineData("Scope", "MEMORY", "11", "ATLEAST", false)]
    [InlineData("Scope", "MEMORY", "10", "ATMOST", true)]
    [InlineData("Scope", "MEMORY", "9", "ATMOST", false)]
    [InlineData("Scope", "MEMORY", "10", "EQUAL", true)]
    [InlineData("Scope", "MEMORY", "10", "NOTEQUAL", false)]
    [InlineData("Scope", "MEMORY", "11", "LESSTHAN", true)]
    [InlineData("Scope", "MEMORY", "10", "LESSTHAN", false)]
    [InlineData("Scope", "MEMORY", "9", "GREATERTHAN", true)]
    [InlineData("Scope", "MEMORY", "10", "GREATERTHAN", false)]
    [InlineData("Scope", "RECORDLENGTH", "1", "DOESNOTHAVE", false)]
    [InlineData("Scope", "RECORDLENGTH", "4ML", "HAS", true)]
    [InlineData("Scope", "RECORDLENGTH", "16ML", "HAS", false)]
    [InlineData("Scope", "RECORDLENGTH", "ML", "HAS", true)]
    [InlineData("Scope", "MISSING", "1", "DOESNOTHAVE", true)]
    [InlineData("Scope", "MISSING", "1", "NOTEQUAL", true)]
    [InlineData("Scope", "MISSING", "1", "ATMOST", false)]
    [InlineData("Scope", "MEMORY", "10", "ABOUT", false)]
    public void RequiredFeatureRules(string from, string name, string value, string comparator, bool expected)
    {
        Assert.Equal(expected, Installs(Rqd(from, name, value, comparator)));
    }

    [Fact]
    public void IsInstallAllowedNeedsEveryRequiredFeature()
    {
        // Every requirement must hold: one failing MEMORY 16 row blocks the install even beside a
        // passing one.
        Assert.True(Installs(Rqd("Scope", "MEMORY", "8", "ATLEAST"), Rqd("Scope", "VERSION", "2.0", "ATLEAST")));
        Assert.False(Installs(Rqd("Scope", "MEMORY", "8", "ATLEAST"), Rqd("Scope", "MEMORY", "16", "ATLEAST")));
        // A package file that does not exist is refused and throws nothing.
        Assert.False(ZenraRix.isInstallAllowed(Path.Combine(dir, "missing.srm")));
    }

    [Fact]
    public void RemoveSavesTheDatabaseAndABackup()
    {
        ZenraRix.removeWorkProduct("Tools");
        Assert.Equal("", ZenraRix.getVersion("Tools"));
        // Removes PWR, option 30, by XPath.
        Assert.True(ZenraRix.removeElement("//OPTION[APPNUMBER='30']"));
        Assert.Equal(new[] { "10 SR: Serial", "20 JIT: Jitter", "5 JIT2: Jitter" }, ZenraRix.getOptionList());
        // The newest backup must already show both removals.
        AssertBackedUp();
        using (Lock(ZenraRix.cfgFile))
        {
            Assert.False(ZenraRix.removeElement("//OPTION[APPNUMBER='20']"));
        }
    }

    [Fact]
    public void ReplaceElementReplacesChildrenOrAppendsUnderTheRoot()
    {
        // A matching node is replaced, so Tools becomes Probe.
        Assert.True(ZenraRix.replaceElement("/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=\"Tools\"]",
            Node("<WORKPRODUCT><NAME>Probe</NAME><VERSION>7</VERSION></WORKPRODUCT>")));
        Assert.Equal("", ZenraRix.getVersion("Tools"));
        Assert.Equal("7", ZenraRix.getVersion("Probe"));
        // The path matches nothing, so the node is expected to be appended under the root,
        // ignoring the COMPONENT step, and then be read as a work product.
        Assert.True(ZenraRix.replaceElement("/ZalrotorInstalledSoftwareDatabase/COMPONENT/WORKPRODUCT[NAME=\"New\"]",
            Node("<WORKPRODUCT><NAME>New</NAME><VERSION>1</VERSION></WORKPRODUCT>")));
        Assert.Equal("1", ZenraRix.getVersion("New"));
        AssertBackedUp();
    }

    [Fact]
    public void PlainReadsSelectByXPath()
    {
        Assert.Equal("1.4", ZenraRix.getField("//COMPONENT[NAME='Core']/VERSION"));
        Assert.Equal("", ZenraRix.getField("//MISSING"));
        Assert.Equal("Tools", ZenraRix.getNode("//WORKPRODUCT[TYPE='CWAPP']/NAME").InnerText);
        Assert.Null(ZenraRix.getNode("//MISSING"));
        Assert.Equal("2.1", ZenraRix.GetValue("//WORKPRODUCT[NAME='Scope']/VERSION"));
        // getField must still answer empty for a missing file, while GetValue lets the IOException
        // through.
        ZenraRix.cfgFile = Path.Combine(dir, "missing.xml");
        Assert.Equal("", ZenraRix.getField("//VERSION"));
        Assert.ThrowsAny<IOException>(() => ZenraRix.GetValue("//VERSION"));
    }

    [Fact]
    public void ConvertStringToVerNumberJoinsFirstWordAndLastNumber()
    {
        // "Version" and the last number 2 are joined by a dot, and "(beta)" is dropped. One word,
        // two words, or a plain last word come back unchanged, and null stays null.
        Assert.Equal("Version.2", ZenraRix.ConvertStringToVerNumber("Version 1 2 (beta)"));
        Assert.Equal("Version", ZenraRix.ConvertStringToVerNumber("Version"));
        Assert.Equal("Version 1", ZenraRix.ConvertStringToVerNumber("Version 1"));
        Assert.Equal("Version 1 beta", ZenraRix.ConvertStringToVerNumber("Version 1 beta"));
        Assert.Null(ZenraRix.ConvertStringToVerNumber(null));
    }

    [Fact]
    public void WrapperAnswersLikeTheStaticCalls()
    {
        ZenraRixStaticWrapper wrapper = new ZenraRixStaticWrapper();
        // The wrapper turns the boolean answers into 1 and 0.
        Assert.Equal(1, wrapper.isAllowed(20));
        Assert.Equal(0, wrapper.isAllowed(30));
        Assert.Equal(1, wrapper.isInstallAllowed(Write("package.srm", "<SRM/>")));
        Assert.Equal(0, wrapper.isInstallAllowed(Path.Combine(dir, "missing.srm")));
        Assert.Equal("2.1", wrapper.getVersion("Scope"));
        Assert.Equal("1.4", wrapper.getVersion("Scope", "Core"));
        Assert.Equal("10", wrapper.getFeature("Scope", "MEMORY"));
    }

    [Fact]
    public void AnyConfigReadsConvertsAndEditsASettingsFile()
    {
        // AnyConfig has its own cfgFile, separate from ZenraRix's static one.
        AnyConfig config = new AnyConfig();
        config.cfgFile = Write("app.config", "<configuration><Name>Probe</Name><Count>3</Count><Ratio>0.5</Ratio>" +
            "<On>True</On><Lower>true</Lower><When>2026-12-14</When></configuration>");
        Assert.Equal("Probe", config.GetValue("/configuration/Name"));
        Assert.Equal(3, config.GetValue("/configuration/Count", typeof(int)));
        Assert.Equal(0.5, config.GetValue("/configuration/Ratio", typeof(double)));
        Assert.Equal(true, config.GetValue("/configuration/On", typeof(bool)));
        // Both "True" and "true" must read as true.
        Assert.Equal(true, config.GetValue("/configuration/Lower", typeof(bool)));
        Assert.Equal(new DateTime(2026, 12, 14), config.GetValue("/configuration/When", typeof(DateTime)));
        // Text that does not convert to int gives 0 instead of an exception.
        Assert.Equal(0, config.GetValue("/configuration/Name", typeof(int)));
        Assert.Equal("3", config.GetNode("/configuration/Count").InnerText);

        Assert.True(config.replaceElement("/configuration/Name", Node("<Name>Other</Name>")));
        // No Mode exists, so one is appended despite the [1] predicate.
        Assert.True(config.replaceElement("/configuration/Mode[1]", Node("<Mode>fast</Mode>")));
        Assert.True(config.replaceElement("/configuration/Level", Node("<Level>1</Level>")));
        // The new add element has no key attribute, yet the second call must find and replace it:
        // reading by that predicate gives 81, and only one add is left.
        Assert.True(config.replaceElement("/configuration/add[@key='Port']", Node("<add>80</add>")));
        Assert.True(config.replaceElement("/configuration/add[@key='Port']", Node("<add>81</add>")));
        Assert.Equal("81", config.GetValue("/configuration/add[@key='Port']"));
        Assert.Equal(1, config.GetNode("/configuration").SelectNodes("add").Count);
        Assert.True(config.removeElement("/configuration/Count"));
        Assert.Equal("Other", config.GetValue("/configuration/Name"));
        Assert.Equal("fast", config.GetValue("/configuration/Mode"));
        Assert.Null(config.GetNode("/configuration/Count"));
        using (Lock(config.cfgFile))
        {
            Assert.False(config.removeElement("/configuration/Mode"));
        }

        // The relative name puts web.config in the working folder, which is dir.
        File.WriteAllText("web.config", "<configuration><Name>Probe</Name></configuration>");
        config.cfgFile = "web.config";
        // removeElement must report true, yet Name must still be there afterwards, so this file is
        // expected to stay unchanged.
        Assert.True(config.removeElement("/configuration/Name"));
        Assert.Equal("Probe", config.GetValue("/configuration/Name"));
    }
}
