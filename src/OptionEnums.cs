namespace OptionManagement
{
    /// <summary>
    /// 本ライブラリを使うモジュール
    /// </summary>
    public enum ModuleType
    {
        typeDM,     // Dictation Module
        typeTM,     // Transcription Module
        typeMT,     // System Configuration Tool
    }

    /// <summary>
    /// 本ツールの管理方式
    /// </summary>
    public enum SystemManagementType
    {
        None,
        WorkgroupSystem,
        RepositoryService,
        StandaloneSystemIndividual,
        StandaloneSystemAllUser,
    }

    /// <summary>
    /// インストール方式 (レジストリには数値で書かれる)
    /// </summary>
    public enum InstallMode : uint
    {
        StandAlone = 0,
        NetworkClient = 1,
    }

    /// <summary>
    /// 設定ファイルの管理方式 (レジストリには数値で書かれる)
    /// </summary>
    public enum ConfigurationFileManagementMode : uint
    {
        LocalSystemStandAlone = 0,
        LocalSystemWorkgroup = 1,
        GroupingMode = 2,
        Repository = 3,
    }

    /// <summary>
    /// Repository 上のプロファイルの区分
    /// </summary>
    public enum UserManagementCategory
    {
        User,
        Group,
    }

    /// <summary>
    /// 使用中の設定ファイル
    /// </summary>
    public enum UseConfigFile
    {
        Normal,
        Default,
    }

    /// <summary>
    /// ファイルを開いた結果。後の値ほど優先度が高い (高い方が保持される)
    /// </summary>
    public enum OpenProfileStatusCode
    {
        NORMAL,
        LASTTIME_SETTINGWASFAILED,
        LOAD_BACKUPFILE,
        LOAD_DEFAULTFILE,
        LOAD_FAIL,
    }
}
