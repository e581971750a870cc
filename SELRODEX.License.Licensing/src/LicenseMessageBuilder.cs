/*
 * Turns a KeyErrorInfo into a LicenseMessage by looking up a message factory for its HASP status
 * in a table of twenty-five entries. Any status not in the table falls back to a generic
 * unknown-status message.
 */
using System;
using System.Collections.Generic;
using Aladdin.HASP;
using SELRODEX.License.Licensing.Properties;

namespace SELRODEX.License.Licensing
{
    public static class LicenseMessageBuilder
    {
        /// <summary>
        /// Null until BuildLicenseMessage first runs, then built once and reused for every call.
        /// </summary>
        private static Dictionary<HaspStatus, Func<KeyErrorInfo, LicenseMessage>> _DictHaspStatus2MessageFunc;

        /// <summary>
        /// errorInfo must not be null, since its HaspStatus is read without a check; the whole
        /// KeyErrorInfo is passed to the chosen factory, not just the status.
        /// </summary>
        public static LicenseMessage BuildLicenseMessage(KeyErrorInfo errorInfo)
        {
            if (_DictHaspStatus2MessageFunc == null)
            {
                _DictHaspStatus2MessageFunc = CreateDictHaspStatus2MessageFunc();
            }

            // A listed status such as HaspStatus.TimeError calls
            // HaspCommonMessages.HaspStatusTimeErrorMessage with errorInfo.
            if (_DictHaspStatus2MessageFunc.ContainsKey(errorInfo.HaspStatus))
            {
                return _DictHaspStatus2MessageFunc[errorInfo.HaspStatus](errorInfo);
            } 
            // Unlisted statuses get the unknown-error message, which receives the status as a
            // separate argument as well.
            return HaspCommonMessages.HaspStatusUnknownErrorMessage(errorInfo.HaspStatus, errorInfo);
        }

        /// <summary>
        /// Each entry converts a HaspCommonMessages method group to Func&lt;KeyErrorInfo,
        /// LicenseMessage&gt;, so every mapped method must take a KeyErrorInfo and return a
        /// LicenseMessage; a status listed twice would make the collection initializer throw
        /// ArgumentException when the table is first built.
        /// </summary>
        private static Dictionary<HaspStatus, Func<KeyErrorInfo, LicenseMessage>> CreateDictHaspStatus2MessageFunc()
        {
            // Two entries pair differently named status and method: InsufficientMemory maps to the
            // NotEnoughMemory message and FeatureTypeNotImplemented to the FeatureNotImplemented
            // message; supporting a new status means adding its own line here.
            return new Dictionary<HaspStatus, Func<KeyErrorInfo, LicenseMessage>>()
            {
                {HaspStatus.BrokenSession                         , HaspCommonMessages.HaspStatusBrokenSessionMessage                           }, 
                {HaspStatus.DeviceError                           , HaspCommonMessages.HaspStatusDeviceErrorMessage                           }, 
                {HaspStatus.DriverNotFound                        , HaspCommonMessages.HaspStatusDriverNotFoundMessage                        }, 
                {HaspStatus.DriverTooOld                          , HaspCommonMessages.HaspStatusDriverTooOldMessage                          }, 
                {HaspStatus.EmptyScopeResults                     , HaspCommonMessages.HaspStatusEmptyScopeResultsMessage                     }, 
                {HaspStatus.FeatureExpired                        , HaspCommonMessages.HaspStatusFeatureExpiredMessage                        }, 
                {HaspStatus.FeatureNotFound                       , HaspCommonMessages.HaspStatusFeatureNotFoundMessage                       }, 
                {HaspStatus.FeatureTypeNotImplemented             , HaspCommonMessages.HaspStatusFeatureNotImplementedMessage                 }, 
                {HaspStatus.HardwareModified                      , HaspCommonMessages.HaspStatusHardwareModifiedMessage                      }, 
                {HaspStatus.HaspNotFound                          , HaspCommonMessages.HaspStatusHaspNotFoundMessage                          }, 
                {HaspStatus.InvalidFormat                         , HaspCommonMessages.HaspStatusInvalidFormatMessage                         }, 
                {HaspStatus.InvalidHandle                         , HaspCommonMessages.HaspStatusInvalidHandleMessage                         }, 
                {HaspStatus.InvalidParameter                      , HaspCommonMessages.HaspStatusInvalidParameterMessage                      }, 
                {HaspStatus.InvalidVendorCode                     , HaspCommonMessages.HaspStatusInvalidVendorCodeMessage                     }, 
                {HaspStatus.InvalidVendorLib                      , HaspCommonMessages.HaspStatusInvalidVendorLibMessage                      }, 
                {HaspStatus.LocalCommErr                          , HaspCommonMessages.HaspStatusLocalCommErrMessage                          }, 
                {HaspStatus.InsufficientMemory                    , HaspCommonMessages.HaspStatusNotEnoughMemoryMessage                       }, 
                {HaspStatus.RemoteCommErr                         , HaspCommonMessages.HaspStatusRemoteCommErrMessage                         }, 
                {HaspStatus.TerminalServiceDetected               , HaspCommonMessages.HaspStatusTerminalServiceDetectedMessage               }, 
                {HaspStatus.TimeError                             , HaspCommonMessages.HaspStatusTimeErrorMessage                             }, 
                {HaspStatus.TooManyOpenFeatures                   , HaspCommonMessages.HaspStatusTooManyOpenFeaturesMessage                   }, 
                {HaspStatus.TooManyUsers                          , HaspCommonMessages.HaspStatusTooManyUsersMessage                          }, 
                {HaspStatus.TooOldLM                              , HaspCommonMessages.HaspStatusTooOldLMMessage                              }, 
                {HaspStatus.UnknownVcode                          , HaspCommonMessages.HaspStatusUnknownVcodeMessage                          }, 
                {HaspStatus.VendorLibNotFound                     , HaspCommonMessages.HaspStatusVendorLibNotFoundMessage                     }, 
            };
        }
    }
}
