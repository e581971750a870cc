/*
 * Wraps WPF clipboard calls in a retry helper. When a call throws a COMException, the helper
 * records it, sleeps for a short random time and tries again. When the attempts run out or some
 * other exception escapes, the error is kept in LastError, written to the log, and the result
 * type's default value is returned. Setting a data object also stores it in a static field, so
 * disposable payloads of the previous object are disposed when it is replaced. Typed lookups use
 * the type's full name as the format, which lets SetData and GetData<T> find each other's data.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Threading;

namespace SELRODEX.Kaluza.UI.Common
{
    public static class ClipboardUtilities
    {
        private static IDataObject _CurrentData;
        public static bool SetData(object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            var dataObject = new DataObject();
            // The format key is the runtime type's full name, which is the key GetData<T> and
            // IsDataPresent(Type) look up. "UnknownType" is used when FullName is null.
            dataObject.SetData(data.GetType().FullName ?? "UnknownType", data);
            return SetDataObject(dataObject);
        }
        public static bool SetDataObject(IDataObject data)
        {
            return SafeClipboardCall(() =>{
                // Passing false lets the clipboard drop this data when the application exits. The
                // local object is replaced only after the set call returns without throwing.
                Clipboard.SetDataObject(data, false);
                ReplaceLocalDataObject(data);
                return true;
            });
        }
        public static bool IsDataPresent(Type dataType)
        {
            return IsDataPresent(dataType.FullName);
        }
        public static bool IsDataPresent(string format)
        {
            return SafeClipboardCall(() => {
                return Clipboard.ContainsData(format);
            });
        }
        public static IDataObject GetDataObject()
        {
            return SafeClipboardCall(() => {
                return Clipboard.GetDataObject();
            });
        }
        public static object GetData(string formatString)
        {


            return SafeClipboardCall(() => {
                return Clipboard.GetData(formatString);
            });
        }
        public static T GetData<T>() where T : class
        {
            // Returns null when the format is absent, the read fails, or the stored object is not
            // a T.
            return GetData(typeof(T).FullName) as T;
        }
        public static bool Clear()
        {
            return SafeClipboardCall(() => {
                Clipboard.Clear();
                return true;
            });
        }
        public static string GetText()
        {
            return SafeClipboardCall(() => {
                return Clipboard.GetText();
            });
        }
        public static void SetText(string text)
        {
            SafeClipboardCall(() => {
                Clipboard.SetText(text);
                return 0;
            });
        }
        public static bool ContainsText()
        {
            return SafeClipboardCall(() => {
                return Clipboard.ContainsText();
            });
        }
        /// <summary>
        /// Makes up to 20 attempts. After each COMException the thread sleeps Random.Next(50), that
        /// is 0 to 49 ms, so the worst case adds about 20 × 49 = 980 ms. Any other exception leaves
        /// the loop at once through the outer catch, without a retry.
        /// </summary>
        private static T SafeClipboardCall<T>(Func<T> clipboardAction)
        {
            try
            { 
                for (var i = 0; i < ClipboardRetryCount; i++)
                {
                    try
                    {
                        LastError = null;
                        return clipboardAction();
                    }
                    catch (COMException exception)
                    {
                        LastError = exception;
                        Thread.Sleep(Random.Next(ClipboardRetryThreadSleepTime));
                    }
                }
            }
            catch (Exception vagueException)
            {
                // For clipboard exceptions e.g. Unmanaged code
                LastError = vagueException;
            }
            // Reached only after a failure, when LastError holds the last COMException or the
            // other exception.
            KaluzaExceptionLogger.AppendExceptionToLogFile(LastError);
            return default(T);
        }
        private static void ReplaceLocalDataObject(System.Windows.IDataObject newObj)
        {
            #region disposal
            // Formats are listed and read without auto-conversion, so only payloads stored under
            // their own format names are checked for IDisposable.
            if (_CurrentData != null)
                foreach (var disposable in _CurrentData.GetFormats(false).Select(name => _CurrentData.GetData(name, false)).Select(data => data).OfType<IDisposable>())
                    disposable.Dispose();
            #endregion
            _CurrentData = newObj;
        }
        /// <summary>
        /// Null after a successful call, otherwise the latest failure. It is shared by every call
        /// on every thread.
        /// </summary>
        public static System.Exception LastError { get; private set; }
        private static readonly System.Random Random = new System.Random();
        private const int ClipboardRetryCount = 20;
        private const int ClipboardRetryThreadSleepTime = 50;
    }
}
