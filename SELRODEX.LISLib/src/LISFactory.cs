/*
 * Creates a configured LIS link from a Configuration: an HL7 link for the HL7 type, and an ASTM
 * link for both the ASTM TCP and serial-port types. Both paths register the result handler and the
 * connection-status handler before calling Init. Logging is turned on and off separately through
 * OpenLog and TerminateLog.
 */
using System;
using SELRODEX.LISLib.HL7Message;

namespace SELRODEX.LISLib
{
    public class LISFactory
    {
        public static LISInterface CreateLIS(Configuration conf, LISMessageParameter param, ResultEventHandler resultHandler,
                               ConnectStatusEventHandler connectHandler)
        {
            // A null configuration returns null, and so does a type that matches none of the
            // cases.
            if (conf == null)
            {
                return null;
            }
            LISInterface lisInterface = null;
            switch (conf.Type)
            {
                case LISTYPE.HL7:
                    {
                        lisInterface = CreateHL7(conf, param, resultHandler, connectHandler);
                        break;
                    }
                case LISTYPE.ASTM_TCP:
                case LISTYPE.ASTM_SERIALPORT:
                    {
                        lisInterface = CreateASTM(conf, param, resultHandler, connectHandler);
                        break;
                    }
            }

            return lisInterface;
        }

        private static LISInterface CreateHL7(Configuration conf, LISMessageParameter param, ResultEventHandler resultHanlder,
                                                ConnectStatusEventHandler connectHandler)
        {
            LISInterface hl7 = new HL7();
            hl7.AddResponseEventHandler(resultHanlder);
            hl7.AddConnectStatusEventHandler(connectHandler);
            hl7.Init(conf, param);
            return hl7;
        }

        private static LISInterface CreateASTM(Configuration conf, LISMessageParameter param, ResultEventHandler resultHandler,
                               ConnectStatusEventHandler connectHandler)
        {
            LISInterface astm = new ASTM();
            astm.AddResponseEventHandler(resultHandler);
            astm.AddConnectStatusEventHandler(connectHandler);
            astm.Init(conf, param);
            return astm;
        }

        /// <summary>
        /// Sets UseLog before calling Initialize. TerminateLog does the reverse order, clearing
        /// UseLog before calling Terminate.
        /// </summary>
        public static void OpenLog()
        {
            Log.LISLog.UseLog = true;
            Log.LISLog.Initialize();
        }

        public static void TerminateLog()
        {
            Log.LISLog.UseLog = false;
            Log.LISLog.Terminate();
        }
    }
}
