/*
 * Every public level method funnels into one private Write. All levels therefore share the same
 * five-field, tab-separated layout and reach whatever listeners Trace has attached.
 */
using System;
using System.Diagnostics;

namespace DSS.DSSLogger
{
    /// <summary>
    /// ログ出力。1件を1行として System.Diagnostics.Trace に書く。
    /// (レベル, クラス名, メソッド名, メッセージ, 例外)
    /// </summary>
    public class DssLog
    {
        public void Debug(string strClassName, string strMethodName, string strMessage)
        {
            Write("DEBUG", strClassName, strMethodName, strMessage, null);
        }

        public void Error(string strClassName, string strMethodName, string strMessage)
        {
            Write("ERROR", strClassName, strMethodName, strMessage, null);
        }

        public void Error(string strClassName, string strMethodName, string strMessage, Exception excExcep)
        {
            Write("ERROR", strClassName, strMethodName, strMessage, excExcep);
        }

        public void Fatal(string strClassName, string strMethodName, string strMessage)
        {
            Write("FATAL", strClassName, strMethodName, strMessage, null);
        }

        private void Write(string strLevel, string strClassName, string strMethodName, string strMessage, Exception excExcep)
        {
            // Newlines inside the exception text, such as stack-trace lines, become spaces so each
            // entry stays on one line; with no exception the last field is empty, but its leading
            // tab is still written.
            string strException = (excExcep == null) ? string.Empty : excExcep.ToString().Replace(Environment.NewLine, " ");
            Trace.WriteLine(string.Join("\t", strLevel, strClassName, strMethodName, strMessage, strException));
        }
    }
}
