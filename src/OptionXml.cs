/*
 * Names the marker files that sit beside one settings path and loads that path as XML. Every open
 * or parse failure becomes a false result instead of an exception.
 */
using System;
using System.IO;
using System.Xml;

namespace OptionXML
{
    /// <summary>
    /// 設定ファイル1つと、その復旧に使うファイル名を持つ。ファイルへの書き込みはしない。
    /// </summary>
    public class OptionXml
    {
        public readonly string strFilePath;
        /// <summary>起動が完了しなかった時に残る印</summary>
        public readonly string strErrorFilePath;
        /// <summary>印を報告済みにした名前</summary>
        public readonly string strErrorFilePathMesDone;
        /// <summary>ロードに失敗したファイルの写しの拡張子</summary>
        public readonly string strErrorExtension2 = ".err2";
        /// <summary>バックアップの拡張子</summary>
        public readonly string strBackupExtension = ".bak";

        public OptionXml(string strPath)
        {
            strFilePath = strPath;
            // The suffixes are appended rather than swapped: Preference.xml gives
            // Preference.xml.err and Preference.xml.err.done.
            strErrorFilePath = strPath + ".err";
            strErrorFilePathMesDone = strErrorFilePath + ".done";
        }

        /// <summary>
        /// ファイルをロードします。外部のDTD・エンティティは読まない。
        /// </summary>
        /// <returns>ロードできた場合true。無い・壊れている場合false。</returns>
        public bool FileLoad(out XmlDocument xdoc)
        {
            xdoc = new XmlDocument();
            // Set before Load so that no resolver is available while the document is parsed.
            xdoc.XmlResolver = null;
            try
            {
                // UNCパスはMonoのUriでは開けないため、ストリームで読む
                using (FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // FileShare.Read lets other readers keep the file open during the load but
                    // blocks anyone opening it for writing.
                    xdoc.Load(fs);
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
