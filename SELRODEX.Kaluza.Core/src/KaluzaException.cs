using SELRODEX.Kaluza.Core.Properties;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Represents a managed exception message to be displayed to the user, making no
    /// further analysis about its critical level, concerning the system stability.
    /// </summary>
    /// <remarks>
    /// Convenience exception wrapper. It delegates the analysis of the inner exception
    /// (if any), searching for <see cref="KaluzaFatalException"/>.
    /// </remarks>
    [Serializable]
    public class KaluzaException : Exception
    {
        #region Internal State

        /// <summary>
        /// Never null when built by these constructors or by deserialization; null arguments simply
        /// add nothing.
        /// </summary>
        private List<KaluzaMessage> _Messages = new List<KaluzaMessage>();

        #endregion

        #region Life Cycle

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaException"/> class.
        /// </summary>
        /// <param name="message">
        /// A message that describes this exception.<see langword="null" />
        /// </param>
        public KaluzaException(KaluzaMessage message) :
            this(message, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaException"/> class.
        /// </summary>
        /// <param name="message">
        /// A message that describes this exception.<see langword="null" />
        /// </param>
        /// <param name="inner">
        /// The exception that is the cause of the current exception, or null if no 
        /// inner exception is specified.
        /// </param>
        public KaluzaException(KaluzaMessage message, Exception inner) :
            base(String.Empty, inner)
        {
            // The base message is empty, so Message consists only of the typed message lines.
            if (message != null)
                _Messages.Add(message);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaException"/> class.
        /// </summary>
        /// <param name="messages">
        /// Collection or messages that describe this exception.<see langword="null" />
        /// </param>
        public KaluzaException(IEnumerable<KaluzaMessage> messages) :
            this(messages, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaException"/> class.
        /// </summary>
        /// <param name="messages">
        /// Collection or messages that describe this exception.<see langword="null" />
        /// </param>
        /// <param name="inner">
        /// The exception that is the cause of the current exception, or 
        /// <see langword="null"/> if no inner exception is specified.
        /// </param>
        public KaluzaException(IEnumerable<KaluzaMessage> messages, Exception inner) :
            base(String.Empty, inner)
        {
            if (messages != null)
                _Messages.AddRange(messages);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaException"/> class.
        /// </summary>
        public KaluzaException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaException"/> class.
        /// </summary>
        /// <param name="message">
        /// A message that describes the error.
        /// </param>
        public KaluzaException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaException"/> class.
        /// </summary>
        /// <param name="message">
        /// A message that describes this exception.
        /// </param>
        /// <param name="inner">
        /// The exception that is the cause of the current exception, or 
        /// <see langword="null"/> if no inner exception is specified.
        /// </param>
        public KaluzaException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="KaluzaException"/> class.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data about the exception
        /// being thrown.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        protected KaluzaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData, or deserialization fails.
            _Messages = (List<KaluzaMessage>) info.GetValue("~Messages", typeof(List<KaluzaMessage>));
        }

        #endregion

        #region Object Model

        /// <summary>
        /// Gets a <see cref="KaluzaMessage"/> array that holds related messages about 
        /// the exception, or an empty one if no message exists.
        /// </summary>
        public IList<KaluzaMessage> Messages
        {
            get { return _Messages.AsReadOnly(); }
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <remarks>
        /// This method also concatenates all the related messages that describe 
        /// this exception.
        /// </remarks>
        public override string Message
        {
            get
            {
                // With the typed constructors the base message is empty, so the result starts with
                // a line break before the first message.
                StringBuilder sb = new StringBuilder(base.Message);
                foreach (KaluzaMessage message in Messages)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(message.ToString());
                }
                return sb.ToString();
            }
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Sets the <see cref="SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="info" /> parameter is a null reference 
        /// (Nothing in Visual Basic).
        /// </exception>
        /// <PermissionSet>
        /// <IPermission 
        ///    class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" 
        ///    version="1" 
        ///    Flags="SerializationFormatter"/>
        /// </PermissionSet>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Saves the typed messages, which base serialization does not include.
            info.AddValue("~Messages", _Messages, typeof(List<KaluzaMessage>));
        }

        /// <summary>
        /// Determines whether the specified exception is a system outofmemory exception.
        /// </summary>
        /// <param name="ex">
        /// The exception to analyze.
        /// </param>
        /// <returns>
        /// <see langword="true" /> if the exception is an outofmemory exception or 
        /// <see langword="false" /> otherwise.
        /// </returns>
        /// <remarks>
        /// This method inspects the exception directly or indirectly looking for outofmemory
        /// exceptions.
        /// </remarks>
        public static bool IsOutOfMemoryException(Exception ex)
        {
            while (ex != null)
            {
                // A fatal exception ends the search, so an out-of-memory cause nested inside one
                // is not reported.
                if (IsFatalExceptionType(ex))
                    break;

                if (ex is OutOfMemoryException)
                    return true;

                KaluzaException kex = ex as KaluzaException;
                if (kex != null)
                {
                    foreach (KaluzaMessage message in kex.Messages)
                    {
                        // These codes are counted as out-of-memory errors; 15001 is the
                        // framework's own OutOfMemoryError code.
                        switch (message.ErrorCode)
                        {
                            case 11020:
                            case 11042:
                            case 13001:
                            case 15001:
                            case 18001:
                                return true;
                            default:
                                continue; // Ignore message, continue checking others
                        }
                    }
                }
                // The search moves inward one level at a time until it finds a match, reaches a
                // fatal exception or runs out of inner exceptions.
                ex = ex.InnerException;
            }
            return false;
        }

        /// <summary>
        /// Gets a managed Kaluza exception from a generic one.
        /// </summary>
        /// <param name="ex">
        /// The generic exception to analyze.
        /// </param>
        /// <returns>
        /// A managed <see cref="KaluzaException" /> from an unmanaged one or 
        /// <see langword="null" /> if it does not exist.
        /// </returns>
        public static KaluzaException GetKaluzaExceptionFromGenericException(Exception ex)
        {
            while (ex != null)
            {
                if (IsFatalExceptionType(ex))
                    break;

                // Out-of-memory is wrapped with the framework message, so the check in
                // IsKaluzaException also treats it as a Kaluza error.
                if (ex is OutOfMemoryException)
                    return new KaluzaException(FrameworkMessages.OutOfMemoryErrorMessage, ex);

                KaluzaException kex = ex as KaluzaException;
                // The outermost Kaluza exception is returned and inner ones are ignored.
                if (kex != null)
                    return kex;
                
                ex = ex.InnerException;
            }
            return null;
        }

        /// <summary>
        /// Determines if the exception or its inner exception's type should be considered as a fatal one.
        /// </summary>
        /// <param name="ex">
        /// The exception to be analyzed.
        /// </param>
        /// <returns>
        /// <see langword="true" /> when is fatal or <see langword="false" /> otherwise.
        /// </returns>
        protected static bool IsFatalExceptionType(Exception ex)
        {
            // KaluzaFatalException derived types count as fatal too, because "is" matches
            // subclasses.
            return ex is KaluzaFatalException;
        }

        /// <summary>
        /// Determines if the exception contains a Kaluza exception or descendant of it.
        /// </summary>
        /// <param name="ex">
        /// The exception to inspect.
        /// </param>
        /// <returns>
        /// <see langword="true" /> if it does or <see langword="false" /> otherwise.
        /// </returns>
        public static bool IsKaluzaException(Exception ex)
        {
            // Builds a new exception for out-of-memory causes only to test the result for null.
            return GetKaluzaExceptionFromGenericException(ex) != null;
        }

        #endregion
    }
}
