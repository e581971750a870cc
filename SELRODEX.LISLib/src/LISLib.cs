/*
 * Declares the library's public surface: link-status and link-type enums, two callback delegate
 * types, and LISInterface. A caller initializes it with a Configuration and message parameters,
 * registers result and connection handlers, queues values through the Enqueue overloads, then can
 * export, read or replace the parameters, and stop.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.LISLib
{
    public enum LISLinkStatus
    {
        /// <summary>
        /// Values are explicit, so Inactive is 0, Active 1 and Unknown 2 whatever the declaration
        /// order.
        /// </summary>
        Inactive = 0x00000,
        Active = 0x00001,
        Unknown = 0x00002
    }

    public enum LISTYPE
    {
        HL7,
        ASTM_TCP,
        ASTM_SERIALPORT,
    }

    public delegate void ConnectStatusEventHandler(object sender, LISLinkStatusArgs e);

    public delegate void ResultEventHandler(ResultEventArgs e);

    public interface LISInterface
    {
        void Init(Configuration config, LISMessageParameter param);

        // list of event hanlder
        void AddResponseEventHandler(ResultEventHandler resultHanlder);
        void AddConnectStatusEventHandler(ConnectStatusEventHandler connectHandler);

        // function list
        void Stop();
        void Export();
        LISMessageParameter GetMessageParameter();
        void SetMessageParameter(LISMessageParameter messageParameter);

        //Create And Record
        void Enqueue(string value, string code, string text);
        void Enqueue(double value, string code, string units, string text);
        /// <summary>
        /// The list overloads take tuples whose item types follow the single-value Enqueue
        /// overloads above.
        /// </summary>
        void Enqueue(List<Tuple<string, string, string>> exportlist);
        void Enqueue(List<Tuple<string, double, string, string>> exportlist);
        void Enqueue(byte[] data, string type, string code, string fileDescription);
    }
}
