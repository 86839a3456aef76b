/// <summary>
/// Exposes the ZenraRix static queries as instance methods, passing results through unchanged
/// except that both permission checks turn the bool into 1 for true and 0 for false.
/// </summary>
public class ZenraRixStaticWrapper
{
    public string getISWDPath()
    {
        return ZenraRix.getISWDPath();
    }

    public int isAllowed(int appNum)
    {
        if (true == ZenraRix.isAllowed(appNum))
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }
    public string getVersion(string workproductName)
    {
        return ZenraRix.getVersion(workproductName);
    }

    public string getVersion(string workproductName, string componentName)
    {
        return ZenraRix.getVersion(workproductName, componentName);
    }

    public string getFeature(string workproductName, string featureName)
    {
        return ZenraRix.getFeature(workproductName, featureName);
    }

    /// <summary>
    /// The given file is loaded in place of the database for its required features, and a file that
    /// fails to load gives 0.
    /// </summary>
    public int isInstallAllowed(string pathToSRM)
    {
        if (true == ZenraRix.isInstallAllowed(pathToSRM)) {
            return 1;
        }
        else {
            return 0;
        }
    }
}
