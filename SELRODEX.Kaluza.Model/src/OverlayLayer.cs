/*
 * Holds the display settings of one layer in an overlay plot: data set, input gate, X and Y
 * measurements, scales, color, line style, smoothing and title options. Most setters send their
 * change through Constrained, which finds this layer's index in its owning collection and applies
 * the change through that collection. Measurements are stored by name and resolved on demand
 * against the protocol of the current data set reference. The two CopyTo overloads copy the
 * settings into another layer and re-resolve the data set, gate and measurements against the
 * target's protocol or a given data set. GenerateRange and GenerateColor fill caller-supplied
 * arrays with ColorBandsNum percentage steps and shaded colors.
 */
using System;
using System.Collections.Generic;
using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.Core;


namespace SELRODEX.Kaluza.Model
{
	public class OverlayLayer : IDisplaysGatedEvents, IDisplaysEvents, IEquatable<OverlayLayer> {
        /// <summary>
        /// Packs the boolean options into the single-bit flags declared below; it is compared and
        /// hashed as one value in Equals and GetHashCode.
        /// </summary>
        private readonly BitField _BitField;
		/// <summary>
		/// Null when the owning collection had no protocol at construction. Measurement lookups go
		/// through this reference's Protocol.
		/// </summary>
		private DataSetRef _DataSetRef;
		private ColorPattern _FillColor;
		private byte _Alpha;
		private int _SmoothLevel;
		private LineStyle _LineStyle;
		private double _LineThickness;
        private Gate _InputGate;
		private OverlayLayerCollection _Owner;
		private string _Title;
		private string _TitleY;
		private Scale _Scale;
		private Scale _ScaleY;
        private OverlayGraphicType _OverlayGraphicType;
        /// <summary>
        /// Count of bands used by GenerateRange and GenerateColor; callers must pass arrays at
        /// least this long.
        /// </summary>
        private int _ColorBandsNum =10; //default is 10 //It generates 10 colors from light to dark of the original color

		internal OverlayLayer(OverlayLayerCollection owner) {
            // The BitField is seeded with the clip and smoothing flags; the Show* setters below
            // then add their own flags directly.
            _BitField = new BitField(new int[] {CLIP_HIGH_LOW_CHANNELS, SMOOTH_DATA});
			_DataSetRef = owner.Protocol == null ? null : owner.Protocol.DataSetRefs.Default;
			_FillColor = new ColorPattern(0, 0, 0);
			_Owner = owner;
            _OverlayGraphicType = SELRODEX.Kaluza.Model.OverlayGraphicType.None;
			ShowDataSetNameInTitle = false;
			ShowInputGateNameInTitle = true;
			ShowTransformationDescriptionInTitle = true;
            _Title = string.Empty;
			_TitleY = string.Empty;
            // The starting opacity is taken from the owner of the owning collection, so new layers
            // match it until changed.
            _Alpha = _Owner.Owner.Alpha;
			_LineStyle = LineStyle.Solid;
			_LineThickness = 1.0;
			_SmoothLevel = 3;
		}

        // signalling flags
        private const int CLIP_HIGH_LOW_CHANNELS = (1 << 0);
		private const int SHOW_DATA_SET_NAME_IN_TITLE = (1 << 1);
		private const int SHOW_INPUT_GATE_NAME_IN_TITLE = (1 << 2);
		private const int SHOW_TRANSFORMATION_DESCRIPTION_IN_TITLE = (1 << 3);
		private const int SHOW_TRANSFORMATION_NAME_IN_TITLE = (1 << 4);
		private const int SHOW_TRANSFORMATION_SCALE_IN_TITLE = (1 << 5);
		private const int SMOOTH_DATA = (1 << 6);
		private const int USE_CUSTOM_TITLE = (1 << 7);
		private const int IS_HIDDEN = (1 << 8);
		/// <summary>
		/// Because this is a constant, AutoBands always reports false.
		/// </summary>
		private const bool _AutoBands = false;

		public bool ClipHighLowChannels {
			get { return _BitField.Get(CLIP_HIGH_LOW_CHANNELS); }
			// Goes through Constrained, so nothing is set when this layer is not found in its
			// owner collection.
			set { Constrained(a => a._BitField.Set(CLIP_HIGH_LOW_CHANNELS, value)); }
		}

        public int ColorBandsNum
        {
            get { return _ColorBandsNum; }
            set { _ColorBandsNum = value; ; }
        }
        public bool AutoBands
        {
            get { return _AutoBands; }
        }
        public OverlayGraphicType OverlayGraphicType
        {
            get { return _OverlayGraphicType; }
            set { _OverlayGraphicType = value; }
        }
        public int ImageSize { get; set; }

		/// <summary>
		/// The setter rejects null, requires this layer to already hold a data set reference, and
		/// requires the new reference to belong to this layer's protocol.
		/// </summary>
		public DataSetRef DataSetRef {
			get { return _DataSetRef; }
			set {
				if (value == null)
					throw new ArgumentNullException("value");
				if (_DataSetRef == null)
					throw new ArgumentException("this sheet item does not belong to a protocol");
				if (Protocol != value.Owner.Owner)
					throw new ArgumentException("value does not belong to the same protocol as this overlay layer");
				// The old reference is captured before the swap so that TransferMeasurements can
				// move both measurement names from the old data set's protocol to the new one.
				var oldDataSet = _DataSetRef;
				Constrained(a => a._DataSetRef = value);
				Protocol.TransferMeasurements(oldDataSet.Protocol, _DataSetRef.Protocol, new [] { MeasurementName, MeasurementYName });
			}
		}

        public ColorPattern FillColor
        {
        	get { return _FillColor; }
        	set { Constrained(a => a._FillColor = value); }
        }

        public int SmoothLevel {
            get { return _SmoothLevel; }
            set { Constrained(a => a._SmoothLevel = value); }
        }

        public byte Alpha
        {
        	get { return _Alpha; }
        	set { Constrained(a => a._Alpha = value); }
        }

        public LineStyle LineStyle
        {
        	get { return _LineStyle; }
        	set { Constrained(a => a._LineStyle = value); }
        }

        public double LineThickness
        {
        	get { return _LineThickness; }
        	set { Constrained(a => a._LineThickness = value); }
        }


        public Gate InputGate
        {
        	get { return _InputGate; }
			set {
				// Null is accepted and clears the gate; a non-null gate must be owned by this
				// layer's protocol.
				if (value != null && !Protocol.OwnsGate(value))
					throw new ArgumentException("value does not belong to the same protocol as this sheet item");
				Constrained(a => a._InputGate = value);
			}
        }

        public OverlayLayerCollection Owner
        {
			get { return _Owner; }
        }

        public Protocol Protocol
        {
			get { return _Owner.Protocol; }
        }

        /// <summary>
        /// The title flag setters write the BitField directly instead of through Constrained, so
        /// they take effect even when this layer is not in its owner collection.
        /// </summary>
        public bool ShowDataSetNameInTitle
        {
			get { return _BitField.Get(SHOW_DATA_SET_NAME_IN_TITLE); }
			set { _BitField.Set(SHOW_DATA_SET_NAME_IN_TITLE, value); }
        }

        public bool ShowInputGateNameInTitle
        {
			get { return _BitField.Get(SHOW_INPUT_GATE_NAME_IN_TITLE); }
			set { _BitField.Set(SHOW_INPUT_GATE_NAME_IN_TITLE, value); }
        }

        public bool ShowTransformationDescriptionInTitle
        {
			get { return _BitField.Get(SHOW_TRANSFORMATION_DESCRIPTION_IN_TITLE); }
			set { _BitField.Set(SHOW_TRANSFORMATION_DESCRIPTION_IN_TITLE, value); }
        }

        public bool ShowTransformationNameInTitle
        {
			get { return _BitField.Get(SHOW_TRANSFORMATION_NAME_IN_TITLE); }
			set { _BitField.Set(SHOW_TRANSFORMATION_NAME_IN_TITLE, value); }
        }


        public bool ShowTransformationScaleInTitle
        {
			get { return _BitField.Get(SHOW_TRANSFORMATION_SCALE_IN_TITLE); }
			set { _BitField.Set(SHOW_TRANSFORMATION_SCALE_IN_TITLE, value); }
        }

        public bool SmoothData
        {
			get { return _BitField.Get(SMOOTH_DATA); }
			set { Constrained(a => a._BitField.Set(SMOOTH_DATA, value)); }
        }

        /// <summary>
        /// Visibility is stored inverted as IS_HIDDEN, so a cleared bit means visible.
        /// </summary>
        public bool IsVisible {
            get { return !_BitField.Get(IS_HIDDEN); }
            set { Constrained(a => a.BitField.Set(IS_HIDDEN, !value)); }
        }

        public string Title {
			get { return _Title; }
			set {
				// IsValidTitle returns the exception instead of throwing it, and the setter throws
				// it here; the stored title stays unchanged on failure.
				var e = IsValidTitle(value);
				if (e != null)
					throw e;
				_Title = value;
			}
		}

		public string TitleY {
			get { return _TitleY; }
			set {
				var e = IsValidTitle(value);
				if (e != null)
					throw e;
				_TitleY = value;
			}
		}

		/// <summary>
		/// Yields null when no name is set or no protocol is reachable; otherwise looks the name up
		/// in that protocol's measurement collection.
		/// </summary>
		private Measurement InternalMeasurement {
			get {
				if (string.IsNullOrEmpty(MeasurementName))
					return null;
				if (MeasurementProtocol == null)
					return null;
				return MeasurementProtocol.Measurements[MeasurementName];
			}
		}

		private Measurement InternalMeasurementY {
			get {
				if (string.IsNullOrEmpty(MeasurementYName))
					return null;
				if (MeasurementProtocol == null)
					return null;
				return MeasurementProtocol.Measurements[MeasurementYName];
			}
		}

		public Measurement Measurement {
			get { return InternalMeasurement; }
			set {
				// The collection's owner must itself have an owner before any measurement can be
				// assigned.
				var node = _Owner.Owner.Owner;
				if (node == null)
					throw new ArgumentException("cannot set measurement for an overlay sheet item that is not owned by a node");
				if (value != null && value.Protocol != MeasurementProtocol)
					throw new ArgumentException("value does not belong to the protocol referenced by this overlay layer");
				// Only the name is kept, so the measurement is found again by name on every read.
				var targetName = value == null ? null : value.Name;
				// The previous measurement is read before the name changes; once this layer no
				// longer refers to it, RemoveUnusedMeasurement is given it to discard.
				var oldMeasurement = InternalMeasurement;
				Constrained(a => a.MeasurementName = targetName);
				if (MeasurementProtocol != null)
					MeasurementProtocol.RemoveUnusedMeasurement(oldMeasurement);
			}
		}

		public Measurement MeasurementY {
			get { return InternalMeasurementY; }
			set {
				var node = _Owner.Owner.Owner;
				if (node == null)
					throw new ArgumentException("cannot set measurement for an overlay sheet item that is not owned by a node");
				if (value != null && value.Protocol != MeasurementProtocol)
					throw new ArgumentException("value does not belong to the protocol referenced by this overlay layer");
				var targetName = value == null ? null : value.Name;
				var oldMeasurement = InternalMeasurementY;
				Constrained(a => a.MeasurementYName = targetName);
				if (MeasurementProtocol != null)
					MeasurementProtocol.RemoveUnusedMeasurement(oldMeasurement);
			}
		}

		public Scale Scale {
			get { return _Scale; }
			// Assigning the current value skips Constrained entirely.
			set { if (_Scale != value) Constrained(a => a._Scale = value); }
		}

		public Scale ScaleY {
			get { return _ScaleY; }
			set { if (_ScaleY != value) Constrained(a => a._ScaleY = value); }
		}

        /// <summary>
        /// Writes cumulative percentages using integer division. With 10 bands the divisor is 10,
        /// giving 10, 20, …, 100; with 3 bands it is 33, giving 33, 66, 99. Arrays that are null or
        /// too short are left untouched.
        /// </summary>
        public void GenerateRange(ref int[] ranges)
        {
            if (ranges == null || ranges.Length < ColorBandsNum)
                return;

		    int divisor =100/ColorBandsNum;
            for (int i = 0; i < ColorBandsNum; ++i)
            {
                ranges[i] = divisor * (i+1);
            }
        }

        public void GenerateColor(ref ColorPattern[] colors)
        {
            if (colors == null || colors.Length < ColorBandsNum)
                return;

            // Bits 16–23, 8–15 and 0–7 of the fill color become the red, green and blue bytes,
            // which every band shares.
            Byte colR = (Byte)((_FillColor.Color & 0x00ff0000) >> 16);
            Byte colG = (Byte)((_FillColor.Color & 0x0000ff00) >> 8);
            Byte colB = (Byte)(_FillColor.Color & 0x000000ff);

            // The 130-unit span above 125 is split evenly over the bands. With 10 bands the step
            // is 13.
            Byte alphaDiff = (Byte)((255 - 125) / ColorBandsNum);

            for (int i = 0; i < ColorBandsNum; ++i)
            {
                // The leading byte falls from the top down toward 125. With 10 bands, index 0
                // gives 125 + 13·10 = 255 and index 9 gives 125 + 13·1 = 138.
                Byte colTmp = (Byte) (125 + alphaDiff * (ColorBandsNum - i));
                colors[i] = new ColorPattern(colTmp,colR,colG,colB);
            }
        }

        Protocol MeasurementProtocol {
			get { return this.DataSetRef.Protocol; }
		}
		
		public bool UseCustomTitle {
			get { return _BitField.Get(USE_CUSTOM_TITLE); }
			set { _BitField.Set(USE_CUSTOM_TITLE, value); }
		}
		
		/// <summary>
		/// Copies every setting into other. The data set, input gate and measurements are resolved
		/// inside other's protocol rather than copied as references.
		/// </summary>
		public void CopyTo(OverlayLayer other) {
			if (other == null)
				throw new ArgumentNullException("other");
			// sender/owner/protocol aren't settable.
			if (_DataSetRef == null)
				other.Constrained(a => a._DataSetRef = a.Protocol.DataSetRefs.Default);
			else
				other.Constrained(a => a._DataSetRef = a.Protocol.DataSetRefs.Find(_DataSetRef.Index));
			other.Constrained(a => a._FillColor = _FillColor);
            other.Constrained(a => a._BitField.Set(CLIP_HIGH_LOW_CHANNELS, _BitField.Get(CLIP_HIGH_LOW_CHANNELS)));
			other.Constrained(a => a._BitField.Set(SMOOTH_DATA, _BitField.Get(SMOOTH_DATA)));
			// The whole bit field is then copied over, so other's flags end up equal to this
			// layer's.
			_BitField.CopyTo(other._BitField);
            other.Constrained(a => {
            	a._InputGate = null;
            	if (_InputGate != null) {
            		// The gate is located in the target through its data set's index and its name.
            		// The copy fails if no such gate exists there.
            		var inputGateDataSet = a.Protocol.DataSetRefs.Find(_InputGate.DataSetRef.Index);
            		a._InputGate = a.Protocol.Gates.Find(inputGateDataSet, _InputGate.Name);
            		if (a._InputGate == null)
            			throw new ArgumentException("input gate does not exist in target protocol");
            	}
            });
			// These fields are written directly, without going through Constrained.
			other._Title = _Title;
			other._TitleY = _TitleY;
			other._Scale = _Scale;
			other._ScaleY = _ScaleY;
			other._LineStyle = _LineStyle;
			other._Alpha = _Alpha;
			other._LineThickness = _LineThickness;
			other._SmoothLevel = _SmoothLevel;
			// The measurement is found by name in other's own measurement protocol and assigned
			// through the public setter, which reruns its ownership checks and unused-measurement
			// cleanup.
			other.Constrained(a => {
				Measurement measurement = null;
				if (Measurement != null) {
					if (a._Owner.Owner == null)
						throw new ArgumentException("cannot copy this sheet item to a sheet item that is not owned by a node");
					var protocol = a.MeasurementProtocol;
					measurement = protocol.Measurements[MeasurementName];
					if (measurement == null)
						throw new ArgumentException("measurement not found in target protocol");
				}
				a.Measurement = measurement;
			});
			other.Constrained(a => {
				Measurement measurement = null;
				if (MeasurementY != null) {
					if (a._Owner.Owner == null)
						throw new ArgumentException("cannot copy this sheet item to a sheet item that is not owned by a node");
					var protocol = a.MeasurementProtocol;
					measurement = protocol.Measurements[MeasurementYName];
				}
				a.MeasurementY = measurement;
			});
		}
		
		/// <summary>
		/// Works like the other overload, but binds other to layerDataSet and resolves the gate and
		/// measurements against that data set and its protocol.
		/// </summary>
		public void CopyTo(OverlayLayer other, DataSetRef layerDataSet) {
			if (other == null)
				throw new ArgumentNullException("other");
			if (layerDataSet == null)
				throw new ArgumentNullException("layerDataSet");
			// sender/owner/protocol aren't settable.
			other.Constrained(a => a._DataSetRef = layerDataSet);
			other.Constrained(a => a._FillColor = _FillColor);
			other.Constrained(a => a._BitField.Set(CLIP_HIGH_LOW_CHANNELS, _BitField.Get(CLIP_HIGH_LOW_CHANNELS)));
			other.Constrained(a => a._BitField.Set(SMOOTH_DATA, _BitField.Get(SMOOTH_DATA)));
			_BitField.CopyTo(other._BitField);
			var destinationProtocol = layerDataSet.Owner.Owner;
            other.Constrained(a => {
            	a._InputGate = null;
            	if (_InputGate != null) {
            		// The gate is matched by name inside layerDataSet itself, not through the
            		// source gate's data set index.
            		a._InputGate = destinationProtocol.Gates.Find(layerDataSet, _InputGate.Name);
            		if (a._InputGate == null)
            			throw new ArgumentException("input gate does not exist in target data set");
            	}
            });
			other._Title = _Title;
			other._TitleY = _TitleY;
			other._Scale = _Scale;
			other._ScaleY = _ScaleY;
			other._LineStyle = _LineStyle;
			other._Alpha = _Alpha;
			other._LineThickness = _LineThickness;
			other._SmoothLevel = _SmoothLevel;
			other.Constrained(a => {
				Measurement measurement = null;
				if (Measurement != null) {
					var protocol = layerDataSet.Protocol;
					// If layerDataSet has no protocol, the lookup is skipped and the target's
					// measurement is cleared.
					if (protocol != null) {
						measurement = protocol.Measurements[MeasurementName];
						if (measurement == null)
							throw new ArgumentException("measurement not found in target protocol");
					}
				}
				a.Measurement = measurement;
			});
			other.Constrained(a => {
				Measurement measurement = null;
				if (MeasurementY != null) {
					var protocol = layerDataSet.Protocol;
					if (protocol != null) {
						measurement = protocol.Measurements[MeasurementYName];
						if (measurement == null)
							throw new ArgumentException("measurement not found in target protocol");
					}
				}
				a.MeasurementY = measurement;
			});
		}
		
		public override bool Equals(object obj) {
			return Equals(obj as OverlayLayer);
		}
		
		/// <summary>
		/// Data sets are compared by index and measurements by name through NameComparer. Alpha,
		/// line style and thickness, smooth level, band count and graphic type are left out.
		/// </summary>
		public bool Equals(OverlayLayer other) {
            return other != null
				&& object.Equals(_BitField, other._BitField)
				&& DataSetRef.IndexEquals(_DataSetRef, other._DataSetRef)
				&& object.Equals(_FillColor, other._FillColor)
				&& object.Equals(_InputGate, other._InputGate)
				&& object.Equals(_Title, other._Title)
				&& object.Equals(_TitleY, other._TitleY)
				&& object.Equals(_Scale, other._Scale)
				&& Measurement.NameComparer.Equals(MeasurementName, other.MeasurementName)
				&& Measurement.NameComparer.Equals(MeasurementYName, other.MeasurementYName)
				&& object.Equals(_ScaleY, other._ScaleY);
		}
		
		/// <summary>
		/// Hashes the same members, in the same forms, that Equals compares, so equal layers get
		/// equal hash codes.
		/// </summary>
		public override int GetHashCode() {
			return new HashCodeAccumulator()
				.CombineHashCode(_BitField)
				.CombineHashCode(_DataSetRef == null ? (object)null : _DataSetRef.Index)
				.CombineHashCode(_FillColor)
				.CombineHashCode(_InputGate)
				.CombineHashCode(_Title)
				.CombineHashCode(_TitleY)
				.CombineHashCode(_Scale)
				.CombineHashCode(MeasurementName, Measurement.NameComparer)
				.CombineHashCode(MeasurementYName, Measurement.NameComparer)
				.CombineHashCode(_ScaleY)
				.Result;
		}

        #region Internal Member

		internal BitField BitField {
			get { return _BitField; }
		}
		
		static int MaximumTitleLength {
			// 2^14, so titles up to 16384 characters are accepted.
			get { return (1 << 14); }
		}
		
		/// <summary>
		/// The action receives the element the owning collection holds at this layer's index. If
		/// the layer is not found (index below zero), the action is silently dropped.
		/// </summary>
		internal void Constrained(Action<OverlayLayer> action) {
            var index = _Owner.FindInstance(this);
            if (index >= 0)
                _Owner.Constrained(a => action(a[index]));
		}	
		
		/// <summary>
		/// The X and Y names are resolved lazily through InternalMeasurement and
		/// InternalMeasurementY; an empty or null name means no measurement.
		/// </summary>
		internal string MeasurementName { get; set; }
        internal string MeasurementYName { get; set; }

        #endregion

        #region Private Member

        /// <summary>
        /// Returns null for a valid title, so callers throw only when an exception object comes
        /// back.
        /// </summary>
        static Exception IsValidTitle(string value) {
            if (value == null)
				return new ArgumentNullException("value");
            if (value.Length > MaximumTitleLength)
                // value is too large
                return new ArgumentException("value too large");
            return null;
        }

        #endregion
    }
}
