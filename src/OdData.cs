/*
 * Wraps a loaded XmlDocument in four thin types, one per kind of settings file, so callers can
 * tell a profile from a preference or a default by its type. All four read values through the same
 * XPath lookup in the base class.
 */
using System.Xml;

namespace OptionManagement
{
    /// <summary>
    /// ロードした設定 (XmlDocument) を持ち、XPathで設定値を読ませる。
    /// </summary>
    public abstract class OdBaseData
    {
        public readonly XmlDocument xdocData;

        protected OdBaseData(XmlDocument xdoc)
        {
            xdocData = xdoc;
        }

        /// <summary>
        /// 設定値のテキストを取得します。
        /// </summary>
        /// <returns>ノードのテキスト。ノードが無い場合はnull。</returns>
        public string GetText(string strXPath)
        {
            // SelectSingleNode returns only the first match, so an XPath that hits several nodes
            // yields the first one's text. InnerText joins the text of all descendants.
            XmlNode node = xdocData.SelectSingleNode(strXPath);
            return ((node == null) ? null : node.InnerText);
        }
    }

    /// <summary>プロファイル(設定ファイル)</summary>
    public class OdData : OdBaseData
    {
        public OdData(XmlDocument xdoc) : base(xdoc) { }
    }

    /// <summary>個人設定ファイル</summary>
    public class OdAppliData : OdBaseData
    {
        public OdAppliData(XmlDocument xdoc) : base(xdoc) { }
    }

    /// <summary>デフォルト設定ファイル</summary>
    public class OdDefaultData : OdBaseData
    {
        public OdDefaultData(XmlDocument xdoc) : base(xdoc) { }
    }

    /// <summary>デフォルト個人設定ファイル</summary>
    public class OdDefaultAppliData : OdBaseData
    {
        public OdDefaultAppliData(XmlDocument xdoc) : base(xdoc) { }
    }
}
