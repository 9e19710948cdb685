/*
 * Loads the application's configuration and per-user preference XML files and resolves the paths
 * they live at. The load methods share one recovery chain: try the file, copy a failed file aside,
 * fall back to its backup, then fall back to the default file from the install folder, recording a
 * prioritized status for each outcome. Path helpers build file locations from install paths read
 * under HKEY_LOCAL_MACHINE, from the profile base folder or from common application data, and
 * return string.Empty instead of throwing. The repository part maps drive letters to UNC paths,
 * checks the share and folder, and follows a redirect file that rewrites the registry path. It
 * then validates the profile found there and reports the outcome through _emInitializeState and
 * several write-state fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using RemoteSystemCommunicator;
using DSS.DSSLogger;
using Microsoft.Win32;
using System.Security.Principal;
using OptionXML;
using System.Xml;

namespace OptionManagement
{
    public partial class OptionManager : IOptionManager
    {
        /// <summary>
        /// 設定ファイル(共通分）をロードします
        /// </summary>
        /// <returns>設定ファイルのロードに成功した場合trueを返します。失敗した場合はfalseを返します。</returns>
        private bool LoadUserProfile(ref OptionXml optxConfig, ref XmlDocument xdocConfig)
        {
            // Runs before any load. When MyFileCopy reports success for the leftover error-marker
            // path to its done path, the previous run is treated as having failed, and that status
            // is recorded against the done path. The copy's result does not otherwise change the
            // flow below.
            if (MyFileCopy(optxConfig.strErrorFilePath, optxConfig.strErrorFilePathMesDone, true) == true)
            {           // パフォーマンス・ログオフ・強制再起動などでの起動失敗フラグ処理
                SetUserProfileStatus(OpenProfileStatusCode.LASTTIME_SETTINGWASFAILED, optxConfig.strErrorFilePathMesDone);
            }

            // Fast path: a clean load of the primary file returns at once with no status change,
            // so the fallbacks below run only after the primary file fails to load.
            if (optxConfig.FileLoad(out xdocConfig) == true)
            {          // Loadに成功したらOK
                return (true);
            }

            // ファイル名用
            string strErrorFilePath = optxConfig.strFilePath + optxConfig.strErrorExtension2;        // 複数回の場合 ファイル名を分ける必要がある。

            // ロード失敗したファイルを改名
            MyFileCopy(optxConfig.strFilePath, strErrorFilePath, false);

            // バックアップファイルをロードする
            string strBackupPath = optxConfig.strFilePath + optxConfig.strBackupExtension;
            // Backup step: the backup (file path plus strBackupExtension) is copied over the
            // primary file and the primary is loaded again, so success leaves the restored content
            // at the primary path. The && short-circuits, so no reload is tried when the copy
            // fails. LOAD_BACKUPFILE records the path of the set-aside failed copy.
            if ((MyFileCopy(strBackupPath, optxConfig.strFilePath, false) == true) &&
                (optxConfig.FileLoad(out xdocConfig) == true)) 
            {
                // バックアップファイルの使用に成功した場合
                SetUserProfileStatus(OpenProfileStatusCode.LOAD_BACKUPFILE, strErrorFilePath);
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedFileLoadUseBackup);
                return (true);
            }
            // バックアップファイルがロードできない場合
            if ((MyFileCopy(GetDefaultConfigFilePath(), optxConfig.strFilePath, false) == true) && 
                (optxConfig.FileLoad(out xdocConfig) == true))
            {
                // デフォルトのファイルをロードすることによって起動可能になった
                _emUseConfigFile = UseConfigFile.Default;
                // Reached only after both primary and backup failed, once the install-folder
                // default has been copied over the primary path and loaded. This is the only
                // branch that changes _emUseConfigFile. The status carries the set-aside error
                // file path, not the default file path.
                SetUserProfileStatus(OpenProfileStatusCode.LOAD_DEFAULTFILE, strErrorFilePath);
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedFileLoadUseDefault);
                return (true);
            }
            else
            {
                // デフォルトのファイルをロードすることによって復旧できない
                SetUserProfileStatus(OpenProfileStatusCode.LOAD_FAIL, null);
                // All three sources failed. LOAD_FAIL is recorded with no path, and false tells
                // the caller that no usable document was obtained.
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedFileLoadAllFailed);
                return (false);
            }
        }

        /// <summary>
        /// 個人設定ファイル(共通分）をロードします
        /// </summary>
        /// <returns>個人設定ファイルのロードに成功した場合trueを返します。失敗した場合はfalseを返します。</returns>
        private bool ApplyPreferenceFile()
        {
            // Makes sure a preference file exists, loads it through the LoadUserPreference
            // recovery chain, and builds odAppliData from the result on the first success.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrInfoMethodStart);

            // 個人設定ファイルが見当たらなかった場合は、デフォルトのAppliDataXMLで埋める
            if (File.Exists(GetPreferenceFilePath()) == false)
            {
                try
                {
                    // Seeds a missing preference file from the install-folder default. File.Copy
                    // is called without overwrite, matching the existence check just made. Any
                    // exception, including one from an empty path returned by either path helper,
                    // is logged as fatal and ends the load with false.
                    File.Copy(GetDefaultPreferenceFilePath(), GetPreferenceFilePath());
                }
                catch (Exception)
                {
                   iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrFatalFileCopy);
                    return (false);
                }
            }

            // The path is computed again and kept in _strUserFileName. Setting the attributes to
            // Normal removes ReadOnly and similar flags before the file is loaded and possibly
            // overwritten by the recovery chain.
            _strUserFileName = GetPreferenceFilePath();
            File.SetAttributes(_strUserFileName, FileAttributes.Normal);

            OptionXml optxPrefer = new OptionXml(_strUserFileName);
            XmlDocument xdocPrefer = new XmlDocument();
            // On false, LoadUserPreference has already recorded LOAD_FAIL; this step only adds a
            // method-level error entry.
            if (LoadUserPreference(ref optxPrefer, ref xdocPrefer) == false)
            {
           // プロファイルロードに失敗した
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrErrorFailedFileLoad);
                return (false);
            }

            // odAppliData is created only once. When it already exists, the freshly loaded
            // document is discarded and the existing object stays, so a later call reloads the
            // file without refreshing the object.
            if (odAppliData == null)
            {// プロファイルのロードに成功した
                odAppliData = new OdAppliData(xdocPrefer);
            }
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrInfoMethodEnd);
            return (true);
        }

        /// <summary>
        /// 状態とそれを変更した時間を保持します。(同時呼出し時に、優先度の高い物を保持します)
        /// </summary>
        /// <param name="status">書き換えたい状態</param>
        /// <param name="strFilePath">どんな原因ならば</param>
        /// <returns>状態の更新に成功した場合、true</returns>
        private bool SetUserPreferenceStatus(OpenProfileStatusCode status, string strFilePath)
        {
            // PreferenceStatusSync serializes concurrent callers, so the comparison and both
            // assignments happen as one step and status and path always change together.
            lock (PreferenceStatusSync)
            {
                // Enum order decides priority. A code whose underlying value is greater than or
                // equal to the stored one replaces it, so an equal code overwrites the path with
                // the newer one. A lower code is ignored and false is returned.
                if (status >= _openUserPreferenceStatus)
                {
                    _openUserPreferenceStatus = status;
                    _strPreferenceErrorPath = strFilePath;
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Preference-file counterpart of LoadUserProfile with the same four steps: load the
        /// primary file, set a failed file aside under strErrorExtension2, restore and reload the
        /// backup, then copy and reload GetDefaultPreferenceFilePath. Statuses go to
        /// SetUserPreferenceStatus. The loaded document comes back through xdocPrefer, and unlike
        /// the profile version this method never changes _emUseConfigFile.
        /// </summary>
        private bool LoadUserPreference(ref OptionXml optxPrefer, ref XmlDocument xdocPrefer)
        {
            // Same previous-run check as in LoadUserProfile, recorded against the preference
            // status instead.
            if (MyFileCopy(optxPrefer.strErrorFilePath, optxPrefer.strErrorFilePathMesDone, true) == true)
            {           // パフォーマンス・ログオフ・強制再起動などでの起動失敗フラグ処理
                SetUserPreferenceStatus(OpenProfileStatusCode.LASTTIME_SETTINGWASFAILED, optxPrefer.strErrorFilePathMesDone);
            }

            if (optxPrefer.FileLoad(out xdocPrefer) == true)
            {          // Loadに成功したらOK
                return (true);
            }

            // ファイル名用
            string strErrorFilePath = optxPrefer.strFilePath + optxPrefer.strErrorExtension2;        // 複数回の場合 ファイル名を分ける必要がある。

            // ロード失敗したファイルを改名
            MyFileCopy(optxPrefer.strFilePath, strErrorFilePath, false);

            // バックアップファイルをロードする
            string strBackupPath = optxPrefer.strFilePath + optxPrefer.strBackupExtension;
            // Backup step: success leaves the backup's content at the primary path and records
            // LOAD_BACKUPFILE with the path of the set-aside failed file. For a primary path P,
            // the source is P followed by strBackupExtension.
            if ((MyFileCopy(strBackupPath, optxPrefer.strFilePath, false) == true) &&
                (optxPrefer.FileLoad(out xdocPrefer) == true))
            {
                // バックアップファイルの使用に成功した場合
                 SetUserPreferenceStatus(OpenProfileStatusCode.LOAD_BACKUPFILE, strErrorFilePath);
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrErrorFailedFileLoadUseBackup);
                return (true);
            }
            // バックアップファイルがロードできない場合
            if ((MyFileCopy(GetDefaultPreferenceFilePath(), optxPrefer.strFilePath, false) == true) && 
                (optxPrefer.FileLoad(out xdocPrefer) == true))
            {
                // デフォルトのファイルをロードすることによって起動可能になった
                SetUserPreferenceStatus(OpenProfileStatusCode.LOAD_DEFAULTFILE, strErrorFilePath);
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrErrorFailedFileLoadUseDefault);
                return (true);
            }
            else
            {
                // デフォルトのファイルをロードすることによって復旧できない
                 SetUserPreferenceStatus(OpenProfileStatusCode.LOAD_FAIL, null);
                // No source loaded: LOAD_FAIL is recorded with a null path. ApplyPreferenceFile
                // and MinimumApplyPreferenceFile both return false on this result.
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrErrorFailedFileLoadAllFailed);
                return (false);
            }
        }

        /// <summary>
        /// 個人設定ファイル(共通分）をロードします
        /// </summary>
        /// <returns>個人設定ファイルのロードに成功した場合trueを返します。失敗した場合はfalseを返します。</returns>
        private bool MinimumApplyPreferenceFile()
        {
            // Reduced variant of ApplyPreferenceFile. It never seeds a missing file from the
            // default and writes no log entries of its own, returning false at once when no
            // preference file exists. It also leaves _strUserFileName untouched.
            string strPreferenceFilePath = GetPreferenceFilePath();
            if (File.Exists(strPreferenceFilePath) == false)
            {
                return false;
            }
            File.SetAttributes(strPreferenceFilePath, FileAttributes.Normal);

            OptionXml optxPrefer = new OptionXml(strPreferenceFilePath);
            XmlDocument xdocPrefer = new XmlDocument();
            if (LoadUserPreference(ref optxPrefer, ref xdocPrefer) == false)
            {
                return (false);
            }

            // Same first-success-only rule for odAppliData as in ApplyPreferenceFile.
            if (odAppliData == null)
            {
                odAppliData = new OdAppliData(xdocPrefer);
            }
            return (true);
        }

        /// <summary>
        /// デフォルト設定ファイルをロードします。
        /// </summary>
        /// <returns>デフォルト設定ファイルのロードに成功した場合はtrueを返します。失敗した場合はfalseを返します。</returns>
        private bool ApplyDefaultConfigFile()
        {
            // This file is the final fallback of LoadUserProfile, and here it is loaded with no
            // recovery chain of its own. An empty path from GetDefaultConfigFilePath makes
            // File.Exists return false, so a registry failure shows up as the not-exists error.
            // The path helper is called twice, and each call reads the registry again.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameApplyDefaultConfigFile, cstrInfoMethodStart);

            // デフォルト設定ファイルの存在を確認し、無かったらNG
            if (File.Exists(GetDefaultConfigFilePath()) == false) 
            {
                iDssLog_.Error(cstrClassNameOptionManager,  cstrMethodNameApplyDefaultConfigFile, cstrErrorFileNotExists);
                return (false);
            }
            OptionXml optxConfig = new OptionXml(GetDefaultConfigFilePath());
            XmlDocument xdocConfig = new XmlDocument();
            if (optxConfig.FileLoad(out xdocConfig) == false)
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyDefaultConfigFile, cstrErrorFailedFileLoad);
                return (false);
            }

            // odDefaultData is built only on the first success; later calls reload and validate
            // the file but keep the existing object.
            if (odDefaultData == null)
	        {                   // プロファイルのロードに成功した。
		        odDefaultData = new OdDefaultData(xdocConfig);
	        }
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameApplyDefaultConfigFile, cstrInfoMethodEnd);
            return (true);
        }

        /// <summary>
        /// デフォルト個人設定ファイルをロードします。
        /// </summary>
        /// <returns>デフォルト個人設定ファイルのロードに成功した場合はtrueを返します。失敗した場合はfalseを返します。</returns>
        private bool ApplyDefaultPreferenceFile()
        {
            // Mirror of ApplyDefaultConfigFile for the default preference file, filling
            // odDefaultAppliData only if it is still null. An empty path again surfaces as the
            // not-exists error.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameApplyDefaultPreferenceFile, cstrInfoMethodStart);

            // デフォルト設定ファイルの存在を確認し、無かったらNG
            if (File.Exists(GetDefaultPreferenceFilePath()) == false)
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyDefaultPreferenceFile, cstrErrorFileNotExists);
                return (false);
            }
            OptionXml optxPrefer = new OptionXml(GetDefaultPreferenceFilePath());
            XmlDocument xdocPrefer = new XmlDocument();
            if (optxPrefer.FileLoad(out xdocPrefer) == false)
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameApplyDefaultPreferenceFile, cstrErrorFailedFileLoad);
                return (false);
            }

            if (odDefaultAppliData == null)
            {                   // プロファイルのロードに成功した。
                odDefaultAppliData = new OdDefaultAppliData(xdocPrefer);
            }
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameApplyDefaultPreferenceFile, cstrInfoMethodEnd);
            return (true);
        }

        /// <summary>
        /// 本ツールの管理方式を取得します。
        /// </summary>
        /// <param name="emSysMgt">管理方式を格納する。</param>
        /// <returns>本ツールの管理方式の取得に成功した場合はtrueを返します。失敗した場合はfalseを返します。</returns>
        protected bool GetSystemManagementType(out SystemManagementType emSysMgt)
        {
            // Maps two registry values under the install key to a SystemManagementType. emSysMgt
            // is set to None first, so it has a value on every return path.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetSystemManagementType, cstrInfoMethodStart);
            emSysMgt = SystemManagementType.None;
            RegistryKey rk = null;
            try
            {
                // A missing key gives null and a plain false. The finally closes rk on every path,
                // including the early returns.
                rk = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerProInstall);
                //レジストリが存在しない場合はエラー
                if (rk == null) 
                {
                    return false;
                }
                // A missing value makes GetValue return null and ToString throw, which the catch
                // turns into a fatal log and false. A non-numeric value fails TryParse and returns
                // false with no log entry.
                UInt32 uiInstallMode;
                //レジストリから読み込んだ値をキーへ変換できない場合はエラー
                if (UInt32.TryParse(rk.GetValue(cstrRegValInstallMode).ToString(), out uiInstallMode) == false) 
                {
                    return false;
                }
                UInt32 uiConfigManagementMode;

                //レジストリから読み込んだ値をキーへ変換できない場合はエラー
                if (UInt32.TryParse(rk.GetValue(cstrRegValConfigManagementMode).ToString(), out uiConfigManagementMode) == false) 
                {
                    return false;
                }
                //ネットワーク接続されたローカルシステムの場合
                if ((uiInstallMode == (UInt32)InstallMode.NetworkClient) && (uiConfigManagementMode == (UInt32)ConfigurationFileManagementMode.LocalSystemWorkgroup)) 
                {
                    emSysMgt = SystemManagementType.WorkgroupSystem;
                }
	            //ネットワーク接続されたリポジトリの場合
                else if ((uiInstallMode == (UInt32)InstallMode.NetworkClient) && (uiConfigManagementMode == (UInt32)ConfigurationFileManagementMode.Repository))
                    
                {
                    emSysMgt = SystemManagementType.RepositoryService;
                }
                //ネットワーク接続されていないユーザモード使用のスタンドアローンの場合
                else if (uiConfigManagementMode == (UInt32)ConfigurationFileManagementMode.LocalSystemStandAlone) 
                {
                    emSysMgt = SystemManagementType.StandaloneSystemIndividual;
                }
                //ネットワーク接続されていないグループモード使用のスタンドアローンの場合
                else if (uiConfigManagementMode == (UInt32)ConfigurationFileManagementMode.GroupingMode)   
                {
                    emSysMgt = SystemManagementType.StandaloneSystemAllUser;
                }

                // Checks run in order. The two network modes require InstallMode.NetworkClient,
                // while the two standalone modes match on the management mode alone; for example,
                // NetworkClient with LocalSystemStandAlone gives StandaloneSystemIndividual. Any
                // other combination leaves None yet still returns true, so a true result can carry
                // None.
                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetSystemManagementType, cstrInfoMethodEnd);
                return (true);
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameGetSystemManagementType, cstrFatalRegistry);
                return (false);
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
            }

        }

        /// <summary>
        /// デフォルト設定ファイルのパスを取得します。
        /// </summary>
        /// <returns>デフォルト設定ファイルのパスを返します。取得に失敗した場合はstring.Emptyを返します。</returns>
        private string GetDefaultConfigFilePath()
        {
            // Builds the install path, a backslash, and cstrDefaultConfigFile from the Path value
            // under the module's install key. emSysMode_ selects the key for typeDM, typeTM and
            // typeMT. Any other mode leaves rk null and returns string.Empty, as does a missing or
            // empty Path value. Example: a Path value of C:\App yields C:\App\ followed by the
            // file name.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetDefaultConfigFilePath, cstrInfoMethodStart);
            try
            {
                RegistryKey rk = null;
                //DictationModuleで使用されていた場合
                if (emSysMode_ == ModuleType.typeDM)   
                {
                    rk = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerDictationModuleInstall);
                }
                //TranscriptionModuleで使用されていた場合
                else if (emSysMode_ == ModuleType.typeTM)   
                {
                    rk = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerTranscriptionModuleInstall);
                }
                //SCPで使用されていた場合
                else if (emSysMode_ == ModuleType.typeMT)   
                {
                    rk = Registry.LocalMachine.OpenSubKey(cstrRegKeySCPInstall);
                }

                // レジストリが存在しなかったらエラー復帰
                if (rk == null)
                {
                    return string.Empty;
                }
                // The cast to String throws when the value is stored as another type; the catch
                // turns that into a fatal log and string.Empty.
                String strTemp = (String)rk.GetValue(cstrRegValPath);

                // パス取得がおかしけかったらエラー復帰
                if (String.IsNullOrEmpty(strTemp))
                {
                    return string.Empty;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append(strTemp);
                sb.Append(@"\");
                sb.Append(cstrDefaultConfigFile);

                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetDefaultConfigFilePath, cstrInfoMethodEnd);
                return (sb.ToString());
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameGetDefaultConfigFilePath, cstrFatalRegistry);
                return (string.Empty);
            }
        }

        /// <summary>
        /// ローカルユーザーの設定ファイルのパスを取得します。
        /// </summary>
        /// <returns>ローカルユーザの設定ファイルのパスを返します。取得に失敗した場合はstring.Emptyを返します。</returns>
        private string GetUserLocalConfigFilePath()
        {
            // Returns the per-user configuration path inside the folder given by
            // GetMinozaProfileBasePath, creating that folder if needed. The user name and
            // cstrExtension are appended with no separator, so the result names a file inside the
            // folder only when the base path ends in a separator.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetUserLocalConfigFilePath, cstrInfoMethodStart);

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(GetMinozaProfileBasePath(cstrProfileLocationFolderName));
                // ローカルフォルダが存在しなければ作成
                if (Directory.Exists(sb.ToString()) == false) 
                {
                    Directory.CreateDirectory(sb.ToString());
                }
                sb.Append(Environment.UserName);
                sb.Append(cstrExtension);

                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetUserLocalConfigFilePath, cstrInfoMethodEnd);
                return (sb.ToString());
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameGetUserLocalConfigFilePath, cstrFatalCfgAccess);
                return (string.Empty);
            }
        }

        /// <summary>
        /// システムのローカル設定ファイルのパスを取得します。
        /// </summary>
        /// <returns>システムのローカル設定ファイルのパスを返します。取得に失敗した場合はstring.Emptyを返します。</returns>
        private string GetAllUserLocalConfigFilePath()
        {
            // Machine-wide counterpart: common application data plus cstrApplicationPath is
            // created if missing, then the machine name and cstrExtension are appended directly.
            // The pieces form a nested path only if cstrApplicationPath supplies the separators at
            // both ends.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetAllUserLocalConfigFilePath, cstrInfoMethodStart);
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                sb.Append(cstrApplicationPath);

                // ローカルフォルダが存在しなければ作成
                if (Directory.Exists(sb.ToString()) == false) 
                {
                    Directory.CreateDirectory(sb.ToString());
                }
                sb.Append(Environment.MachineName);
                sb.Append(cstrExtension);

                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetAllUserLocalConfigFilePath, cstrInfoMethodEnd);
                return (sb.ToString());
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameGetAllUserLocalConfigFilePath, cstrFatalCfgAccess);
                return (string.Empty);
            }
        }

        /// <summary>
        /// カスタム設定ファイルのパスを取得します。
        /// </summary>
        /// <returns>カスタム設定ファイールのパスを返します。取得に失敗した場合はstring.Emptyを返します。</returns>
        private string GetCustomConfigFilePath()
        {
            // Only typeDM reads the dictation key; every other mode, typeMT included, reads the
            // transcription key. OpenSubKey returns null for a missing key, and the GetValue call
            // that follows then throws. The catch reports that as a registry error and returns
            // string.Empty.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetCustomConfigFilePath, cstrInfoMethodStart);
            try
            {
                RegistryKey rk;
                if (emSysMode_ == ModuleType.typeDM) //DictationModuleで使用されていた場合
                {
                    rk = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerDictationModuleInstall);
                }
                else        //TranscriptionModuleで使用されていた場合
                {
                    rk = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerTranscriptionModuleInstall);
                }

                String strTemp = (String)rk.GetValue(cstrRegValPath);

                if (String.IsNullOrEmpty(strTemp))	// パス取得がおかしけかったらエラー復帰
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();
                sb.Append(strTemp);
                sb.Append(@"\");
                sb.Append(cstrCustomConfigFile);
                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetCustomConfigFilePath, cstrInfoMethodEnd);
                return (sb.ToString());
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameGetCustomConfigFilePath, cstrFatalRegistry);
                return (string.Empty);
            }
        }

        /// <summary>
        /// 個人設定ファイルのパスを取得します。
        /// </summary>
        /// <returns>個人設定ファイルのパスを返します。取得に失敗した場合はstring.Emptyを返します。</returns>
        private string GetPreferenceFilePath()
        {
            // Preference path: the profile base folder, created if absent, with cstrPreferenceFile
            // appended directly. Callers in this class see an empty return as a missing file,
            // because File.Exists returns false for it.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetPreferenceFilePath, cstrInfoMethodStart);
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(GetMinozaProfileBasePath(cstrProfileLocationFolderName));
                // ローカルフォルダが存在しなければ作成
                if (Directory.Exists(sb.ToString()) == false) 
                {
                    Directory.CreateDirectory(sb.ToString());
                }
                sb.Append(cstrPreferenceFile);
                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetPreferenceFilePath, cstrInfoMethodEnd);
                return (sb.ToString());	
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameGetPreferenceFilePath, cstrFatalPreferenceAccess);
                return (string.Empty);
            }
        }

        /// <summary>
        /// デフォルト個人設定ファイルのパスを取得します。
        /// </summary>
        /// <returns>デフォルト個人設定ファイルのパスを返します。取得に失敗した場合はstring.Emptyを返します。</returns>
        private string GetDefaultPreferenceFilePath()
        {
            // Same key selection as GetCustomConfigFilePath, with cstrDefaultPreferenceFile
            // appended. This path is both the seed for a missing preference file and the last
            // fallback in LoadUserPreference.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetDefaultPreferenceFilePath, cstrInfoMethodStart);
            try
            {
                RegistryKey rk;
                if (emSysMode_ == ModuleType.typeDM) //DictationModuleで使用されていた場合
                {
                    rk = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerDictationModuleInstall);
                }
                else        //TranscriptionModuleで使用されていた場合
                {
                    rk = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerTranscriptionModuleInstall);
                }

                String strTemp = (String)rk.GetValue(cstrRegValPath);
                if (String.IsNullOrEmpty(strTemp))	// パス取得がおかしけかったらエラー復帰
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();
                sb.Append(strTemp);
                sb.Append(@"\");
                sb.Append(cstrDefaultPreferenceFile);
                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetDefaultPreferenceFilePath, cstrInfoMethodEnd);
                return (sb.ToString());  
            }
            catch (Exception)
            {
                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetDefaultPreferenceFilePath, cstrFatalPreferenceAccess);
                return (string.Empty);
            }
        }

        #region Repository関連

        /// <summary>
        /// WindowsでネットワークにWNetConnectionを発生させる。
        /// </summary>
        /// <param name="remotePath">例 "\\\\127.0.0.1\\c$"</param>
        private void ShowLogin(string remotePath)
        {
            // 未設定なら何もしない
            if (remotePath.Length == 0)
            {
                // An empty path does nothing, and the method never reports whether a connection
                // was made.
                return;
            }

            // bufSize and sbAccessName receive the access name WNetUseConnection may return; both
            // are discarded afterwards.
            int bufSize = 64;
            // These are the Win32 values for a disk resource and for letting the system prompt the
            // user interactively, for example for credentials.
            const int RESOURCETYPE_DISK = 1;
            const int CONNECT_INTERACTIVE = 8;
            StringBuilder sbAccessName = new StringBuilder(bufSize);
            UInt32 iResult;
            var structUri = new IOptionManager.NETRESOURCE();
            structUri.dwType = RESOURCETYPE_DISK;
            structUri.lpLocalName = null;
            structUri.lpRemoteName = remotePath;

            // 絶対pathのケース"\\127.0.0.1\c$\"も有効にし、"\\127.0.0.1\c$"に変えて、
            // Windows APIに渡す
            if (remotePath[remotePath.Length - 1] == '\\')
            {
                structUri.lpRemoteName = remotePath.Substring(0, remotePath.Length - 1);
            }
            structUri.lpProvider = null;

            // iResult is not examined. CheckExistence judges the outcome afterwards by testing the
            // directory again.
            IOptionManager.WNetUseConnection(
                IntPtr.Zero,
                ref structUri,
                "",
                "",
                CONNECT_INTERACTIVE,
                sbAccessName,
                ref bufSize,
                out iResult
                );
        }

        /// <summary>
        /// ネットワークドライブならば、UNCを返す。失敗したら、コピーしたパスを返す。
        /// UNCなら、それを返す。
        /// </summary>
        /// <param name="remotePath"></param>
        /// <returns></returns>
        private string GetUri(string remotePath)
        {
            // Returns the UNC form for a path on a mapped drive and the input unchanged otherwise;
            // an empty path returns an empty string.
            if (remotePath.Length == 0)
            {
                return ("");
            }
            // sb starts as a copy of remotePath, so every path that skips the mapping lookup
            // returns the input as given.
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(remotePath);
            try
            {
                // A drive path such as Z:\repo parses as a file URI with an empty Host. A UNC path
                // has the server as Host and so is returned unchanged.
                Uri uri = new Uri(remotePath);
                if (String.IsNullOrEmpty(uri.Host))
                {
                    // DriveInfoで確認
                    DriveInfo drvInfo = new DriveInfo(uri.LocalPath.Substring(0, 1));
                    // The mapping is looked up only when DriveInfo reports NoRootDirectory for the
                    // drive letter; other drive types keep the original path.
                    if (drvInfo.DriveType == DriveType.NoRootDirectory)
                    {
                        UInt32 uiLength = (UInt32)sb.Capacity;
                        // WNetGetConnection writes the remote name of the two-character drive,
                        // such as Z:, into sb. Example: Z: mapped to \\srv\share with LocalPath
                        // Z:\repo gives \\srv\share plus \repo, that is \\srv\share\repo.
                        IOptionManager.WNetGetConnection(uri.LocalPath.Substring(0, 2), sb, ref uiLength);
                        if (sb.ToString().Substring(0, 2) == @"\\")
                        {
                            sb.Append(uri.LocalPath.Substring(2, uri.LocalPath.Length - 2));
                        }
                        else
                        {
                            // A result that does not start with two backslashes counts as a
                            // failure, and sb is reset to the original path.
                            iDssLog_.Fatal(cstrClassNameOptionManager, "ShowLogin", "WNetGetConnectionが失敗した。");
                            sb.Remove(0, sb.Length);
                            sb.Append(remotePath);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions, such as a relative path that Uri cannot parse, are logged, and
                // whatever sb holds at that point is returned.
                iDssLog_.Fatal(cstrClassNameOptionManager, "ShowLogin", ex.Message);
            }
            return (sb.ToString());
        }

        /// <summary>
        /// ドライブレターを使わないパス表記かを判定する
        /// </summary>
        /// <param name="strDirPath"></param>
        /// <returns></returns>
        private bool CheckPathIsUnc(String strDirPath)
        {
            if (String.IsNullOrEmpty(strDirPath) == true)
            {
                return false;
            }
            try
            {
                // Relies on Uri.IsUnc. \\server\share parses as UNC, while a drive path such as
                // Z:\x parses as a file URI that is not UNC. A relative path throws
                // UriFormatException and yields false.
                Uri uriCheck = new Uri(strDirPath);
                if (uriCheck.IsUnc == true)
                {
                    return (true);
                }
            }
            catch (ArgumentException)  // 引数の塊で存在しないパス指定したら、ArgException
            {
                return (false);
            }
            catch (UriFormatException)
            {
                return (false);
            }
            return (false);
        }

        /// <summary>
        /// ドライブレターを使われたパスをUNCパスに変換する
        /// </summary>
        /// <param name="path">ドライブレターを使われたパス</param>
        /// <param name="uncPath">Ex.\\W2Ksrv\music</param>
        /// <returns></returns>
        private bool GetUNCPath(String path, ref String uncPath)
        {
            // Three outcomes. An input that is already UNC is copied through and true is returned.
            // A drive path whose mapping resolves to UNC gets that remote name with exactly one
            // trailing backslash, and true. Otherwise uncPath is the input and the result is
            // false.
            if (CheckPathIsUnc(path))
            {
                uncPath = path;
            }
            else
            {
                StringBuilder sb = new StringBuilder(1024);
                UInt32 capacity = (UInt32)sb.Capacity;
                
                // Only the drive letter and colon are passed to WNetGetConnection. Example:
                // Z:\data mapped to \\srv\share puts \\srv\share\ in uncPath. A path shorter than
                // two characters makes Substring throw.
                IOptionManager.WNetGetConnection(path.Substring(0, 2), sb, ref capacity);
                if (CheckPathIsUnc(sb.ToString()))
                {
                    uncPath = sb.ToString().TrimEnd('\\');
                    uncPath += '\\';
                    return (true);
                }
                else
                {
                    uncPath = path;
                    return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// 指定したフォルダが存在するか
        /// </summary>
        /// <param name="path">フォルダのパス</param>
        /// <returns>フォルダが存在したらtrue。</returns>
        private bool CheckExistence(String path)
        {
            // Dictation and transcription modules validate without creating anything: network
            // paths are checked share by share, and local paths must already exist. Other modules
            // may trigger a network login and create the folder.
            if ((emSysMode_ == ModuleType.typeDM) || (emSysMode_ == ModuleType.typeTM))
            {
                if (IsNetwork(path))
                {
                    // UNCの厳格なチェック
                    string uncPath = string.Empty;
                    if (GetUNCPath(path, ref uncPath))
                    {
                        // UNCの"\\"の後1文字でも、その\が見つかれば、"\\W2ksrv\newfolder\"といけてる。IPは不正ですが。
                        int i = uncPath.Substring(2).IndexOf(@"\");
                        if (i < 0)
                        {
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, cstrErrorNotAccess);
                            return (false);
                        }
                        // j is the share name's length: the offset of the next backslash after the
                        // share starts, or the rest of the string when the share is last. Example:
                        // \\srv\share\dir gives j = 5, and \\srv\share gives temp = share, also j
                        // = 5. An empty share, as in \\srv\, fails.
                        int j = uncPath.Substring(2 + i + 1).IndexOf(@"\");
                        if (j < 0)
                        {
                            string temp = uncPath.Substring(2 + i + 1);
                            if (temp.Length > 0)
                            {
                                j = temp.Length;
                            }
                            else
                            {
                                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, "Not Access2");
                                return (false);
                            }
                        }

                        // share名までのフォルダが存在するか
                        string uncShare = uncPath.Substring(0, 2 + i + j + 1);
                        // uncShare spans 2 + i + j + 1 characters, covering server and share.
                        // Example: \\srv\share\dir gives 2 + 3 + 5 + 1 = 11 characters, which is
                        // \\srv\share. A missing share is an access failure.
                        if (!Directory.Exists(uncShare))
                        {
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, "Not Access3");
                            return (false);
                        }

                        // フォルダがあればOK,configで、フォルダが存在しないというトラップを作っておく
                        // 仕様は、Repositoryフォルダが存在しなくても、メッセージを出さず起動する。
                        if (!Directory.Exists(uncPath))
                        {
                            // A missing folder below an existing share is not a failure: it sets
                            // folderExist to false and falls through to return true.
                            folderExist = false;
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, cstrErrorDirectoryNotExists);
                        }
                    }
                    else
                    {
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, "Not Access4");
                        return (false);
                    }
                }
                else // ローカルの場合
                {
                    if (!Directory.Exists(path))
                    {
                        // Locally, a missing folder is a failure and also clears folderExist,
                        // which GetRepositoryConfigFilePath reads to choose retNoFile over
                        // retErrAccess.
                        folderExist = false;
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, "directory not exists2");
                        return (false);
                    }
                }
            }
            else
            {
                // 在るかチェック
                if (!Directory.Exists(path))
                {
                    // The login and create attempt is skipped when _bNotification is set or once
                    // firstLogin is true. After that, a missing folder is simply a failure.
                    bool getFolder = false;
                    // AD認証ログインが必要ならば表示させるステートメント
                    if ((!_bNotification) && (!firstLogin))
                    {
                        this.ShowLogin(path);

                        // この段階でディレクトリの有無をチェック、無ければ作成している。
                        if (Directory.Exists(path))
                        {
                            getFolder = true;
                        }
                        else
                        {
                            try
                            {
                                // Creation errors are swallowed; getFolder stays false and the
                                // failure is reported below.
                                Directory.CreateDirectory(path);
                                getFolder = true;
                            }
                            catch (System.Exception) { }
                        }
                        firstLogin = true;
                    }

                    if (!getFolder)
                    {
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorNotAccess);
                        return (false);
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Repository上の構成ファイルのパスを取得します。
        /// </summary>
        /// <param name="strTargetName">ユーザ名（例 normal）</param>
        /// <param name="strRepositoryConfigPath">格納したRepository上の構成ファイルのパス</param>
        /// <returns>取得成功した場合はtrueを返します。失敗した場合はfalseを返します。</returns>
        private bool GetRepositoryConfigFilePath(string strTargetName, out string strRepositoryConfigPath)
        {
            // Resolves the repository profile path for strTargetName and leaves the outcome in
            // strRepositoryConfigPath, _emInitializeState and the write-state fields. The steps
            // are: registry path, GetUri, CheckExistence, an optional redirect, the user or group
            // subfolder, then file, attribute, write, parse and enable checks.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrInfoMethodStart);

            strRepositoryConfigPath = string.Empty;
            RegistryKey rk = null;
            try
            {
                // 書き込みモードで開けなければ、読み取りモードで開く。
                // Write access is needed only when a redirect file forces the stored path to be
                // updated. Without it, the key still opens for reading.
                try
                {
                    rk = Registry.LocalMachine.OpenSubKey(
                        cstrRegKeyDSSPlayerProInstallRepository, true);
                }
                catch (System.Exception)
                {
                    // If the key is missing, both calls give null, and the following GetValue
                    // throws into the outer catch.
                    rk = Registry.LocalMachine.OpenSubKey(
                        cstrRegKeyDSSPlayerProInstallRepository);
                }
                //Repositoryのパスを取得
                string tempPath = (string)rk.GetValue(cstrRegValPath);
                if (string.IsNullOrEmpty(tempPath))       // パス取得がおかしかったらエラー復帰
                {
                    return (false);
                }
                // Mapped drive letters are turned into UNC paths before the existence check.
                tempPath = GetUri(tempPath);
               
                // folderExist, set to false by CheckExistence for a missing folder, separates
                // retNoFile from retErrAccess.
                if (!CheckExistence(tempPath))
                {
                    if (folderExist)
                    {
                        _emInitializeState = Return.retErrAccess;
                    }
                    else
                    {
                        _emInitializeState = Return.retNoFile;
                    }
                    return (false);
                }

                // 記述された新パスが指定パスならば、レジストリを変更し再取得。
                StringBuilder oldFileDir = new StringBuilder(tempPath);
                oldFileDir.Append(@"\");
                oldFileDir.Append(cstrRedirectFile);

                // 移動先のパスの記述を確認。
                if (File.Exists(oldFileDir.ToString()))
                {
                    XmlDocument xmlDocRedirect = new XmlDocument();
                    xmlDocRedirect.XmlResolver = null;
                    // XmlResolver is null, so external references in the redirect document are not
                    // resolved while loading.
                    xmlDocRedirect.Load(oldFileDir.ToString());

                    // 新パスを取得。
                    string newFileDir = xmlDocRedirect.SelectSingleNode(cstrNewRepositoryXPath).InnerText;
                    // A missing node makes SelectSingleNode return null and the InnerText access
                    // throw into the outer catch. An empty value is logged and returns false.
                    if (string.IsNullOrEmpty(newFileDir))
                    {
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorInvalidstrNewRepositoryPath);
                        return (false);
                    }

                    // 新パスの格納と次処理
                    try
                    {
                        // The new path is written to the registry and the method calls itself. The
                        // next pass reads the path again and follows any further redirect file at
                        // the new location too. If the key was opened read-only, SetValue throws,
                        // and repositoryPathChangeSccess is cleared before false is returned.
                        rk.SetValue(cstrRegValPath, newFileDir);
                        rk.Close();

                        iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrInfoMethodEnd);
                        return GetRepositoryConfigFilePath(strTargetName, out strRepositoryConfigPath);
                    }
                    catch (Exception)
                    {
                        repositoryPathChangeSccess = false;
                    }
                    return false;
                }
                else
                {
                    string strUserOrGroupPath = string.Empty;
                    // Group management uses the group profile folder and every other category uses
                    // the user profile folder, both under the repository path.
                    if (_emUserManagementCategory == UserManagementCategory.Group)
                    {
                        strUserOrGroupPath = Path.Combine(tempPath, cstrGroupProfilePath);
                    }
                    else
                    {
                        strUserOrGroupPath = Path.Combine(tempPath, cstrUserProfilePath);
                    }

                    // isRepositoryWriteEnabled is local to this pass, while repositoryWriteEnabled
                    // is the field other code sees.
                    bool isRepositoryWriteEnabled = true;
                    if (!Directory.Exists(strUserOrGroupPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(strUserOrGroupPath);
                        }
                        catch (Exception)
                        {
                            // 書き込み不可を表明する
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorFileIO);
                            repositoryWriteEnabled = false;
                            isRepositoryWriteEnabled = false;
                        }
                    }
                    
                    //オプション設定ファイルのパスを作成
                    string strConfigFilePath = Path.Combine(strUserOrGroupPath,
                        strTargetName + cstrExtension);

                    // A missing file, or a subfolder that could not be created, returns false with
                    // retNoFile but still hands back the intended path. Example: target normal
                    // gives normal plus cstrExtension inside that subfolder.
                    if ((!isRepositoryWriteEnabled) || (File.Exists(strConfigFilePath) == false))
                    {
                        // 不完全な存在確認
                        if ((isRepositoryWriteEnabled) && (!CheckFolderAccessRight(strUserOrGroupPath)))
                        {
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorFileIO);
                            repositoryWriteEnabled = false;
                        }

                        //設定保存ファイルがない場合form側へ新規作成する表示
                        _emInitializeState = Return.retNoFile;
                        strRepositoryConfigPath = strConfigFilePath;
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorFileNotExsistsConfigurationFile);
                        return (false);
                    }

                    try
                    {
                        // Only ReadOnly is cleared and other attributes are kept. Success marks
                        // the repository writable; failure does not stop the load.
                        FileAttributes fa = File.GetAttributes(strConfigFilePath);
                        // ReadOnly属性を取り除いて保存
                        fa &= ~FileAttributes.ReadOnly;
                        File.SetAttributes(strConfigFilePath, fa);

                       repositoryWriteEnabled = true;
                    }
                    catch (Exception)
                    {
                        // リポジトリフォルダが変更されたケースに対応
                        // 書き込み不可を表明する
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorFileIO);
                        repositoryWriteEnabled = false;
                    }

                    // writeOpenFileSuccess keeps WriteCheck's result, and when it is false,
                    // repositoryWriteEnabled is set to true again.
                    writeOpenFileSuccess = WriteCheck(strConfigFilePath);
                    // もしもロード失敗したらまた戻すよう
                    if (!writeOpenFileSuccess)
                    {
                        repositoryWriteEnabled = true;
                    }

                    XmlDocument xdocConfig = new XmlDocument();
                    OptionXml optxConfig = new OptionXml(strConfigFilePath);
                    // An unreadable profile is deleted and reported as retNoFile with the path
                    // returned, the same outcome as a missing file.
                    if (optxConfig.FileLoad(out xdocConfig) == false)
                    {
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, "Repository上のProfileが壊れていると判断し削除する");
                        File.Delete(strConfigFilePath);
                        _emInitializeState = Return.retNoFile;
                        strRepositoryConfigPath = strConfigFilePath;
                        return (false);
                    }

                    // 取り込んだプロファイル内のDisabledを見る。
                    // 予約語で、Profile内の特定の情報が見れる
                    XmlNode authorNode;
                    // Author is checked in the dictation module and Transcriptionist in the
                    // transcription module; any other module returns false with no state change.
                    if (emSysMode_ == ModuleType.typeDM)
                    {
                        authorNode = xdocConfig.SelectSingleNode(@"/Profile/IdInformation/Property/Author");
                    }
                    else if (emSysMode_ == ModuleType.typeTM)
                    {
                        authorNode = xdocConfig.SelectSingleNode(@"/Profile/IdInformation/Property/Transcriptionist");
                    }
                    else
                    {
                        return false;
                    }

                    //attributeがenableがなかったら
                    XmlAttribute enableAttribute = authorNode.Attributes["enable"];
                    // A node without an enable attribute returns false without setting
                    // _emInitializeState or the output path. A missing node throws into the outer
                    // catch.
                    if ( enableAttribute == null) 
                    {
                        return (false);
                    }

                    // Only the exact text 0 marks the profile disabled, giving retErrParam
                    // together with the path. Any other value, such as 1, passes.
                    if (String.Compare(enableAttribute.Value,"0") == 0)
                    {
                        _emInitializeState = Return.retErrParam;
                        strRepositoryConfigPath = strConfigFilePath;
                        return (false);
                    }
              
                    strRepositoryConfigPath = strConfigFilePath;

                    iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrInfoMethodEnd);
                    return (true);
                }
            }
            catch (Exception excExcep)
            {
                // Every unexpected exception, including a missing registry key or XML node, is
                // logged and turned into false, and the finally then closes rk.
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrFatalRegistry, excExcep);
                return (false);
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
            }
        }
     
        #endregion
    }
}
