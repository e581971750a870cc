/*
 * Describes one acquisition parameter built from a dictionary of key/value strings. The
 * constructor looks up each key once and parses it into a nullable number, leaving null where a
 * key is missing or its text does not parse. Name and Description are copied as given, without
 * trimming. UpdateFromGalliosCytoString can be called afterwards to replace Voltage and Gain with
 * values from a binary CrsCytoSettings block, indexed by the detector ID derived from Address.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Core.Protocol {
    public class CXPParameter : IParameter {

        #region [ Fields ]

        private int? _Address;
        private double? _Decades;
        private string _Description;
        private double? _Gain;
        private string _Name;
        /// <summary>
        /// Kept by reference and read only through GetProperty during construction.
        /// </summary>
        private IDictionary<string, string> _Properties;
        private double? _Range;
        private double? _Voltage;

        #endregion

        #region [ Properties ]

        public int? Address {
            get { return _Address; }
        }

        public double? Decades {
            get { return _Decades; }
        }

        public string Description {
            get { return _Description; }
            internal set { _Description = value; }
        }

        public double? Gain {
            get { return _Gain; }
        }

        public string Name {
            get { return _Name; }
            internal set { _Name = value; }
        }

        public double? Range {
            get { return _Range; }
        }

        public double? Voltage {
            get { return _Voltage; }
        }

        #endregion

        #region [ Initialization ]

        /// <summary>
        /// properties must not be null, because GetProperty calls TryGetValue on it. A missing key
        /// yields null and so leaves the matching field null.
        /// </summary>
        internal CXPParameter(IDictionary<string, string> properties) {
            _Properties = properties;
            UpdateAddress(GetProperty("@ADDRESS"));
            UpdateDecades(GetProperty("$E"));
            Description = GetProperty("$S");
            UpdateGain(GetProperty("$G"));
            Name = GetProperty("$N");
            UpdateRange(GetProperty("$R"));
            UpdateVoltage(GetProperty("$V"));
        }

        #endregion

        #region [ Methods ]

        #region [ Support Methods ]

        /// <summary>
        /// Turns an InvalidOperationException from GalliosAddresses.ToDetectorID into null, so an
        /// address with no detector skips the update instead of failing it.
        /// </summary>
        private static int? GalliosAddressToDetectorID(int address) {
            try {
                return GalliosAddresses.ToDetectorID(address);
            } catch (InvalidOperationException) {
                return null;
            }
        }

        /// <summary>
        /// Does nothing without an Address or a detector ID. Each array is used only when present
        /// and when the ID falls inside it. The stored gain is divided by 10, so an entry of 25
        /// gives a Gain of 2.5. Values not covered here keep what the constructor parsed.
        /// </summary>
        internal void UpdateFromGalliosCytoString(CrsCytoSettings cytoStringContent) {
            if (cytoStringContent == null) {
                throw new ArgumentNullException("cytoStringContent");
            }
            if (_Address.HasValue) {
                var detectorID = GalliosAddressToDetectorID(_Address.Value);
                if (detectorID.HasValue) {
                    if ((cytoStringContent.Voltages != null) && (detectorID.Value < cytoStringContent.Voltages.Length)) {
                        _Voltage = cytoStringContent.Voltages[detectorID.Value];
                    }
                    if ((cytoStringContent.IntegralGains != null) && (detectorID.Value < cytoStringContent.IntegralGains.Length)) {
                        _Gain = cytoStringContent.IntegralGains[detectorID.Value] / 10.0;
                    }
                }
            }
        }

        private void UpdateAddress(string addressText) {
            _Address = null;
            int value;
            // Uses Int32.TryParse directly, unlike the other numeric fields, which go through
            // Invariant.TryParse.
            if (!String.IsNullOrEmpty(addressText) && Int32.TryParse(addressText, out value)) {
                _Address = value;
            }
        }

        private void UpdateDecades(string scaleText) {
            double value = 0;
            _Decades = null;
            if (!String.IsNullOrEmpty(scaleText)) {
                // Only the text before the first comma is parsed, so "4,1" gives Decades 4.
                if (Invariant.TryParse(scaleText.Split(',')[0], out value)) {
                    _Decades = value;
                }
            }
        }

        private void UpdateGain(string gainText) {
            double value = 0;
            _Gain = null;
            if (!String.IsNullOrEmpty(gainText) && Invariant.TryParse(gainText, out value)) {
                _Gain = value;
            }
        }

        private void UpdateRange(string rangeText) {
            double value = 0;
            _Range = null;
            if (!String.IsNullOrEmpty(rangeText) && Invariant.TryParse(rangeText, out value)) {
                _Range = value;
            }
        }

        private void UpdateVoltage(string voltageText) {
            double value = 0;
            _Voltage = null;
            if (!String.IsNullOrEmpty(voltageText) && Invariant.TryParse(voltageText, out value)) {
                _Voltage = value;
            }
        }

        private string GetProperty(string name) {
            string value;
            _Properties.TryGetValue(name, out value);
            return value;
        }

        #endregion

        #endregion
    }
}
