/*
 * Describes the byte layout of records in a binary file format as classes that the interop
 * marshaller can fill field by field, and defines gate and parameter types that expose such values
 * through the IGate and IParameter interfaces. Every layout class uses sequential order with Pack
 * = 1, so the declared field order and the SizeConst values alone fix each byte offset. The gate
 * and parameter setters are internal, so only code in this assembly can fill them; outside callers
 * see read-only objects.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// Read the new style .xls format file.
    /// </summary>
    internal static class XL
    {
        /// <summary>
        /// Bit flags: the two defined values sit in bits 15 and 14 of a 16-bit word, so they can be
        /// tested together or apart with a bitwise AND, and None (0) means neither is set.
        /// </summary>
        [Flags]
        public enum Masks : int
        {
            None = 0,
            InvalidMask = 0x8000,                 // this data is not accessible
            LastItemMask = 0x4000                 // that's all folks....
        };

        /// <summary>
        /// Fixed-layout identification block. With the default ANSI character set each ByValTStr
        /// takes SizeConst bytes, so the record is 96 bytes: 82 bytes of text, 4 for attributes, 2
        /// for the version and 8 of padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Identifier
        {
            /// <summary>
            /// When read from native memory the string ends at the first zero byte inside the
            /// 10-byte field, so trailing bytes after a terminator are dropped.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string cyto_standard;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string instrument;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string file_type;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string software_version;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string os_file_name;
            [MarshalAs(UnmanagedType.U4)]
            public uint attributes;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 data_version_number;
            /// <summary>
            /// Private, yet still marshalled; it keeps the record at its full size, and removing it
            /// would shift every field that follows this block in any containing layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            private Int16[] pad;
        }
        /// <summary>
        /// File header whose first member is the identification block. The private size fields are
        /// kept only so the strings after them land on the right offsets; they are not exposed. One
        /// date_sizes value sits ahead of both date strings, and one time_sizes value ahead of both
        /// time strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class FileHeader
        {
            public Identifier identification;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 attributes;
            /// <summary>
            /// Read but not used to trim name: the marshalled string stops at its first zero byte
            /// regardless of this length.
            /// </summary>
            [MarshalAs(UnmanagedType.I2)]
            private Int16 name_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;

            [MarshalAs(UnmanagedType.I2)]
            private Int16 date_sizes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string date_created;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string date_last_modified;
            [MarshalAs(UnmanagedType.I2)]
            private Int16 time_sizes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string time_created;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string time_last_modified;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 section_attributes;
            /// <summary>
            /// Signed 32-bit value, so a corrupt or oversized header can yield a negative length;
            /// check the sign before using it as a size.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 file_length;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 file_checksum;
            /// <summary>
            /// Signed 16-bit count: values above 32767 in the file read as negative, so bound loops
            /// on it against zero as well as the upper limit.
            /// </summary>
            [MarshalAs(UnmanagedType.I2)]
            public Int16 number_of_sections;
            /// <summary>
            /// Signed byte position read from the file; a negative value cannot be used as a stream
            /// offset without a check.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 sections_offset_start;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 file_number;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 number_of_sections_selected;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 positives_analysis;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 dilution_factor;
        }
        /// <summary>
        /// One section table entry. With ANSI strings it spans 54 bytes: 2 for label_size, 32 for
        /// the label, 2 each for the code and entry count, 4 each for entry size and offset, and 8
        /// of padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SectionDescriptor
        {
            /// <summary>
            /// The marshaller does not consult this length when filling label, so the two can
            /// disagree; the string is cut at the first zero byte instead.
            /// </summary>
            [MarshalAs(UnmanagedType.I2)]
            public Int16 label_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string label;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 identifier_code;		/* Unique Key */
            [MarshalAs(UnmanagedType.I2)]
            public Int16 number_of_entries;
            /// <summary>
            /// Signed; multiplying it by number_of_entries in 32-bit arithmetic can overflow for
            /// large file values, so widen to long before computing a byte span.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 size_of_each_entry;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 offset;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            private Int16[] pad;
        }

        /// <summary>
        /// Section codes. NullSection is 0 and the names after it count up from 1 to
        /// HistogramHeaderSection at 13; UserRunInfoSection is pinned at 15, so 14 has no name and
        /// Enum.IsDefined returns false for it. The rest follow on, ending with OptionInfoSection
        /// at 29.
        /// </summary>
        public enum SectionIdentifier
        {
            NullSection = 0,                    /* Undefined Section_id!	*/
            HistogramEntrySection,
            DeliveryInfoSection,
            SignalInfoSection,
            RatioInfoSection,
            CounterInfoSection,
            LaserInfoSection,
            DetectorInfoSection,
            GatedAmplifierSection,
            RateMeterInfoSection,
            HistogramDataSection,
            ListModeDataOffset,
            ProtocolHeaderSection,
            HistogramHeaderSection,
            UserRunInfoSection = 15,
            ColorEquationSection,
            LinearRegionSection,
            RectilinearRegionSection,
            AmorphousRegionSection,
            QuadRegionSection,
            ScopeInfoSection,
            ListModeHeaderSection,
            FilterSection,
            AcquiredProtocolSection,
            PlateCharacterSection,
            AutoCloneHeaderSection,
            AutoCloneInfoSection,
            ListGateInfoSection,
            OptionInfoSection,
            /// <summary>
            /// Alias with the same value, 29, as OptionInfoSection; because two names share that
            /// value, Enum.ToString or GetName for 29 may return either name.
            /// </summary>
            MaxDefinedSection = OptionInfoSection
        }

        /// <summary>
        /// Histogram entry record. Its array fields are null on a new instance and get their fixed
        /// lengths only when marshalled from memory, so code that builds one with new must allocate
        /// each array to its SizeConst before writing it out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class HistogramEntry
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 attributes;
            /// <summary>
            /// Length value stored ahead of the 32-byte title; as with the other size fields, the
            /// marshalled title ignores it and stops at its first zero byte.
            /// </summary>
            [MarshalAs(UnmanagedType.I2)]
            public Int16 title_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string title;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 file_name_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string file_name;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 id_number;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 number_of_parameters;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 number_of_channels;
            /// <summary>
            /// Three slots, one per possible axis, matching the three axis label sizes and the
            /// three axis label strings further down; number_of_parameters, not the array length,
            /// says how many slots are in use.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Int16[] parameter_code;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Int16[] parameter_code_options;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 gating_equation_index;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 gating_equation_attributes;
            [MarshalAs(UnmanagedType.U4)]
            private UInt32 advanced_equation_index;
            [MarshalAs(UnmanagedType.U4)]
            private UInt32 analysis_equation;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 scaling_flag;
            /// <summary>
            /// Sixteen unsigned 16-bit levels kept exactly as read; nothing here scales or checks
            /// them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public UInt16[] scaling_levels;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 display_disable;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 display_code;	/* log/linear display code. */
            [MarshalAs(UnmanagedType.I2)]
            public Int16 storage_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 storage_device_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 analysis_index;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 analysis_results;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Int16[] axis_labels_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string axis_label1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string axis_label2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string axis_label3;
            /// <summary>
            /// Signed 32-bit; a count above Int32.MaxValue in the file would read as negative.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 total_count;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 data_offset;
            /// <summary>
            /// Private and not exposed; it stays in the layout so the fields after it keep their
            /// offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            private Int32 data_ptr;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 display_option;
            /* PArr String - includes gating region strings */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public UInt32[] region_pointers;
            [MarshalAs(UnmanagedType.I4)]
            private Int32 color_ptr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            private Int16[] pad2;

            [MarshalAs(UnmanagedType.I4)]
            private Int32 user_info_ptr;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 stop_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Int16[] log_value;
            /// <summary>
            /// Kept as 20 raw bytes with no decoding; dual_stats below is held the same way.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] single_stats;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] dual_stats;

            /// <summary>
            /// Trailing 26-byte string that pads the record to its full length; as a private
            /// ByValTStr it is read but never exposed.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 26)]
            private string pad;
        }
        /// <summary>
        /// Per-signal record. The private discriminator and the one-element pad are marshalled only
        /// to hold the byte layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SignalInfo
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 attributes;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 name_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 detector_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 signal_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 parameter_number;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 log_value;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 data_size;
            [MarshalAs(UnmanagedType.I2)]
            private Int16 discriminator;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 prism_divider;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 number_of_channels;	/* SYRES specific?? */
            [MarshalAs(UnmanagedType.I2)]
            public Int16 routed_signal_code;	/* SYTOX specific?? */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private Int16[] pad;
        }
        /// <summary>
        /// Per-detector record. The compensation and signal_pad arrays each hold nine signed 16-bit
        /// values and are null until marshalled in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DetectorInfo
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 attributes;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 name_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 signal_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 laser_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 filter_pack_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 sensitivity;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 delay_on_or_off;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 integral_gain;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 peak_gain;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public Int16[] compensation;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public Int16[] signal_pad;

            [MarshalAs(UnmanagedType.I2)]
            public Int16 discriminator;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 source_signal_for_aux;	/* For EMNAS Type II */
            /// <summary>
            /// Sixteen private Int16 values (32 bytes) that close out the record's fixed size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private Int16[] pad;
        }
        /// <summary>
        /// One-dimensional region on a single signal. min and max are signed 16-bit values stored
        /// as read, with no check that min is below max.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class LinearRegion
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 attributes;
            [MarshalAs(UnmanagedType.I2)]
            private Int16 name_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 id;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 index;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 signal_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 min;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 max;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 offset;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 display_color;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 hist_drawn_on;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 positive_parameter_flag;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 negative_parameter_flag;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 print;
            /// <summary>
            /// Nineteen Int16 values (38 bytes) of padding; the rectilinear and amorphous regions
            /// end with the same amount.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
            private Int16[] pad;
        }
        /// <summary>
        /// Two-dimensional box region. It opens with the same attributes, name size, name, id and
        /// index fields as the other region records, so the first 42 bytes line up across them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class RectilinearRegion
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 attributes;
            [MarshalAs(UnmanagedType.I2)]
            private Int16 name_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 id;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 index;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 x_signal_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 y_signal_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 x_min;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 x_max;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 y_min;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 y_max;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 display_color;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 hist_drawn_on;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 positive_parameter_flag;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 negative_parameter_flag;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 print;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
            private Int16[] pad;
        }
        /// <summary>
        /// Polygon region holding up to 128 vertices in two parallel coordinate arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AmorphousRegion
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 attributes;
            [MarshalAs(UnmanagedType.I2)]
            private Int16 name_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 id;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 index;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 x_signal_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 y_signal_code;
            /// <summary>
            /// Vertex count read from the file; loops over the coordinate arrays should stop at the
            /// smaller of this value and 128, and at zero if it is negative, or they index past the
            /// fixed arrays.
            /// </summary>
            [MarshalAs(UnmanagedType.I2)]
            public Int16 number_vertices;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public Int16[] x_coordinates;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public Int16[] y_coordinates;

            [MarshalAs(UnmanagedType.I2)]
            public Int16 display_color;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 hist_drawn_on;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 print;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
            private Int16[] pad;
        }
        /// <summary>
        /// Quadrant region defined by an x and a y intercept; it carries ec_quadrant where the box
        /// region has its two parameter flags, and its padding is 18 Int16 values rather than 19.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class QuadStatRegion
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 attributes;
            [MarshalAs(UnmanagedType.I2)]
            private Int16 name_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 id;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 index;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 x_signal_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 y_signal_code;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 x_intercept;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 y_intercept;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 display_color;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 hist_drawn_on;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 ec_quadrant;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 print;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
            private Int16[] pad;
        }
        /// <summary>
        /// Eight-byte pair of unsigned 32-bit values with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class ColorEquation
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 color_equation_attributes;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 color_equation_index;
        }
    }
    /// <summary>
    /// Gate description exposed through IGate. The string properties never hand back null: a
    /// missing value reads as an empty string.
    /// </summary>
    public class XLGate : IGate
    {
        #region Fields

        /// <summary>
        /// Null means no color was assigned; no default color is substituted.
        /// </summary>
        private int? _Color;
        private string _Logic;
        private string _Formula;
        private string _Name;

        #endregion

        #region Public Properties

        /// <summary>
        /// Unlike the string properties, this passes null straight through, so callers must handle
        /// a missing color themselves.
        /// </summary>
        public int? Color
        {
            get
            {
                return _Color;
            }
            internal set
            {
                _Color = value;
            }
        }

        /// <summary>
        /// Coalesces a null backing value to "", so callers can compare or concatenate without null
        /// checks.
        /// </summary>
        public string Formula
        {
            get
            {
                return _Formula ?? "";
            }
            internal set
            {
                _Formula = value;
            }
        }

        public string Logic
        {
            get
            {
                return _Logic ?? "";
            }
            internal set
            {
                _Logic = value;
            }
        }

        public string Name
        {
            get
            {
                return _Name ?? "";
            }
            internal set
            {
                _Name = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds "Name: Logic" from whichever parts are present. With name "R1" and logic "A and
        /// B" the result is "R1: A and B"; with only logic it is "A and B"; with neither it is
        /// "empty".
        /// </summary>
        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

            // Reads the backing fields rather than the properties, so a null value and an empty
            // string are skipped in the same way.
            if (!String.IsNullOrEmpty(_Name))
            {
                b.AppendFormat("{0}", _Name);
            }

            if (!String.IsNullOrEmpty(_Logic))
            {
                // The separator is added only when a name was written first, so a gate with logic
                // but no name does not start with ": ".
                if (b.Length > 0)
                {
                    b.Append(": ");
                }

                b.Append(_Logic);
            }

            // Falls back to a fixed word so the result is never empty, which keeps the gate
            // visible in lists and logs.
            if (b.Length <= 0)
            {
                b.Append("empty");
            }

            return b.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Parameter description exposed through IParameter. Only the name and the decade count hold
    /// data; the other interface values always return null.
    /// </summary>
    public class XLParameter : IParameter
    {
        #region Fields

        private double? _Decades;
        private string _Name;

        #endregion

        #region Public Properties

        /// <summary>
        /// No address is kept for this kind of parameter, so this always returns null.
        /// </summary>
        public int? Address
        {
            get
            {
                return null;
            }
        }

        public double? Decades
        {
            get
            {
                return _Decades;
            }
            internal set
            {
                _Decades = value;
            }
        }

        /// <summary>
        /// Returns the same value as Name and, unlike XLGate, does not coalesce null, so it can be
        /// null.
        /// </summary>
        public string Description
        {
            get
            {
                return _Name;
            }
        }

        /// <summary>
        /// Always null; no gain value is stored. Range and Voltage below behave the same way.
        /// </summary>
        public double? Gain
        {
            get
            {
                return null;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            internal set
            {
                _Name = value;
            }
        }

        public double? Range
        {
            get
            {
                return null;
            }
        }

        public double? Voltage
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Formats the name with the decade count in parentheses. For name "FL1" and Decades 4 the
        /// result is "FL1 (4)". A null Decades is boxed as null and appends nothing, giving "FL1
        /// ()", and a null name gives " (4)". The number is formatted with the current culture, so
        /// 4.5 can appear as "4,5".
        /// </summary>
        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append(_Name);
            b.Append(" (");
            b.Append(_Decades);
            b.Append(")");

            return b.ToString();
        }

        #endregion
    }
}
