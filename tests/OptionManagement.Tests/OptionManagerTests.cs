/*
 * Drives OptionManager end to end against real files in a fresh temp folder per test and a
 * registry that Mono keeps under the temp directory. The tests check which profile and preference
 * each management mode loads, and how broken, missing or redirected files are reported. The
 * constructor copies the default XMLs from beside the test binaries, points ApplicationData into
 * the test folder and rewrites the keys an installer would set. Each test then changes only the
 * modes or paths it needs. Dispose deletes the test folder, and folders outside it are removed by
 * the test that made them.
 */
using System;
using System.IO;
using Microsoft.Win32;
using RemoteSystemCommunicator;
using Xunit;

// レジストリ・環境変数を共有するため並列に走らせない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OptionManagement.Tests
{
    /// <summary>
    /// Initialize / MinimumInitialize から、実ファイルと Mono のレジストリで各ジョブを確かめる。
    /// MONO_IOMAP=all で走らせる (\\tmp\x\repo が /tmp/x/repo になる)。
    /// </summary>
    public class OptionManagerTests : IDisposable
    {
        private const string cstrRegRoot = @"SOFTWARE\OptionManagement";
        private const string cstrLanguageXPath = "/Profile/General/Language";
        private const string cstrWidthXPath = "/Preference/Window/Width";
        private const string cstrBroken = "<Profile><broken";

        private readonly string strRoot;
        private readonly string strDefaults;
        private readonly string strProfile;
        private readonly string strPreference;

        /// <summary>
        /// A static constructor runs once, before any instance is created, so all tests share one
        /// registry file; that is why each instance first deletes the OptionManagement tree.
        /// </summary>
        static OptionManagerTests()
        {
            // LocalMachine を一時フォルダに置く (最初のレジストリ呼出しより前に)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
                Path.Combine(Path.GetTempPath(), "om-tests-registry"));
        }

        public OptionManagerTests()
        {
            // xUnit builds a new instance for every test, so each test gets its own GUID folder
            // and no files from earlier tests.
            strRoot = Path.Combine(Path.GetTempPath(), "om-tests-" + Guid.NewGuid().ToString("N"));
            strDefaults = Path.Combine(strRoot, "defaults");
            Directory.CreateDirectory(strDefaults);
            foreach (string strFile in new[] { "DefaultConfig.xml", "DefaultPreference.xml" })
            {
                // The default XMLs must be deployed beside the test assembly; the tests expect
                // Language en and Window Width 800 from them.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFile), Path.Combine(strDefaults, strFile));
            }

            // ApplicationData を一時フォルダに置く
            string strAppData = Path.Combine(strRoot, "appdata");
            // On Mono under Linux, ApplicationData follows XDG_CONFIG_HOME, so setting it per
            // instance moves the profile and preference into this test's folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", strAppData);
            // The local profile is named after the operating-system user, not after the name
            // passed to Initialize.
            strProfile = Path.Combine(strAppData, "OptionManagement", "Profile", Environment.UserName + ".xml");
            strPreference = Path.Combine(strAppData, "OptionManagement", "Profile", "Preference.xml");

            // インストーラが書く値
            Registry.LocalMachine.DeleteSubKeyTree(cstrRegRoot, false);
            SetModes(InstallMode.StandAlone, ConfigurationFileManagementMode.LocalSystemStandAlone);
            foreach (string strModuleKey in new[] { "DictationModule", "TranscriptionModule", "ConfigurationTool" })
            {
                SetValue(strModuleKey, "Path", strDefaults);
            }
        }

        public void Dispose()
        {
            Directory.Delete(strRoot, true);
        }

        private static void SetValue(string strKey, string strName, object value)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(cstrRegRoot + @"\" + strKey))
            {
                rk.SetValue(strName, value);
            }
        }

        private static void SetModes(InstallMode emInstall, ConfigurationFileManagementMode emConfig)
        {
            // Enums are stored as int so they read back as DWORDs; RegistryMistakes writes a
            // string instead to check that it is rejected.
            SetValue("Install", "InstallMode", (int)emInstall);
            SetValue("Install", "ConfigManagementMode", (int)emConfig);
        }

        private static void UseRepository(string strPath)
        {
            SetModes(InstallMode.NetworkClient, ConfigurationFileManagementMode.Repository);
            SetValue(@"Install\Repository", "Path", strPath);
        }

        // /tmp/x/repo -> \\tmp\x\repo (host "tmp", share "x")
        private static string Unc(string strLocalPath)
        {
            return (@"\\" + strLocalPath.TrimStart('/').Replace('/', '\\'));
        }

        /// <summary>
        /// The enable attributes default to 1; the repository tests set them to 0 to test whether
        /// each module accepts the profile.
        /// </summary>
        private static string ProfileXml(string strLanguage, string strAuthorEnable = "1", string strTranscriptionistEnable = "1")
        {
            return ("<Profile><IdInformation><Property><Author enable=\"" + strAuthorEnable + "\" /><Transcriptionist enable=\"" +
                strTranscriptionistEnable + "\" /></Property></IdInformation><General><Language>" + strLanguage +
                "</Language></General></Profile>");
        }

        private static Return Initialize(ModuleType emModule, out OptionManager optionManager,
            UserManagementCategory emCategory = UserManagementCategory.User, string strName = "alice")
        {
            // A new manager per call means no document or status code carries over from an earlier
            // run.
            optionManager = new OptionManager(emModule, false);
            return (optionManager.Initialize(emCategory, strName));
        }

        [Fact]
        public void StandAlone_MakesProfileFromCustomElseDefault()
        {
            OptionManager om;
            // No profile exists yet, so it is made from DefaultConfig.xml (Language en), and a
            // preference file appears as well.
            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out om));
            Assert.Equal("en", om.odData.GetText(cstrLanguageXPath));
            Assert.Equal("800", om.odAppliData.GetText(cstrWidthXPath));
            Assert.True(File.Exists(strProfile) && File.Exists(strPreference));

            File.Delete(strProfile);
            // With the profile gone and CustomConfig.xml present, the next load copies the custom
            // file instead, so Language reads de.
            File.WriteAllText(Path.Combine(strDefaults, "CustomConfig.xml"), ProfileXml("de"));
            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out om));
            Assert.Equal("de", om.odData.GetText(cstrLanguageXPath));
        }

        [Fact]
        public void GroupingMode_UsesMachineProfile()
        {
            SetModes(InstallMode.StandAlone, ConfigurationFileManagementMode.GroupingMode);
            // GroupingMode reads a profile named after the machine under CommonApplicationData,
            // and the per-user profile is never created.
            string strFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OptionManagement");
            string strMachineProfile = Path.Combine(strFolder, Environment.MachineName + ".xml");
            Directory.CreateDirectory(strFolder);
            File.WriteAllText(strMachineProfile, ProfileXml("fr"));
            try
            {
                OptionManager om;
                Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out om));
                Assert.Equal("fr", om.odData.GetText(cstrLanguageXPath));
                Assert.False(File.Exists(strProfile));
            }
            finally
            {
                // This folder lies outside the test root, so it is removed here rather than in
                // Dispose.
                Directory.Delete(strFolder, true);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BrokenFile_RecoversFromBackupThenDefault_ElseFails(bool bProfile)
        {
            string strFile = bProfile ? strProfile : strPreference;
            string strDefault = Path.Combine(strDefaults, bProfile ? "DefaultConfig.xml" : "DefaultPreference.xml");
            string strXPath = bProfile ? cstrLanguageXPath : cstrWidthXPath;
            string strErrorPath = null;
            // Both lambdas capture strErrorPath, so each status call refreshes it with the file
            // the manager reported.
            Func<OptionManager, OpenProfileStatusCode> status = om =>
                bProfile ? om.GetUserProfileStatus(out strErrorPath) : om.GetUserPreferenceStatus(out strErrorPath);
            Func<OptionManager, string> setting = om =>
                (bProfile ? (OdBaseData)om.odData : om.odAppliData).GetText(strXPath);
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            OptionManager optionManager;

            // バックアップで復旧: 壊れたファイルはエラー名へ写され、バックアップが上書きされる
            File.WriteAllText(strFile, cstrBroken);
            File.WriteAllText(strFile + ".bak", bProfile ? ProfileXml("it") : "<Preference><Window><Width>1024</Width></Window></Preference>");
            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out optionManager));
            Assert.Equal(OpenProfileStatusCode.LOAD_BACKUPFILE, status(optionManager));
            Assert.Equal(cstrBroken, File.ReadAllText(strErrorPath));
            Assert.Equal(bProfile ? "it" : "1024", setting(optionManager));
            Assert.Equal(File.ReadAllText(strFile + ".bak"), File.ReadAllText(strFile));
            // Loading from the backup still counts as using the normal file.
            Assert.Equal(UseConfigFile.Normal, optionManager.UsingConfigFile);

            // バックアップ無し: デフォルトで復旧
            File.WriteAllText(strFile, cstrBroken);
            File.Delete(strFile + ".bak");
            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out optionManager));
            Assert.Equal(OpenProfileStatusCode.LOAD_DEFAULTFILE, status(optionManager));
            Assert.Equal(bProfile ? "en" : "800", setting(optionManager));
            // Only a profile served from the default switches UsingConfigFile to Default; a
            // preference falling back leaves it Normal.
            Assert.Equal(bProfile ? UseConfigFile.Default : UseConfigFile.Normal, optionManager.UsingConfigFile);

            // デフォルトも無い: 失敗
            File.WriteAllText(strFile, cstrBroken);
            // With the default deleted there is no source left, so LOAD_FAIL is recorded and
            // Initialize returns retErr.
            File.Delete(strDefault);
            Assert.Equal(Return.retErr, Initialize(ModuleType.typeDM, out optionManager));
            Assert.Equal(OpenProfileStatusCode.LOAD_FAIL, status(optionManager));
        }

        [Fact]
        public void UnfinishedStartMarker_IsReportedAndLoadGoesOn()
        {
            OptionManager om;
            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out om));
            // Empty .err files stand for a start that did not complete after the first successful
            // run.
            File.WriteAllText(strProfile + ".err", string.Empty);
            File.WriteAllText(strPreference + ".err", string.Empty);

            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out om));
            string strProfileMarker;
            string strPreferenceMarker;
            Assert.Equal(OpenProfileStatusCode.LASTTIME_SETTINGWASFAILED, om.GetUserProfileStatus(out strProfileMarker));
            Assert.Equal(OpenProfileStatusCode.LASTTIME_SETTINGWASFAILED, om.GetUserPreferenceStatus(out strPreferenceMarker));
            // The reported marker paths exist while both .err names are gone, and loading still
            // succeeds with the profile's values.
            Assert.True(File.Exists(strProfileMarker) && File.Exists(strPreferenceMarker));
            Assert.False(File.Exists(strProfile + ".err") || File.Exists(strPreference + ".err"));
            Assert.Equal("en", om.odData.GetText(cstrLanguageXPath));
        }

        [Fact]
        public void MinimumInitialize_LoadsOnlyAnExistingPreference()
        {
            OptionManager om = new OptionManager(ModuleType.typeTM, false);
            // Fails on a fresh folder because MinimumInitialize does not create the preference.
            Assert.False(om.MinimumInitialize());

            // Only the preference is written, with no profile present, and that is enough for
            // true.
            File.WriteAllText(strPreference, "<Preference><Window><Width>640</Width></Window></Preference>");
            om = new OptionManager(ModuleType.typeTM, false);
            Assert.True(om.MinimumInitialize());
            Assert.Equal("640", om.odAppliData.GetText(cstrWidthXPath));
        }

        [Fact]
        public void RegistryMistakes_FailWithRetErr()
        {
            OptionManager om;
            // With the Install key gone, the management type cannot be read.
            Registry.LocalMachine.DeleteSubKeyTree(cstrRegRoot + @"\Install");
            Assert.Equal(Return.retErr, Initialize(ModuleType.typeDM, out om));

            // A string where a DWORD is expected must fail too, even alongside a valid
            // ConfigManagementMode.
            SetValue("Install", "InstallMode", "network");
            SetValue("Install", "ConfigManagementMode", 0);
            Assert.Equal(Return.retErr, Initialize(ModuleType.typeDM, out om));
        }

        [Fact]
        public void Repository_EnabledProfileLoads_RoleNodeByModule()
        {
            string strRepo = Path.Combine(strRoot, "repo");
            Directory.CreateDirectory(Path.Combine(strRepo, "User"));
            Directory.CreateDirectory(Path.Combine(strRepo, "Group"));
            // alice is enabled as Author but not as Transcriptionist, and team the other way
            // round, so the module decides which profile passes.
            File.WriteAllText(Path.Combine(strRepo, "User", "alice.xml"), ProfileXml("ja", "1", "0"));
            File.WriteAllText(Path.Combine(strRepo, "Group", "team.xml"), ProfileXml("ko", "0", "1"));
            UseRepository(Unc(strRepo));
            OptionManager om;

            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out om));
            Assert.Equal("ja", om.odData.GetText(cstrLanguageXPath));
            Assert.True(om.repositoryWriteEnabled);

            // The Group category with name team is looked up under the Group folder.
            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeTM, out om, UserManagementCategory.Group, "team"));
            Assert.Equal("ko", om.odData.GetText(cstrLanguageXPath));

            // Transcriptionist enable="0"
            Assert.Equal(Return.retErrParam, Initialize(ModuleType.typeTM, out om));
            // Even when the profile is rejected with retErrParam, the found path is still
            // reported.
            Assert.EndsWith("alice.xml", om.RepositoryConfigFilePath);
        }

        [Fact]
        public void Repository_MissingOrBrokenProfile_ReportsNoFile()
        {
            string strRepo = Path.Combine(strRoot, "repo");
            Directory.CreateDirectory(strRepo);
            UseRepository(Unc(strRepo));
            string strBob = Path.Combine(strRepo, "User", "bob.xml");
            OptionManager om;

            // bob has no profile, so retNoFile comes back together with the path under User where
            // it should be created.
            Assert.Equal(Return.retNoFile, Initialize(ModuleType.typeDM, out om, UserManagementCategory.User, "bob"));
            // 呼出し側がそのパスにプロファイルを作る
            File.WriteAllText(om.RepositoryConfigFilePath, cstrBroken);
            Assert.True(File.Exists(strBob));

            // A broken repository profile is also reported as retNoFile, and the broken file is
            // removed.
            Assert.Equal(Return.retNoFile, Initialize(ModuleType.typeDM, out om, UserManagementCategory.User, "bob"));
            Assert.False(File.Exists(strBob));
        }

        [Fact]
        public void Repository_RedirectFile_RewritesPathAndFindsProfile()
        {
            string strOld = Path.Combine(strRoot, "old");
            string strNew = Path.Combine(strRoot, "new");
            Directory.CreateDirectory(strOld);
            Directory.CreateDirectory(Path.Combine(strNew, "User"));
            File.WriteAllText(Path.Combine(strOld, "Redirect.xml"),
                "<Redirect><NewRepositoryPath>" + Unc(strNew) + "</NewRepositoryPath></Redirect>");
            File.WriteAllText(Path.Combine(strNew, "User", "alice.xml"), ProfileXml("nl"));
            // The stored path is the old local folder, whose Redirect.xml names the new UNC
            // location.
            UseRepository(strOld);
            OptionManager om;

            Assert.Equal(Return.retSuccess, Initialize(ModuleType.typeDM, out om));
            Assert.Equal("nl", om.odData.GetText(cstrLanguageXPath));
            // Initialize has written the redirected path back to the registry, so it now holds the
            // new location instead of the old one.
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(cstrRegRoot + @"\Install\Repository"))
            {
                Assert.Equal(Unc(strNew), rk.GetValue("Path"));
            }
        }

        [Fact]
        public void Repository_UnreachableShareOrMissingFolder()
        {
            OptionManager om;
            UseRepository(Unc(strRoot + "-missing/repo"));
            // The share folder itself is missing here, which gives retErrAccess.
            Assert.Equal(Return.retErrAccess, Initialize(ModuleType.typeDM, out om));

            UseRepository(Unc(Path.Combine(strRoot, "repo")));
            // The share exists but the repo folder does not, which gives retNoFile rather than an
            // access error.
            Assert.Equal(Return.retNoFile, Initialize(ModuleType.typeDM, out om));

            UseRepository(Path.Combine(strRoot, "local-missing"));
            // A missing local, non-UNC path also gives retNoFile.
            Assert.Equal(Return.retNoFile, Initialize(ModuleType.typeTM, out om));
        }

        [Fact]
        public void ConfigurationTool_MissingRepository_LogsInAndCreatesFolder()
        {
            string strRepo = Path.Combine(strRoot, "mt-repo");
            UseRepository(Unc(strRepo));

            // 通知しない設定ではログインせず、フォルダも作らない
            OptionManager om = new OptionManager(ModuleType.typeMT, true);
            Assert.Equal(Return.retErrAccess, om.Initialize(UserManagementCategory.User, "alice"));
            Assert.False(Directory.Exists(strRepo));

            // ログイン (mpr.dll の代替) を通り、フォルダを作る。typeMT はプロファイルを使えない
            Assert.Equal(Return.retNoFile, Initialize(ModuleType.typeMT, out om));
            Assert.True(Directory.Exists(strRepo));
        }
    }
}
