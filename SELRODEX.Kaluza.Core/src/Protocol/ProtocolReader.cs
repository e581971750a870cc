using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol {
    /// <summary>
    /// Base class for both protocol formats; OpenStream detects the format and returns the matching
    /// subclass.
    /// </summary>
    public abstract class ProtocolReader {

        #region [ Fields ]

        private Stream _Stream;

        #endregion

        #region [ Properties ]

        #region [ Overridable Properties ]

        /// <summary>
        /// Gets the collection angle in degrees.
        /// </summary>
        public virtual int? CollectionAngle {
            get { return 0; }
        }

        /// <summary>
        /// Gets the compensations used.
        /// </summary>
        public virtual ICompensation Compensation {
            get { return null; }
        }

        /// <summary>
        /// Gets the size of the discriminator.
        /// </summary>
        public virtual int Discriminator {
            get { return 100; }
        }

        /// <summary>
        /// Gets the flow rate in microliters per second.
        /// </summary>
        public virtual int FlowRate {
            get { return 0; }
        }

        public abstract IList<IGate> Gates { get; }

        /// <summary>
        /// Returns true if the protocol is for a Cytomics FC500.
        /// </summary>
        public virtual bool IsSystemTwo {
            get { return false; }
        }

        /// <summary>
        /// Returns true if the protocol requires the neutral density (ND) filter.
        /// </summary>
        public virtual bool NeutralDensity {
            get { return false; }
        }

        public abstract IList<IParameter> Parameters { get; }

        public abstract IList<IPlot> Plots { get; }

        public abstract IList<IPrecedence> Precedence { get; }

        public abstract IList<IRegion> Regions { get; }

        /// <summary>
        /// Gets an object containing the stop time, or null if there is no designated stop time.
        /// </summary>
        public virtual TimeSpan? StopTime {
            get { return null; }
        }

        public abstract HardwarePlatform TargetHardware { get; }

        /// <summary>
        /// Gets the trigger parameter (DR1) for a FC500 protocol.
        /// </summary>
        public virtual int Trigger {
            get { return -1; }
        }

        #endregion

        #endregion

        #region [ Methods ]

        /// <summary>
        /// The stream must be seekable and readable; detection reads it from position 0, and the
        /// chosen reader then parses that same stream.
        /// </summary>
        public static ProtocolReader OpenStream(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            ProtocolReader reader = null;
            // The XL check runs first because it looks only at a fixed 10-byte signature.
            if (IsXL(stream)) {
                reader = new XLProtocolReader();
            }
            else if (IsCXP(stream)) {
                reader = new CXPProtocolReader();
            }
            else {
                throw new InvalidDataException("Unrecognized protocol stream.");
            }
            reader._Stream = stream;
            reader.Open(reader._Stream);
            return reader;
        }

        protected abstract void Open(Stream stream);

        #region [ Support Methods ]

        private static bool IsCXP(Stream stream) {
            // Each check rewinds the stream to 0, so a failed check does not affect the next one.
            stream.Position = 0;
            // The whole stream is read, because the INI lookup below needs a file holding the
            // complete content.
            byte[] header = new byte[stream.Length];
            if (stream.Read(header, 0, header.Length) == header.Length) {
                int index = 0;
                // Only the first 64 bytes are scanned for a leading '[' after whitespace, a cheap
                // check done before writing a temporary file.
                int remaining = Math.Min(64, header.Length);
                var text = Encoding.ASCII.GetString(header, 0, remaining);
                for (; (index < text.Length) && (char.IsWhiteSpace(text[index])); index++) { }
                if ((index >= text.Length) || (text[index] != '[')) {
                    return false;
                }
                using (TemporaryFile tempFile = TemporaryFile.Open()) {
                    tempFile.Stream.Write(header, 0, header.Length);
                    // The stream is closed before the INI read, so the written data is in the file
                    // when IniFile opens it by name.
                    tempFile.Stream.Close();
                    // The sentinel default shows that the BuildCaption key is missing, so a file
                    // that merely starts with '[' is not taken as this format.
                    string value = IniFile.GetString(tempFile.Name, "BuildInformation", "BuildCaption", "~~~DEFAULT~~~");
                    if (value != "~~~DEFAULT~~~") {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool IsXL(Stream stream) {
            stream.Position = 0;
            byte[] buffer = new byte[10];
            if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
                string text = Encoding.ASCII.GetString(buffer, 0, buffer.Length);
                // Matches "XL" followed by eight NUL bytes, exactly 10 bytes in all.
                if (text == "XL\0\0\0\0\0\0\0\0") {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #endregion
    }
}
