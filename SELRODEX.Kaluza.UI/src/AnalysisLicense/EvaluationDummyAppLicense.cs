namespace SELRODEX.Kaluza.UI.AnalysisLicense
{
    using SELRODEX.License.Licensing;

    /// <summary>
    /// Build the app license with a dummy sentinel key for the product Kaluza for Analysis evaluation review.
    /// </summary>
    internal class EvaluationDummyAppLicense:FeatureLicenseBase
    {
        static EvaluationDummyAppLicense()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvaluationDummyAppLicense" /> class.
        /// </summary>
        /// <param name="appFeatureId">The application feature id.</param>
        /// <param name="appName">Name of the application.</param>
        public EvaluationDummyAppLicense(int appFeatureId, string appName)
        {
            InitializeDummyFeatureAndConfig(appFeatureId, appName);
            ProtectedFeature = _AppFeature;
            KeyConfig = _AppCfg;
            LastSuccessStatus = FeatureKeyStatus.GetBelvitroAppInterviewDummyStatus(appFeatureId, appName);
        }

        private static void InitializeDummyFeatureAndConfig(int appFeatureId, string appName)
        {
            // The feature and config are shared statics, so only the first instance's id and name
            // take effect; later instances reuse them.
            if (_AppFeature != null)
                return;
            //Initialize dummy feature and cfg as global static models.
            _AppFeature = new Feature
            {
                Description = appName,
                Id = appFeatureId,
                DevelopMemo = "For Alpha review"
            };
            // The config is tied to the feature id just created, so both statics always describe
            // the same feature.
            _AppCfg = new FeatureKeyCfg
            {
                FeatureId = _AppFeature.Id,
                HaspKeyId = "Evaluation Review Dummy Key",
                KeyType = ProtectionKeyType.TrialKey,
            };
        }

        private static Feature _AppFeature;
        private static FeatureKeyCfg _AppCfg;

        /// <summary>
        /// Skip any connecting version check  operation.
        /// </summary>
        public override void ConnectToLicense()
        {
            //Do nothing
        }

        /// <summary>
        /// Skip the actual disconnect operation.
        /// </summary>
        public override void DisconnectToLicense()
        {
            //Do nothing
        }
        /// <summary>
        /// Test the license with current key configuration and return the key status.
        /// </summary>
        /// <param name="allowRaiseQueryStatusErrorOccured">if set to <c>true</c> [raise console status changed event].</param>
        /// <returns>The log in status.</returns>
        public override FeatureKeyStatus? QueryStatus(bool allowRaiseQueryStatusErrorOccured = true)
        {
            // Builds a fresh status from the shared static feature on every call, so the result
            // never depends on a connection.
            return FeatureKeyStatus.GetBelvitroAppInterviewDummyStatus(_AppFeature.Id, _AppFeature.Description);
        }
    }
}
