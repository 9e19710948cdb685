/*
 * Result codes of Initialize; only retSuccess means all four loads succeeded.
 */
namespace RemoteSystemCommunicator
{
    /// <summary>
    /// 処理結果
    /// </summary>
    public enum Return
    {
        retSuccess,
        retErr,
        retErrParam,
        retErrAccess,
        retNoFile,
    }
}
