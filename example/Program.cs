using System;
using System.IO;
using Microsoft.Win32;

// ZenraRix example: lists a database's options and applications, and checks a package
// mono ZenraRixExample.exe <path to ISD.xml> [<path to package file>]

class Program
{
    static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: ZenraRixExample <path to ISD.xml> [<path to package file>]");
            return;
        }
        // What an installer does: record where the database is
        RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zalrotor\");
        key.SetValue("InstalledSoftwareDatabase", Path.GetFullPath(args[0]));
        key.Close();

        // Find the database; it is created on first use
        ZenraRix.cfgFile = ZenraRix.getISWDPath();

        // Return option list
        Console.WriteLine("Options:");
        string[] options = ZenraRix.getOptionList();
        if (options != null)
        {
            foreach (string option in options)
            {
                Console.WriteLine("  " + option);
            }
        }

        // Return list of applications that are allowed to run
        Console.WriteLine("Applications:");
        AppListEntry[] apps = ZenraRix.getApplicationList();
        if (apps != null)
        {
            foreach (AppListEntry app in apps)
            {
                Console.WriteLine("  " + app.menu + " > " + app.menuName + ": " + app.target);
            }
        }

        // May the package install? 1 or 0
        if (args.Length > 1)
        {
            Console.WriteLine("Install allowed: " + new ZenraRixStaticWrapper().isInstallAllowed(args[1]));
        }
    }
}
