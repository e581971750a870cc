/*
 * Reads and writes a feature key XML configuration file. The file has a root element carrying a
 * version attribute, one child element per feature key setting, and an optional product_keys
 * section with one key element per hasp id and product key pair. Load turns the file into a list
 * of FeatureKeyCfg objects and a list of string pairs. Save builds a new document from the same
 * two kinds of data and overwrites the file. Enum values are stored as integers and cast back on
 * load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SELRODEX.License.Licensing.XmlNodeExtension;

namespace SELRODEX.License.Licensing.LicenseManagement.Internal
{
    /// <summary>
    /// featurekeycfg.xml解析器
    /// </summary>
    internal static class FeatureKeyCfgXmlParser
    {
        #region 字段

        /// <summary>
        /// 根节点
        /// </summary>
        private const string XmlRootNode = "feature_key_cfgs";

        /// <summary>
        /// 根节点属性
        /// </summary>
        private const string XmlRootNode_Attr_Version = "version";

        /// <summary>
        /// 功能点授权key节点
        /// </summary>
        private const string XmlFeatureKeyNode = "feature_key_cfg";

        /// <summary>
        /// 功能点授权key节点属性
        /// </summary>
        private const string XmlFeatureKeyNode_Attr_Id = "id";

        /// <summary>
        /// 功能点授权key节点属性
        /// </summary>
        private const string XmlFeatureKeyNode_Attr_ProductKey = "product_key";

        /// <summary>
        /// 功能点授权key节点属性
        /// </summary>
        private const string XmlFeatureKeyNode_Attr_KeyType = "key_type";

        /// <summary>
        /// 功能点授权key节点属性
        /// </summary>
        private const string XmlFeatureKeyNode_Attr_NetworkAddress = "network_address";

        /// <summary>
        /// 功能点授权key节点属性
        /// </summary>
        private const string XmlFeatureKeyNode_Attr_PersistenceScope = "persistence_scope";

        /// <summary>
        /// 功能点授权key节点属性
        /// </summary>
        private const string XmlFeatureKeyNode_Attr_HaspId = "hasp_id";

        /// <summary>
        /// 功能点授权key节点属性
        /// </summary>
        private const string XmlFeatureKeyNode_Attr_NlccUrl = "nlcc_url";

        /// <summary>
        /// 节点
        /// </summary>
        private const string XmlProductKeysNode = "product_keys";

        /// <summary>
        /// 节点
        /// </summary>
        private const string XmlProductKeysNode_Key = "key";

        /// <summary>
        /// 节点属性
        /// </summary>
        private const string XmlProductKeysNode_Key_Attr_HaspKeyId = "hasp_id";

        /// <summary>
        /// 节点属性
        /// </summary>
        private const string XmlProductKeysNode_Key_Attr_ProductKey = "product_key";

        #endregion

        internal static void Load(out List<FeatureKeyCfg> cfgs, out List<KeyValuePair<string, string>> productKeys,
            string cfgXmlFullPath)
        {
            // The out lists are assigned before any early return, so callers always receive
            // non-null lists. They are empty when the file is missing or unusable.
            cfgs = new List<FeatureKeyCfg>();
            productKeys = new List<KeyValuePair<string, string>>();

            // A missing file is not treated as an error; it yields empty lists.
            if (!File.Exists(cfgXmlFullPath)) return;

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(cfgXmlFullPath);
            var rootNode = xmlDoc.DocumentElement;
            if (rootNode == null) return;

            var ver = FeatureKeyCfg_Version;
            // The root must carry a version attribute or nothing is loaded. Only its presence
            // decides this; the value read into ver is not compared with the current version.
            if (!rootNode.TryGetAttributeValue(XmlRootNode_Attr_Version, ref ver)) return;

            var featureKeyNodeList = rootNode.SelectNodes(XmlFeatureKeyNode);
            if (featureKeyNodeList == null) return;
            // SelectNodes with a bare element name matches only direct child elements of the root,
            // so the cast to XmlElement holds for each item.
            foreach (XmlElement featureKeyNode in featureKeyNodeList)
            {
                //读取节点属性
                var id = 0;
                // Each local starts at 0 or empty and is passed by ref, so the extension can
                // overwrite it when the attribute is found.
                var productKey = string.Empty;
                var keyType = 0;
                var networkAddress = string.Empty;
                var persistenceScope = 0;
                var haspKeyId = string.Empty;
                var nlccUrl = string.Empty;
                featureKeyNode.TryGetAttributeValue(XmlFeatureKeyNode_Attr_Id, ref id);
                featureKeyNode.TryGetAttributeValue(XmlFeatureKeyNode_Attr_ProductKey, ref productKey);
                featureKeyNode.TryGetAttributeValue(XmlFeatureKeyNode_Attr_KeyType, ref keyType);
                featureKeyNode.TryGetAttributeValue(XmlFeatureKeyNode_Attr_NetworkAddress, ref networkAddress);
                featureKeyNode.TryGetAttributeValue(XmlFeatureKeyNode_Attr_PersistenceScope, ref persistenceScope);
                featureKeyNode.TryGetAttributeValue(XmlFeatureKeyNode_Attr_HaspId, ref haspKeyId);
                featureKeyNode.TryGetAttributeValue(XmlFeatureKeyNode_Attr_NlccUrl, ref nlccUrl);

                // The integer casts to ProtectionKeyType and UserScope are not range-checked. For
                // example, key_type="99" becomes (ProtectionKeyType)99 even if no member has that
                // value.
                var cfg = new FeatureKeyCfg
                {
                    FeatureId = id,
                    KeyType = (ProtectionKeyType) keyType,
                    NetworkKeySrvAddress = networkAddress,
                    HaspKeyId = haspKeyId,
                    PersistenceScope = (UserScope) persistenceScope,
                    NlccServerUrl = nlccUrl
                };
                cfgs.Add(cfg);
            }


            //Begin: 载入公共配置信息
            {
                var publicCfgNode = rootNode.SelectSingleNode(XmlProductKeysNode);
                // This return skips only the product key section. The feature entries already
                // added to cfgs are kept.
                if (publicCfgNode == null) return;

                var keyNodeList = publicCfgNode.SelectNodes(XmlProductKeysNode_Key);
                if (keyNodeList == null) return;
                foreach (XmlElement keyNode in keyNodeList)
                {
                    var haspKeyId = string.Empty;
                    var productKey = string.Empty;
                    keyNode.TryGetAttributeValue(XmlProductKeysNode_Key_Attr_HaspKeyId, ref haspKeyId);
                    keyNode.TryGetAttributeValue(XmlProductKeysNode_Key_Attr_ProductKey, ref productKey);

                    // Pairs with a blank id or blank product key are dropped. Duplicate ids are
                    // not merged, so two key elements with the same hasp_id produce two entries.
                    if (string.IsNullOrWhiteSpace(haspKeyId) || string.IsNullOrWhiteSpace(productKey)) continue;
                    productKeys.Add(
                        new KeyValuePair<string, string>(haspKeyId, productKey));
                }
            }
            //End: 载入公共配置信息
        }

        internal static void Save(List<FeatureKeyCfg> cfgs, List<HaspKeyProductKeyPair> productKeys,
            string cfgXmlFullPath)
        {
            // A fresh document is built, so anything in the existing file that is not in the two
            // lists is lost when it is overwritten.
            var xmlDoc = new XmlDocument();

            //Begin:创建包含指定版本号和编码类型的xml声明并形成节点
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", (new UTF8Encoding()).BodyName, null));
            //End

            var rootNode = xmlDoc.CreateElement(XmlRootNode);
            xmlDoc.AppendChild(rootNode);
            // The version written is the current FeatureKeyCfg.Version. Load requires this
            // attribute to be present.
            rootNode.SetAttributeValue(XmlRootNode_Attr_Version, FeatureKeyCfg_Version);

            foreach (var cfg in cfgs)
            {
                var node = rootNode.CreateChildElement(XmlFeatureKeyNode);
                node.SetAttributeValue(XmlFeatureKeyNode_Attr_Id, cfg.FeatureId);
                // Enums are written as integers so that Load can cast them back directly.
                node.SetAttributeValue(XmlFeatureKeyNode_Attr_KeyType, (int) cfg.KeyType);
                //失格的数据不能受理，特别是Union类型。
                node.SetAttribute(XmlFeatureKeyNode_Attr_NetworkAddress,
                    string.IsNullOrEmpty(cfg.NetworkKeySrvAddress) ? string.Empty : cfg.NetworkKeySrvAddress);
                node.SetAttributeValue(XmlFeatureKeyNode_Attr_PersistenceScope, (int) cfg.PersistenceScope);
                // Feature elements get no product_key attribute. Product keys are saved only in
                // the product_keys section.
                node.SetAttribute(XmlFeatureKeyNode_Attr_HaspId, cfg.HaspKeyId);
                node.SetAttribute(XmlFeatureKeyNode_Attr_NlccUrl, cfg.NlccServerUrl);
            }

            //Begin: 保存公共配置信息
            var commonCfgsNode = rootNode.CreateChildElement(XmlProductKeysNode);
            // Pairs are written in list order with no filtering. A pair with a blank id would be
            // written here and then skipped by Load.
            foreach (var nvp in productKeys)
            {
                var keyNode = commonCfgsNode.CreateChildElement(XmlProductKeysNode_Key);
                keyNode.SetAttribute(XmlProductKeysNode_Key_Attr_HaspKeyId, nvp.HaspKeyId);
                keyNode.SetAttribute(XmlProductKeysNode_Key_Attr_ProductKey, nvp.ProductKey);
            }
            //End: 保存公共配置信息

            xmlDoc.Save(cfgXmlFullPath);
        }

        /// <summary>
        /// As a static field initializer, this value is set before either method first runs, even
        /// though it is declared at the end of the class.
        /// </summary>
        private static readonly Version FeatureKeyCfg_Version = FeatureKeyCfg.Version;
    }
}
