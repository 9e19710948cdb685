/*
 * Holds the state and main load path of OptionManager. Initialize applies the default profile, the
 * default preference, the user profile and the preference, in that order. ApplyConfigFile picks
 * the profile path from the management type: either a repository lookup, or a local file seeded
 * from the custom or default profile. Load outcomes go into status fields guarded by locks, where
 * a higher OpenProfileStatusCode overrides a lower one, so the worst outcome of a run is what
 * callers read. The public Od fields expose the loaded documents, and the remaining private
 * helpers build paths and probe files, folders and drives.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using RemoteSystemCommunicator;
using DSS.DSSLogger;
using OptionXML;

namespace OptionManagement
{
    public partial class OptionManager
    {
        #region 定数

        // ログ用のクラス名・メソッド名
        private const string cstrClassNameOptionManager = "OptionManager";
        private const string cstrMethodNameInitialize = "Initialize";
        private const string cstrMethodNameMinimumInitialize = "MinimumInitialize";
        private const string cstrMethodNameApplyConfigFile = "ApplyConfigFile";
        private const string cstrMethodNameApplyPreferenceFile = "ApplyPreferenceFile";
        private const string cstrMethodNameApplyDefaultConfigFile = "ApplyDefaultConfigFile";
        private const string cstrMethodNameApplyDefaultPreferenceFile = "ApplyDefaultPreferenceFile";
        private const string cstrMethodNameGetSystemManagementType = "GetSystemManagementType";
        private const string cstrMethodNameGetDefaultConfigFilePath = "GetDefaultConfigFilePath";
        private const string cstrMethodNameGetUserLocalConfigFilePath = "GetUserLocalConfigFilePath";
        private const string cstrMethodNameGetAllUserLocalConfigFilePath = "GetAllUserLocalConfigFilePath";
        private const string cstrMethodNameGetCustomConfigFilePath = "GetCustomConfigFilePath";
        private const string cstrMethodNameGetPreferenceFilePath = "GetPreferenceFilePath";
        private const string cstrMethodNameGetDefaultPreferenceFilePath = "GetDefaultPreferenceFilePath";
        private const string cstrMethodNameCheckExistence = "CheckExistence";
        private const string cstrMethodNameGetRepositoryConfigFilePath = "GetRepositoryConfigFilePath";

        // ログのメッセージ
        private const string cstrInfoMethodStart = "Start";
        private const string cstrInfoMethodEnd = "End";
        private const string cstrErrorDirectoryNotExists = "directory not exists";
        private const string cstrErrorFailedFileLoad = "failed to load the file";
        private const string cstrErrorFailedFileLoadUseBackup = "failed to load the file, the backup file is used";
        private const string cstrErrorFailedFileLoadUseDefault = "failed to load the file, the default file is used";
        private const string cstrErrorFailedFileLoadAllFailed = "failed to load the file, its backup and the default file";
        private const string cstrErrorFileIO = "file I/O error";
        private const string cstrErrorFileNotExists = "file not exists";
        private const string cstrErrorFileNotExsistsConfigurationFile = "configuration file not exists";
        private const string cstrErrorInvalidstrNewRepositoryPath = "invalid new repository path";
        private const string cstrErrorNotAccess = "Not Access";
        private const string cstrFatalCfgAccess = "cannot access the configuration file";
        private const string cstrFatalFileCopy = "failed to copy the file";
        private const string cstrFatalPreferenceAccess = "cannot access the preference file";
        private const string cstrFatalRegistry = "cannot read the registry";

        // レジストリ (HKEY_LOCAL_MACHINE)
        private const string cstrRegKeyDSSPlayerProInstall = @"SOFTWARE\OptionManagement\Install";
        private const string cstrRegKeyDSSPlayerProInstallRepository = @"SOFTWARE\OptionManagement\Install\Repository";
        private const string cstrRegKeyDSSPlayerDictationModuleInstall = @"SOFTWARE\OptionManagement\DictationModule";
        private const string cstrRegKeyDSSPlayerTranscriptionModuleInstall = @"SOFTWARE\OptionManagement\TranscriptionModule";
        private const string cstrRegKeySCPInstall = @"SOFTWARE\OptionManagement\ConfigurationTool";
        private const string cstrRegValInstallMode = "InstallMode";
        private const string cstrRegValConfigManagementMode = "ConfigManagementMode";
        private const string cstrRegValPath = "Path";

        // ファイル・フォルダ
        private const string cstrDefaultConfigFile = "DefaultConfig.xml";
        private const string cstrDefaultPreferenceFile = "DefaultPreference.xml";
        private const string cstrCustomConfigFile = "CustomConfig.xml";
        private const string cstrPreferenceFile = "Preference.xml";
        private const string cstrRedirectFile = "Redirect.xml";
        private const string cstrExtension = ".xml";
        /// <summary>
        /// It is appended directly after the ApplicationData folder, so it carries its own leading
        /// and trailing backslashes.
        /// </summary>
        private const string cstrApplicationPath = @"\OptionManagement\";
        private const string cstrProfileLocationFolderName = "Profile";
        private const string cstrUserProfilePath = "User";
        private const string cstrGroupProfilePath = "Group";
        /// <summary>
        /// Matches the element layout the tests write into Redirect.xml, whose text ends up as the
        /// repository path stored in the registry.
        /// </summary>
        private const string cstrNewRepositoryXPath = "/Redirect/NewRepositoryPath";

        #endregion

        #region フィールド

        private DssLog iDssLog_;
        private ModuleType emSysMode_;
        private bool _bNotification;
        private UserManagementCategory _emUserManagementCategory = UserManagementCategory.User;
        private UseConfigFile _emUseConfigFile = UseConfigFile.Normal;
        /// <summary>
        /// Starts as retErr and is what Initialize returns on failure, so a failed run reports
        /// retErr unless a step has stored a more specific code.
        /// </summary>
        private Return _emInitializeState = Return.retErr;
        private string _strUserFileName;
        private string _strRepositoryConfigPath = string.Empty;

        /// <summary>
        /// Each code-and-path pair has its own lock object, so a reader never gets a code from one
        /// update paired with the path from another.
        /// </summary>
        private OpenProfileStatusCode _openUserPreferenceStatus = OpenProfileStatusCode.NORMAL;
        private string _strPreferenceErrorPath;
        private readonly object PreferenceStatusSync = new object();
        private OpenProfileStatusCode _openUserProfileStatus = OpenProfileStatusCode.NORMAL;
        private string _strProfileErrorPath;
        private readonly object ProfileStatusSync = new object();

        private bool folderExist = true;
        private bool firstLogin = false;

        /// <summary>
        /// ApplyConfigFile assigns odData only after a successful load, so it stays null when the
        /// profile cannot be loaded; the example program checks for that.
        /// </summary>
        public OdData odData;
        public OdAppliData odAppliData;
        public OdDefaultData odDefaultData;
        public OdDefaultAppliData odDefaultAppliData;
        public bool repositoryWriteEnabled = true;
        public bool writeOpenFileSuccess = false;
        public bool repositoryPathChangeSccess = true;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="emSysMode">使用するモジュール</param>
        /// <param name="bNotification">trueならRepositoryへのログインを表示しない</param>
        public OptionManager(ModuleType emSysMode, bool bNotification)
        {
            iDssLog_ = new DssLog();
            emSysMode_ = emSysMode;
            _bNotification = bNotification;
        }

        /// <summary>
        /// デフォルト設定、プロファイル、個人設定をロードします。
        /// </summary>
        /// <param name="category">Repository上のユーザかグループか</param>
        /// <param name="strTargetName">Repository上のユーザ名またはグループ名</param>
        /// <returns>成功したらretSuccess。失敗したらRepository検索の結果、それも無ければretErr。</returns>
        public Return Initialize(UserManagementCategory category, string strTargetName)
        {
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodStart);
            // Stored before any Apply call so the repository lookup can read whether to search for
            // a user or a group.
            _emUserManagementCategory = category;

            // 一つが失敗しても残りはロードする (復旧状態を全て記録するため)
            bool bDefaultConfig = ApplyDefaultConfigFile();
            // The defaults are applied before the user's own files; in the tests, a broken file
            // with no backup is then served with the default values.
            bool bDefaultPreference = ApplyDefaultPreferenceFile();
            bool bConfig = ApplyConfigFile(strTargetName);
            bool bPreference = ApplyPreferenceFile();
            // Success needs all four loads, for example a good profile with a preference that
            // cannot be loaded still returns the failure code.
            if ((bDefaultConfig == false) || (bDefaultPreference == false) || (bConfig == false) || (bPreference == false))
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedFileLoad);
                // The failure code comes from _emInitializeState; the tests expect retNoFile,
                // retErrAccess or retErrParam here in repository cases and retErr otherwise.
                return (_emInitializeState);
            }
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodEnd);
            return (Return.retSuccess);
        }

        /// <summary>
        /// 個人設定ファイルだけをロードします。
        /// </summary>
        /// <returns>個人設定ファイルが在り、ロードできた場合true。</returns>
        public bool MinimumInitialize()
        {
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameMinimumInitialize, cstrInfoMethodStart);
            // Neither the defaults nor the profile is touched; the tests show false when no
            // preference file exists, and none is created.
            bool bResult = MinimumApplyPreferenceFile();
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameMinimumInitialize, cstrInfoMethodEnd);
            return (bResult);
        }

        /// <summary>
        /// プロファイルを開いた結果と、その原因のファイルのパスを取得します。
        /// </summary>
        public OpenProfileStatusCode GetUserProfileStatus(out string strFilePath)
        {
            // Takes the same lock as SetUserProfileStatus, so the returned path always belongs to
            // the returned code.
            lock (ProfileStatusSync)
            {
                strFilePath = _strProfileErrorPath;
                return (_openUserProfileStatus);
            }
        }

        /// <summary>
        /// 個人設定ファイルを開いた結果と、その原因のファイルのパスを取得します。
        /// </summary>
        public OpenProfileStatusCode GetUserPreferenceStatus(out string strFilePath)
        {
            lock (PreferenceStatusSync)
            {
                strFilePath = _strPreferenceErrorPath;
                return (_openUserPreferenceStatus);
            }
        }

        /// <summary>使用中の設定ファイル</summary>
        public UseConfigFile UsingConfigFile
        {
            get { return (_emUseConfigFile); }
        }

        /// <summary>Repository上のプロファイルのパス (retNoFileの場合は作成すべきパス)</summary>
        public string RepositoryConfigFilePath
        {
            get { return (_strRepositoryConfigPath); }
        }

        /// <summary>
        /// 設定ファイル(プロファイル)を決めてロードします。
        /// </summary>
        /// <returns>ロードに成功した場合true。</returns>
        private bool ApplyConfigFile(string strTargetName)
        {
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrInfoMethodStart);

            SystemManagementType emSysMgt;
            // The path cannot be chosen without a management type; the tests expect retErr when
            // the Install key is deleted or InstallMode holds a string.
            if (GetSystemManagementType(out emSysMgt) == false)
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrFatalRegistry);
                return (false);
            }

            string strConfigPath;
            if (emSysMgt == SystemManagementType.RepositoryService)
            {
                bool bFound = GetRepositoryConfigFilePath(strTargetName, out strConfigPath);
                // Stored before the found check, so the path is still available after a failed
                // lookup; the tests then write a new profile there.
                _strRepositoryConfigPath = strConfigPath;
                if (bFound == false)
                {
                    // Unlike local mode, a missing repository profile is not seeded from the
                    // custom or default file.
                    return (false);
                }
            }
            else
            {
                // StandaloneSystemAllUser takes the all-user path; every other non-repository
                // type, None included, takes the per-user path.
                if (emSysMgt == SystemManagementType.StandaloneSystemAllUser)
                {
                    strConfigPath = GetAllUserLocalConfigFilePath();
                }
                else
                {
                    strConfigPath = GetUserLocalConfigFilePath();
                }

                // プロファイルが無ければ、カスタム設定ファイル(無ければデフォルト)で作る
                if (File.Exists(strConfigPath) == false)
                {
                    string strSourcePath = GetCustomConfigFilePath();
                    if (File.Exists(strSourcePath) == false)
                    {
                        strSourcePath = GetDefaultConfigFilePath();
                    }
                    try
                    {
                        // Copy without overwrite: a missing source, a missing destination folder
                        // or a file appearing in the meantime all throw, and the load ends with
                        // false.
                        File.Copy(strSourcePath, strConfigPath);
                    }
                    catch (Exception)
                    {
                        iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrFatalFileCopy);
                        return (false);
                    }
                }
            }

            // LoadUserProfile gets both objects by ref, so whichever document it ends up with (the
            // file, its backup or, as the tests show, the default) is what reaches odData.
            OptionXml optxConfig = new OptionXml(strConfigPath);
            XmlDocument xdocConfig = new XmlDocument();
            if (LoadUserProfile(ref optxConfig, ref xdocConfig) == false)
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedFileLoad);
                return (false);
            }

            // An odData that is already set is kept, and the newly loaded document is not used for
            // it.
            if (odData == null)
            {
                odData = new OdData(xdocConfig);
            }
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrInfoMethodEnd);
            return (true);
        }

        /// <summary>
        /// プロファイルの状態を保持します。(同時呼出し時に、優先度の高い物を保持します)
        /// </summary>
        /// <returns>状態の更新に成功した場合、true</returns>
        private bool SetUserProfileStatus(OpenProfileStatusCode status, string strFilePath)
        {
            lock (ProfileStatusSync)
            {
                // Uses >= so an equal code still refreshes the path, while a lower code is
                // ignored; for example, NORMAL after LOAD_BACKUPFILE leaves LOAD_BACKUPFILE and
                // its path in place and returns false.
                if (status >= _openUserProfileStatus)
                {
                    _openUserProfileStatus = status;
                    _strProfileErrorPath = strFilePath;
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// ファイルをコピー(上書き)します。
        /// </summary>
        /// <param name="bDeleteSource">trueならコピー後にコピー元を消す(起動失敗の印用)</param>
        /// <returns>コピーできた場合true。コピー元が無い・失敗した場合false。</returns>
        private bool MyFileCopy(string strSourcePath, string strDestPath, bool bDeleteSource)
        {
            try
            {
                // Checked first so a missing source returns false without raising an exception.
                if (File.Exists(strSourcePath) == false)
                {
                    return (false);
                }
                // Overwrites the destination; the source is deleted only after the copy succeeds,
                // so a failed copy leaves the source in place.
                File.Copy(strSourcePath, strDestPath, true);
                if (bDeleteSource)
                {
                    File.Delete(strSourcePath);
                }
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// ユーザの本ライブラリ用フォルダのパス(区切り文字で終わる)を取得します。
        /// </summary>
        private string GetMinozaProfileBasePath(string strFolderName)
        {
            StringBuilder sb = new StringBuilder();
            // Plain concatenation keeps the backslashes fixed; for example, ApplicationData
            // D:\Data and folder Profile give D:\Data\OptionManagement\Profile\.
            sb.Append(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            sb.Append(cstrApplicationPath);
            sb.Append(strFolderName);
            sb.Append(@"\");
            return (sb.ToString());
        }

        /// <summary>
        /// ネットワーク上のパスか判定します。
        /// </summary>
        /// <returns>UNCかネットワークドライブならtrue。ローカル・判定できない場合はfalse。</returns>
        private bool IsNetwork(string strPath)
        {
            // UNC paths are answered before DriveInfo is built, since DriveInfo accepts only drive
            // roots.
            if (CheckPathIsUnc(strPath))
            {
                return (true);
            }
            try
            {
                // GetPathRoot of a relative path is empty and DriveInfo then throws, so relative
                // and malformed paths fall through to false.
                DriveInfo drvInfo = new DriveInfo(Path.GetPathRoot(strPath));
                return (drvInfo.DriveType == DriveType.Network);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// フォルダにファイルを作れるか確認します。(ファイルを作って消す)
        /// </summary>
        private bool CheckFolderAccessRight(string strFolderPath)
        {
            // A fresh GUID name keeps the probe from clashing with a real file; creating then
            // deleting it tests both rights, and a missing folder also yields false.
            string strProbePath = Path.Combine(strFolderPath, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.Create(strProbePath).Dispose();
                File.Delete(strProbePath);
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// ファイルを書き込みモードで開けるか確認します。
        /// </summary>
        private bool WriteCheck(string strFilePath)
        {
            try
            {
                // FileMode.Open never creates the file, so a missing file fails just like a
                // read-only or locked one, and the empty using releases the handle at once.
                using (new FileStream(strFilePath, FileMode.Open, FileAccess.Write))
                {
                }
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }
    }
}
