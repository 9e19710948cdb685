/*
 * Acts as both installer and client in one run. It turns two to five command-line words into a
 * module, a configuration-management mode, an optional repository path and an optional user or
 * group name. It writes the matching values under HKEY_LOCAL_MACHINE, then builds an OptionManager
 * and prints what Initialize loaded. The registry writes come before Initialize because the
 * manager reads its mode and folders from those keys. The exit code is 0 on retSuccess, 1 on any
 * other result and 2 when fewer than two words are given.
 */
using System;
using Microsoft.Win32;
using OptionManagement;
using RemoteSystemCommunicator;

// 使い方: OptionManagement.Example.exe <DM|TM|MT> <standalone|workgroup|grouping|repository> [リポジトリのパス] [User|Group] [名前]
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: OptionManagement.Example.exe <DM|TM|MT> <standalone|workgroup|grouping|repository> [repositoryPath] [User|Group] [name]");
            return (2);
        }
        // Prefixes "type" so the short module word matches a ModuleType name without regard to
        // case; for example "tm" becomes typeTM.
        ModuleType emModule = (ModuleType)Enum.Parse(typeof(ModuleType), "type" + args[0], true);
        ConfigurationFileManagementMode emMode;
        // Any word other than the three listed, "standalone" included, selects
        // LocalSystemStandAlone.
        switch (args[1].ToLowerInvariant())
        {
            case "workgroup": emMode = ConfigurationFileManagementMode.LocalSystemWorkgroup; break;
            case "grouping": emMode = ConfigurationFileManagementMode.GroupingMode; break;
            case "repository": emMode = ConfigurationFileManagementMode.Repository; break;
            default: emMode = ConfigurationFileManagementMode.LocalSystemStandAlone; break;
        }
        // Workgroup and repository count as a network install, so InstallMode is written as
        // NetworkClient (1) for them and StandAlone (0) for the other two modes.
        bool bNetwork = (emMode == ConfigurationFileManagementMode.LocalSystemWorkgroup) || (emMode == ConfigurationFileManagementMode.Repository);

        // インストーラの役: 管理方式と、既定ファイルのフォルダ (この実行ファイルの隣) を書く
        using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\OptionManagement\Install"))
        {
            rk.SetValue("InstallMode", (int)(bNetwork ? InstallMode.NetworkClient : InstallMode.StandAlone));
            rk.SetValue("ConfigManagementMode", (int)emMode);
        }
        foreach (string strModuleKey in new[] { "DictationModule", "TranscriptionModule", "ConfigurationTool" })
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\OptionManagement\" + strModuleKey))
            {
                // All three module keys get the same folder whichever module was chosen, and
                // trailing slashes are trimmed so the stored path never ends in a separator.
                rk.SetValue("Path", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            }
        }
        // The third argument is written only when present; otherwise any repository path already
        // in the registry stays as it was.
        if (args.Length > 2)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\OptionManagement\Install\Repository"))
            {
                rk.SetValue("Path", args[2]);
            }
        }
        // Without a fourth argument the profile is looked up as a User; Enum.Parse also accepts
        // "group" in any case.
        UserManagementCategory emCategory = (args.Length > 3) ?
            (UserManagementCategory)Enum.Parse(typeof(UserManagementCategory), args[3], true) : UserManagementCategory.User;
        string strName = (args.Length > 4) ? args[4] : Environment.UserName;

        OptionManager optionManager = new OptionManager(emModule, false);
        Return emResult = optionManager.Initialize(emCategory, strName);
        string strProfilePath;
        string strPreferencePath;
        Console.WriteLine("Initialize: " + emResult);
        Console.WriteLine("profile status: " + optionManager.GetUserProfileStatus(out strProfilePath) + " " + strProfilePath);
        Console.WriteLine("preference status: " + optionManager.GetUserPreferenceStatus(out strPreferencePath) + " " + strPreferencePath);
        Console.WriteLine("config file in use: " + optionManager.UsingConfigFile);
        if (emMode == ConfigurationFileManagementMode.Repository)
        {
            Console.WriteLine("repository profile: " + optionManager.RepositoryConfigFilePath);
        }
        if (optionManager.odData != null)
        {
            Console.WriteLine("/Profile/General/Language = " + optionManager.odData.GetText("/Profile/General/Language"));
        }
        return ((emResult == Return.retSuccess) ? 0 : 1);
    }
}
