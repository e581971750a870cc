using System.Collections.ObjectModel;

namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// Keeps the feature key settings and the key-id/product-key pairs of one scope in a file.
    /// </summary>
    public interface IFeatureKeyCfgSerializer
    {
        string ConfigFileFullPathName { get; }

        ObservableCollection<FeatureKeyCfg> FeatureKeySettings { get; }

        void Load();

        string FindProductKey(string haspKeyId);

        void AddProductKey(string haspKeyId, string productKey);
    }
}
