/*
 * Hands out the file-based FeatureKeyCfgSerializer for a scope, an application name and an
 * optional application version, behind the IFeatureKeyCfgSerializer interface.
 */
using System;
using SELRODEX.License.Licensing.LicenseManagement.Internal;


namespace SELRODEX.License.Licensing
{
    public static class IFeatureKeyCfgSerializerCreator
    {
        public static IFeatureKeyCfgSerializer Create(UserScope scope, string applicationName, Version appVersion = null)
        {
            return new FeatureKeyCfgSerializer(scope, applicationName, appVersion);
        }
    }
}
