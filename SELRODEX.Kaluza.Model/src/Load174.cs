/*
 * Rebuilds an in-memory worklist tree from a serialized element stream read through a Serializer,
 * including each entry's data set, compensation, protocol, gates, constraints, sheets and sheet
 * items. Analysis is the entry point: it stores the serializer in _Serializer, which every other
 * reader relies on, and walks the worklist recursively, loading each entry's data set, then its
 * child entries, then its protocol. Most readers consume one named element in strict document
 * order and assign the parsed text to a same-named property of a target object, through compiled
 * accessors cached in the static _Properties table. Cross references such as input gates, visible
 * gates, constraints and anchor nodes are held as names or IDs while reading. They are resolved
 * only after their targets exist, and a name that cannot be found throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Sequential reader for one serialized layout. Each method must consume elements in exactly
    /// the order they appear in the stream, because reads are forward-only. Optional elements are
    /// detected with IsStartElement before they are consumed.
    /// </summary>
    internal class Load174 : ISerializerLoad
    {
        /// <summary>
        /// Assigned only by Analysis and read by every reader, either directly or through the
        /// Serializer property, so Analysis must run before any other member.
        /// </summary>
        private Serializer _Serializer;
        /// <summary>
        /// Compiled getter and setter pairs keyed by runtime type and property name. The field is
        /// static, so all Load174 instances share it, and it gains one entry the first time each
        /// type and name pair is resolved.
        /// </summary>
        private static Dictionary<PropertyKey, PropertyValue> _Properties = new Dictionary<PropertyKey, PropertyValue>();

        /// <summary>
        /// Resets the control-number cache that WorklistEntry later fills through
        /// StoreControlNumber, binds the serializer, and then reads CompensationMode followed by
        /// the top-level Worklist entries.
        /// </summary>
        public void Analysis(Serializer serializer, Analysis value)
        {
            LoadUtilities.ClearControlNumberCache();
            _Serializer = serializer;
            Struct("Analysis", () =>
            {
                Enumeration("CompensationMode", value);
                // The clear action is a no-op, so top-level entries are appended to whatever the
                // worklist already holds. RefreshWorklist runs once, after every entry and its
                // descendants have been read.
                Collection("Worklist", "Entry", value.Worklist, () => { }, this.RefreshWorklist, this.WorklistItem);
            });
        }

        /// <summary>
        /// Collection2 body for one Annotation element. item.Value is the annotation that
        /// AnnotationsItem has just appended to the list, and its fields are read in stream order:
        /// IsSelected, the Text struct, then the four coordinates.
        /// </summary>
        private void Annotation(string tag, object user, CollectionItem item)
        {
            var annotation = (Annotation)item.Value;
            BooleanA("IsSelected", annotation);
            Struct("Text", () =>
            {
                Struct("Format", () =>
                {
                    // BackgroundColor and ForegroundColor receive fixed fallback patterns here
                    // instead of null. When those elements are absent, the static TextFormat
                    // writer therefore stores these patterns rather than its own defaults. The
                    // other settings still fall back inside TextFormat.
                    TextFormat(annotation.TextFormat, NullableColorPattern("BackgroundColor") ?? new ColorPattern(0xa5, 0xff, 0xff, 0xff), NullableBoolean("Bold"), StringX("FontFamily"), NullableDouble("FontSize"), NullableColorPattern("ForegroundColor") ?? new ColorPattern(0xa5, 0x00, 0x00, 0x00), NullableBoolean("Italic"), NullableBoolean("Underline"));
                });
                Struct("Formula", () =>
                {
                    annotation.Text = StringX("Value");
                });
            });
            // X0, X1, Y0 and Y1 are assigned by name through Exchange and SetProperty, so the
            // annotation's runtime type must expose properties with exactly these names and
            // double-compatible types.
            Double("X0", annotation);
            Double("X1", annotation);
            Double("Y0", annotation);
            Double("Y1", annotation);
        }

        /// <summary>
        /// Works for any owner that implements IDefinesAnnotations. Its list is emptied by
        /// AnnotationsInit and then refilled with one annotation per Annotation element.
        /// </summary>
        protected void Annotations(string tag, object value)
        {
            var annotationOwner = (IDefinesAnnotations)value;
            this.Collection2(tag, annotationOwner.Annotations, this.AnnotationsInit, this.Empty, this.AnnotationsItem);
        }

        /// <summary>
        /// Init callback for Collection2. It empties the list so that loaded annotations replace
        /// existing ones, and it returns null because the annotation readers share no state.
        /// </summary>
        private object AnnotationsInit(AnnotationList value)
        {
            value.Clear();

            return null;
        }

        /// <summary>
        /// Returns null when the current element is not Annotation, which ends the Collection2
        /// loop. Otherwise it appends a new annotation and pairs it with the Annotation body
        /// reader.
        /// </summary>
        private CollectionItem AnnotationsItem(object user, object value)
        {
            if (this.Serializer.IsStartElement("Annotation"))
            {
                var list = (AnnotationList)value;

                return new CollectionItem("Annotation", list.Add(), this.Annotation);
            }

            return null;
        }

        /// <summary>
        /// Reads consecutive Value elements into comp.Autofluorescence, starting at index 0 in
        /// document order, and stops at the first element that is not named Value. For example,
        /// three Value elements fill indexes 0, 1 and 2. DataSet sets comp.Size from the column
        /// count before this runs.
        /// </summary>
        protected virtual void Autofluorescence(string tag, object value)
        {
            var comp = (ListmodeCompensation)value;

            this.Struct(tag, () =>
            {
                int i = 0;

                while (this.Serializer.IsStartElement("Value"))
                {
                    comp.Autofluorescence[i++] = this.Double("Value");
                }
            });
        }

        /// <summary>
        /// Parses the element text with bool.Parse and assigns it to the property named tag. The
        /// text must be a literal that bool.Parse accepts, such as true or False.
        /// </summary>
        protected void Boolean(string tag, object value)
        {
            this.Exchange(tag, value, (s, t) => bool.Parse(s));
        }

        /// <summary>
        /// App-state variant. When IncludeAppState is false nothing is read at all, so if the
        /// element is present, the next reader will be positioned on it.
        /// </summary>
        protected void BooleanA(string tag, object value)
        {
            if (this.Serializer.IncludeAppState)
            {
                this.Boolean(tag, value);
            }
        }

        /// <summary>
        /// Adds a boolean gate under name to the given data set reference and fills it from the
        /// element body. It returns the InputGate name, or null when that element is absent. Gates
        /// resolves the returned name only after every gate exists, so an input may refer to a gate
        /// that appears later in the stream.
        /// </summary>
        private string BooleanGate(string tag, DataSetRef ds, string name, GateList value)
        {
            var gate = value.AddBooleanGate(ds, name);

            string input = null;
            this.Serializer.ReadStartElement(tag);
            // When no Color element is present, the IsDefaultColor property is set to true instead
            // (see DefaultColorPattern).
            this.DefaultColorPattern("Color", "IsDefaultColor", gate);
            this.NullableIntA("EngineID", gate);
            this.String("ExpressionText", gate);
            this.Enumeration("GateStatistics", gate);
            // InputGate is optional and sits between GateStatistics and IsColorEnabled. The name
            // is returned rather than resolved here, because the gate it names may not have been
            // loaded yet.
            if (this.Serializer.IsStartElement("InputGate"))
            {
                input = this.LoadString("InputGate");
            }
            this.Boolean("IsColorEnabled", gate);
            this.BooleanA("IsSelected", gate);
            this.Boolean("ShowGateStatisticsLabel", gate);
            this.Serializer.ReadEndElement();

            return input;
        }

        /// <summary>
        /// Parses with the invariant culture into the property named tag. Text outside 0 to 255 is
        /// rejected by byte.Parse.
        /// </summary>
        protected void Byte(string tag, object value)
        {
            this.Exchange(tag, value, (s, t) => byte.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Loads nested worklist entries with the same WorklistItem and WorklistEntry pair used at
        /// the top level, so the tree recurses to any depth. The child list is cleared first, and
        /// RefreshWorklist receives the child list afterwards.
        /// </summary>
        private void Children(string tag, object value)
        {
            var update = (WorklistEntry)value;

            this.Collection(tag, "Entry", update.Children, update.Children.Clear, this.RefreshWorklist, this.WorklistItem);
        }

        /// <summary>
        /// Appends one ColorPattern built from a Color integer and a Pattern enum member name.
        /// Enum.Parse without an ignore-case flag matches the name case-sensitively.
        /// </summary>
        private void ClassifierColor(string tag, object user, CollectionItem item)
        {
            var colors = (IList<ColorPattern>)item.Value;
            int color = this.Int("Color");
            var pattern = (Pattern)Enum.Parse(typeof(Pattern), this.StringX("Pattern"));

            colors.Add(new ColorPattern()
            {
                Color = color,
                Pattern = pattern
            });
        }

        /// <summary>
        /// Replaces the tree plot's classifier colors with the Classifier elements found under tag,
        /// in document order.
        /// </summary>
        protected void ClassifierColors(string tag, object value)
        {
            var item = (TreePlotSheetItem)value;

            this.Collection2(tag, item.ClassifierColors, this.ClassifierColorsInit, this.Empty, this.ClassifierColorsItem);
        }

        private object ClassifierColorsInit(IList<ColorPattern> value)
        {
            value.Clear();

            return null;
        }

        /// <summary>
        /// Every Classifier element uses the same list as its item value, so ClassifierColor
        /// appends to that list rather than filling a per-element object. The method is virtual, so
        /// a derived loader can accept other element names.
        /// </summary>
        protected virtual CollectionItem ClassifierColorsItem(object user, object value)
        {
            if (this.Serializer.IsStartElement("Classifier"))
            {
                return new CollectionItem("Classifier", value, this.ClassifierColor);
            }

            return null;
        }

        /// <summary>
        /// Generic list reader. It clears the target, then inside the tag1 wrapper repeatedly asks
        /// add for the next item; add checks the current element against tag and returns null to
        /// stop. For each item it consumes the start tag, lets item.Inner read the body, and
        /// finally calls refresh on the whole collection.
        /// </summary>
        private void Collection(string tag1, string tag, object value, Action clear, Action<object> refresh, Func<string, object, CollectionItem> add)
        {
            clear();
            Struct(tag1, () =>
            {
                while (true)
                {
                    var item = add(tag, value);
                    if (item == null)
                    {
                        break;
                    }

                    // Emptiness must be sampled before ReadStartElement moves past the start tag.
                    // An empty item has neither a body nor an end tag, so both Inner and
                    // ReadEndElement are skipped for it.
                    bool isEmpty = this.Serializer.IsEmptyElement;
                    this.Serializer.ReadStartElement(item.Tag);
                    if (!isEmpty)
                    {
                        item.Inner(tag, null, item);
                        this.Serializer.ReadEndElement();
                    }
                }
            });
            refresh(value);
        }

        /// <summary>
        /// Variant of Collection in which init prepares the target and returns a user object. That
        /// object is passed to add and to every Inner call, and term receives it at the end. Every
        /// init used in this class clears its list and returns null.
        /// </summary>
        private void Collection2<T>(string tag, T value, Func<T, object> init, Action<object, object> term, Func<object, object, CollectionItem> add)
        {
            object user = init(value);
            Struct(tag, () =>
            {
                while (true)
                {
                    var item = add(user, value);
                    if (item == null)
                    {
                        break;
                    }

                    // In this variant Inner runs even for an empty item element, and only the
                    // end-tag read depends on emptiness. Inner receives the wrapper tag, not the
                    // item tag.
                    bool isEmpty = this.Serializer.IsEmptyElement;
                    this.Serializer.ReadStartElement(item.Tag);
                    item.Inner(tag, user, item);
                    if (!isEmpty)
                    {
                        this.Serializer.ReadEndElement();
                    }
                }
            });
            term(user, value);
        }

        /// <summary>
        /// Reads a nested Color struct and then a Threshold, and appends the resulting ColorBand
        /// value to the band list. Both structs start from default and are filled field by field,
        /// so the color captured in the lambda is the one stored in the band.
        /// </summary>
        protected virtual void ColorBand(string tag, object user, CollectionItem item)
        {
            var bands = (ColorBandList)item.Value;
            ColorPattern color;

            color = default(ColorPattern);
            Struct("Color", () =>
            {
                color.Color = this.Int("Color");
                color.Pattern = (Pattern)Enum.Parse(typeof(Pattern), this.StringX("Pattern"));
            });

            ColorBand cb;

            cb = default(ColorBand);
            cb.Color = color;
            cb.Threshold = this.Int("Threshold");
            bands.Add(cb);
        }

        /// <summary>
        /// Replaces a scatter plot's color bands with the Band elements under tag, using
        /// ColorBandsInit to clear the list first.
        /// </summary>
        private void ColorBands(string tag, object value)
        {
            var item = (ScatterPlotSheetItem)value;
            this.Collection2(tag, item.ColorBands, this.ColorBandsInit, this.Empty, this.ColorBandsItem);
        }

        private object ColorBandsInit(ColorBandList value)
        {
            value.Clear();

            return null;
        }

        /// <summary>
        /// Band elements all share the band list as their item value, and ColorBand appends one
        /// entry per element.
        /// </summary>
        private CollectionItem ColorBandsItem(object user, object value)
        {
            if (this.Serializer.IsStartElement("Band"))
            {
                return new CollectionItem("Band", value, this.ColorBand);
            }

            return null;
        }

        /// <summary>
        /// Reads a Color integer and a Pattern name inside the required tag element, then assigns
        /// the struct to value's property named tag. Unlike NullableColorPattern, the element must
        /// be present.
        /// </summary>
        protected void ColorPattern(string tag, object value)
        {
            ColorPattern c;

            c = default(ColorPattern);
            this.Serializer.ReadStartElement(tag);
            c.Color = this.Int("Color");
            c.Pattern = (Pattern)Enum.Parse(typeof(Pattern), this.StringX("Pattern"));
            this.Serializer.ReadEndElement();
            SetProperty(value, c, tag);
        }

        /// <summary>
        /// Fills one DataColumn created by ColumnsItem. Fields are consumed in stream order; some
        /// are applied through setter methods and others through properties set by name.
        /// </summary>
        protected virtual void Column(string tag, object user, CollectionItem item)
        {
            var column = (DataColumn)item.Value;

            this.String("Description", column);
            this.String("Detector", column);
            column.SetGain(this.Double("Gain"));
            this.Int("HighBits", column);
            // IsCompensationShown is parsed from raw text because it does not map to a property.
            // When it is false, the column becomes CompensationHidden together with Hidden. When
            // it is true, the state is reset to NoState, replacing any flags the column already
            // had.
            bool isCompensationShown = bool.Parse(this.StringX("IsCompensationShown"));

            column.State = isCompensationShown ? DataColumnState.NoState : (DataColumnState.CompensationHidden | DataColumnState.Hidden);
            column.SetLogBase(this.Double("LogBase"));
            column.SetLogDecades(this.Double("LogDecades"));
            column.SetMaximumValue(this.Double("MaximumValue"));
            column.SetOriginalName(this.StringX("OriginalName"));
            column.SetRange(this.Double("Range"));
            column.SetScale(this.Scale("Scale"));
            this.Enumeration("SignalMeasurement", column);
            // The stored value is applied as the source index at position 0.
            column.SetSourceIndexes(0, this.Int("SourceColumnIndex"));
            this.Enumeration("SourceType", column);
            column.SetVoltage(this.Double("Voltage"));
        }

        /// <summary>
        /// Replaces the data set's columns, then builds measurements from the completed list.
        /// DataSet relies on the column count being final once this returns.
        /// </summary>
        private void Columns(string tag, object value)
        {
            var ds = (DataSet)value;

            this.Collection(tag, "Column", ds.Columns, ds.Columns.Clear, this.Empty, this.ColumnsItem);
            LoadUtilities.CreateMeasurements(ds.Columns);
        }

        /// <summary>
        /// The Name attribute is read before the start tag is consumed, and the column is created
        /// under that name before Column reads its body.
        /// </summary>
        private CollectionItem ColumnsItem(string tag, object value)
        {
            CollectionItem r = null;
            if (this.Serializer.IsStartElement(tag))
            {
                string name = this.Serializer.GetAttribute("Name");
                var column = ((DataColumnList)value).Add(name);

                r = new CollectionItem("Column", column, this.Column);
            }

            return r;
        }

        /// <summary>
        /// Reads only the Name attribute and the start tag; no body or end tag is consumed here.
        /// LoadUtilities then derives a measurement in the protocol from the named column.
        /// </summary>
        private void ColumnTransformationItem(string tag, Protocol protocol)
        {
            string name = this.Serializer.GetAttribute("Name");

            this.Serializer.ReadStartElement(tag);
            LoadUtilities.MeasurementFromColumnTransformation(protocol, name);
        }

        /// <summary>
        /// Reads Autofluorescence and then Spillover into item, inside the tag wrapper.
        /// </summary>
        private void Compensation(string tag, ListmodeCompensation item)
        {
            this.Struct(tag, () =>
            {
                this.Autofluorescence("Autofluorescence", item);
                this.Spillover("Spillover", item);
            });
        }

        /// <summary>
        /// Fills the existing DataSet returned by the property named tag rather than creating a new
        /// one. The order matters: columns come first so the compensation can be sized to
        /// ds.Columns.Count. The compensation is then converted according to Serializer.Version,
        /// and signal priority and FinalizeDataSet run only after the whole set has been read.
        /// </summary>
        private void DataSet(string tag, object value)
        {
            DataSet ds = (DataSet)GetProperty(value, tag);

            this.Struct
            (
                tag,
                () =>
                {
                    this.Columns("Columns", ds);

                    // This compensation object is separate from the data set's SourceCompensation.
                    // It is sized to the column count just loaded before Compensation writes
                    // values into it.
                    var comp = new ListmodeCompensation(ds);

                    comp.Size = ds.Columns.Count;
                    this.Compensation("Compensation", comp);
                    CompensationProcessor.ConvertToDetectorComp(this.Serializer.Version, comp);
                    this.NullableIntA("EngineID", ds);
                    this.MetadataCollection("Metadata", ds);
                    this.String("Name", ds);
                    this.NullableDouble("Pad", ds);
                    this.Segments("Segments", ds);
                    // SourceCompensation is filled in place on the data set's own object.
                    this.Compensation("SourceCompensation", ds.SourceCompensation);
                }
            );

            // The signal priority order is the enum's default member, then Height, then Area, then
            // Width.
            ds.SetSignalPriority
            (
                new[]
                {
                    default(SignalMeasurement),
                    SignalMeasurement.Height,
                    SignalMeasurement.Area,
                    SignalMeasurement.Width
                }
            );

            // Runs after every part of the data set, including segments, has been read.
            LoadUtilities.FinalizeDataSet(ds);
        }

        /// <summary>
        /// Reads an integer index and resolves it against the DataSetRefs of the device's protocol.
        /// A missing protocol throws before the element is read.
        /// </summary>
        protected void DataSetRef(string tag, object value)
        {
            var device = (IDisplaysEvents)value;
            var protocol = device.Protocol;

            if (protocol == null)
            {
                throw new NotSupportedException("cannot find protocol");
            }

            int index = this.Int(tag);

            device.DataSetRef = protocol.DataSetRefs.Find(index);
        }

        /// <summary>
        /// Advances the reader past the DataSetRefs element and each Ref child without changing the
        /// protocol. The Index attribute is read but not stored.
        /// </summary>
        private void DataSetRefs(string tag)
        {
            // Emptiness is sampled before the start tag is consumed, so an empty DataSetRefs
            // element skips the end-tag read.
            bool isEmpty = this.Serializer.IsEmptyElement;
            this.Serializer.ReadStartElement(tag);
            while (this.Serializer.IsStartElement("Ref"))
            {
                this.Serializer.GetAttribute("Index");
                this.Serializer.ReadStartElement("Ref");
            }
            if (!isEmpty)
            {
                this.Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so the stored text is not interpreted with the
        /// machine's date format.
        /// </summary>
        private void DateTime(string tag, object value)
        {
            this.Exchange(tag, value, (s, t) => System.DateTime.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads the common sheet-item header first: IsSelected, Layer, Location, Page, Size and
        /// Title. Every sheet-item reader here does the same except StatisticsSheetItem, which
        /// reads Gates first. AxisFormat and TitleFormat are reset to defaults, while TextFormat is
        /// read from the stream.
        /// </summary>
        private void DateTimeSheetItem(string tag, object value)
        {
            var item = (DateTimeSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Enumeration("DateTimeFormat", item);
                    this.DateTime("LastUpdate", item);
                    TextFormat(item.AxisFormat);
                    this.TextFormat("TextFormat", item.TextFormat);
                    TextFormat(item.TitleFormat);
                }
            );
        }

        /// <summary>
        /// If the tag element is present it is loaded as a ColorPattern. Otherwise the def property
        /// is set to true. When a color is present, the def property is left unchanged.
        /// </summary>
        private void DefaultColorPattern(string tag, string def, object value)
        {
            if (this.Serializer.IsStartElement(tag))
            {
                ColorPattern(tag, value);
            }
            else
            {
                SetProperty(value, true, def);
            }
        }

        /// <summary>
        /// Reads a required element's text and parses it with the invariant culture, so '.' is
        /// always the decimal separator whatever the machine culture.
        /// </summary>
        protected double Double(string tag)
        {
            return double.Parse(this.LoadString(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Property form of Double: the parsed value is assigned to value's property named tag.
        /// </summary>
        protected void Double(string tag, object value)
        {
            this.Exchange(tag, value, (s, t) => double.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same pattern as BooleanGate, but with elliptical geometry: A, Angle, B, X and Y, plus a
        /// transformation for each axis. XTransformation binds gate.Axes[0] and YTransformation
        /// binds gate.Axes[1].
        /// </summary>
        private string EllipticalGate(string tag, DataSetRef ds, string name, GateList value)
        {
            var gate = value.AddEllipticalGate(ds, name);

            string input = null;
            this.Serializer.ReadStartElement(tag);
            this.Double("A", gate);
            this.Double("Angle", gate);
            this.Double("B", gate);
            this.DefaultColorPattern("Color", "IsDefaultColor", gate);
            this.NullableIntA("EngineID", gate);
            this.Enumeration("GateStatistics", gate);
            if (this.Serializer.IsStartElement("InputGate"))
            {
                input = this.LoadString("InputGate");
            }
            this.Boolean("IsColorEnabled", gate);
            this.BooleanA("IsSelected", gate);
            this.PointM("LabelOffset", gate);
            this.Boolean("ShowGateStatisticsLabel", gate);
            this.Double("X", gate);
            this.Transformation("XTransformation", gate);
            this.Double("Y", gate);
            this.Transformation("YTransformation", gate);
            this.Serializer.ReadEndElement();

            return input;
        }

        /// <summary>
        /// No-op callbacks whose shapes match the refresh, term and Inner delegates. They are used
        /// where a collection needs no post-processing or an item has no body to read.
        /// </summary>
        protected void Empty(object value)
        {
        }
        protected void Empty(object user, object value)
        {
        }
        protected void Empty(string tag, object user, object value)
        {
        }

        /// <summary>
        /// Parses the text as a member name of the target property's declared type, which
        /// GetPropertyType finds. That type must be an enum, and the match is case-sensitive.
        /// </summary>
        protected void Enumeration(string tag, object value)
        {
            this.Exchange(tag, value, (s, t) => Enum.Parse(t, s));
        }

        /// <summary>
        /// Core of the typed readers. StringX supplies the raw text: null when the element is
        /// absent, empty for an empty element. target converts that text using the property's
        /// declared type, and SetProperty assigns the result to value's property named tag.
        /// </summary>
        private void Exchange<T>(string tag, object value, Func<string, Type, T> target)
        {
            SetProperty(value, target(this.StringX(tag), GetPropertyType(value, tag)), tag);
        }

        /// <summary>
        /// Reads an element made of a Format struct and a Formula wrapper holding a Value, and
        /// returns only the formula text. The format is read into a local TextFormat that is not
        /// returned, which serves only to move the reader past it.
        /// </summary>
        protected string FormattedFormula(string tag)
        {
            this.Serializer.ReadStartElement(tag);

            var format = new TextFormat();

            TextFormat("Format", format);
            // Formula is opened with ReadStartElement and later closed by the first
            // ReadEndElement. The second ReadEndElement closes the outer tag.
            this.Serializer.ReadStartElement("Formula");

            string value = this.StringX("Value");

            this.Serializer.ReadEndElement();
            this.Serializer.ReadEndElement();

            return value;
        }

        /// <summary>
        /// Clears the protocol's gate constraints and dispatches child elements by name until an
        /// unrecognised one appears. It must run after Gates, because every constraint reader looks
        /// gates up by name.
        /// </summary>
        private void GateConstraints(string tag, Protocol value)
        {
            value.GateConstraints.Clear();
            this.Struct(tag, () =>
            {
                while (true)
                {
                    if (this.Serializer.IsStartElement("Hinged"))
                    {
                        this.HingedGateConstraint("Hinged", value);
                    }
                    else if (this.Serializer.IsStartElement("Linked"))
                    {
                        this.LinkedGateConstraint("Linked", value);
                    }
                    else if (this.Serializer.IsStartElement("Quadrant"))
                    {
                        this.QuadrantGateConstraint("Quadrant", value);
                    }
                    else
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Collects names from the Name attributes of the Gate children, then rebuilds the history
        /// by appending the named gate for each data set reference. For example, names A then B
        /// with two references give A for each reference, then B for each reference. A gate missing
        /// from any reference throws.
        /// </summary>
        private void GateHistory(string tag, Protocol value)
        {
            var names = new List<string>();
            bool isEmpty = this.Serializer.IsEmptyElement;

            this.Serializer.ReadStartElement(tag);
            while (this.Serializer.IsStartElement("Gate"))
            {
                names.Add(this.Serializer.GetAttribute("Name"));
                this.Serializer.ReadStartElement("Gate");
            }
            if (!isEmpty)
            {
                this.Serializer.ReadEndElement();
            }

            value.GateHistory.Clear();
            Gate gate;

            foreach (string name in names)
            {
                foreach (var dsr in value.DataSetRefs)
                {
                    gate = value.Gates.Find(dsr, name);
                    if (gate == null)
                    {
                        throw new NotSupportedException("cannot find gate");
                    }

                    value.GateHistory.AddAtEnd(gate);
                }
            }
        }

        /// <summary>
        /// Returns the text content of each Gate child in document order. An empty wrapper yields
        /// an empty list. Callers resolve the names later against their own data set reference.
        /// </summary>
        private IList<string> GateNames(string tag)
        {
            var names = new List<string>();
            bool isEmpty = this.Serializer.IsEmptyElement;

            this.Serializer.ReadStartElement(tag);
            while (this.Serializer.IsStartElement("Gate"))
            {
                this.Serializer.ReadStartElement("Gate");
                names.Add(this.Serializer.ReadString());
                this.Serializer.ReadEndElement();
            }
            if (!isEmpty)
            {
                this.Serializer.ReadEndElement();
            }

            return names;
        }

        /// <summary>
        /// Loads every gate into the default data set reference, then links input gates, restores
        /// stream order, and copies the gates to the other references. Input names are buffered in
        /// input and resolved only after all gates exist, so a gate may refer to an input that
        /// appears later in the stream.
        /// </summary>
        private void Gates(string tag, Protocol value)
        {
            var input = new Dictionary<string, string>();
            var order = new List<string>();
            var gates = value.Gates;
            var ds = value.DataSetRefs.Default;

            gates.Clear();

            // Maps each gate element name to the reader that creates and fills that gate type.
            // Each reader returns the gate's InputGate name, or null.
            var map = new Dictionary<string, Func<string, DataSetRef, string, GateList, string>>(StringComparer.OrdinalIgnoreCase);

            map["Boolean"] = this.BooleanGate;
            map["Elliptical"] = this.EllipticalGate;
            map["Linear"] = this.LinearGate;
            map["Polygonal"] = this.PolygonalGate;
            map["Rectangular"] = this.RectangularGate;
            this.Struct
            (
                tag,
                () =>
                {
                    bool found;

                    // Each pass takes the first map entry whose name matches the current element,
                    // reads that gate, and starts a new pass. A pass with no match ends the loop.
                    // The break is needed because the Where query is evaluated lazily and the
                    // reader has moved on once a gate is read.
                    do
                    {
                        found = false;

                        foreach (var kvp in map.Where(p => this.Serializer.IsStartElement(p.Key)))
                        {
                            string name = this.Serializer.GetAttribute("Name");
                            string inputGateName = kvp.Value(kvp.Key, ds, name, gates);

                            if (inputGateName != null)
                            {
                                // Only gates that have an input are recorded in input, while order
                                // records every gate name in the order it was read.
                                input[name] = inputGateName;
                            }
                            order.Add(name);
                            found = true;

                            break;
                        }
                    }
                    while (found);
                }
            );

            Gate gate;

            // Each buffered input name is looked up in the default data set reference, and a name
            // that is not found throws NotSupportedException.
            foreach (var kvp in input)
            {
                gate = gates.Find(ds, kvp.Key);
                gate.InputGate = gates.Find(ds, kvp.Value);

                if (gate.InputGate == null)
                {
                    throw new NotSupportedException("input gate not found in collection");
                }
            }

            // Moving each gate to the end in the order it was read leaves the list in stream
            // order.
            foreach (string name in order)
            {
                gates.MoveToEnd(ds, gates.IndexOf(gates.Find(ds, name)));
            }

            {
                int ix;
                DataSetRef ds2;

                // Starts at index 1, and every reference found from 1 to Count - 1 receives a copy
                // of the gates loaded under ds. With a single reference, the loop body never runs.
                for (ix = 1; ix < value.DataSetRefs.Count; ix++)
                {
                    ds2 = value.DataSetRefs.Find(ix);
                    gates.CloneDataSet(ds, ds2);
                }
            }
        }

        /// <summary>
        /// Builds a Guid from the element text with the Guid string constructor and assigns it to
        /// the property named tag.
        /// </summary>
        private void Guid(string tag, object value)
        {
            this.Exchange(tag, value, (s, t) => new System.Guid(s));
        }

        /// <summary>
        /// Like the other app-state readers, this reads nothing unless IncludeAppState is set.
        /// </summary>
        private void GuidA(string tag, object value)
        {
            if (this.Serializer.IncludeAppState)
            {
                this.Guid(tag, value);
            }
        }

        /// <summary>
        /// The four corner gate names come from attributes read before the start tag is consumed.
        /// For each data set reference, all four gates must exist and be polygonal, and one hinged
        /// constraint is added per reference, so two references produce two constraints.
        /// </summary>
        private void HingedGateConstraint(string tag, Protocol value)
        {
            var gates = value.Gates;
            var constraints = value.GateConstraints;
            string ll = this.Serializer.GetAttribute("LowerLeft");
            string lr = this.Serializer.GetAttribute("LowerRight");
            string ul = this.Serializer.GetAttribute("UpperLeft");
            string ur = this.Serializer.GetAttribute("UpperRight");

            // Only the start tag is read; the constraint carries its data in attributes.
            this.Serializer.ReadStartElement(tag);
            Gate llg;
            Gate lrg;
            PolygonalGate pll;
            PolygonalGate plr;
            Gate ulg;
            PolygonalGate pul;
            Gate urg;
            PolygonalGate pur;

            foreach (var ds in value.DataSetRefs)
            {
                llg = gates.Find(ds, ll);
                if (llg == null)
                {
                    throw new NotSupportedException("cannot find lower left gate");
                }

                pll = llg as PolygonalGate;

                if (pll == null)
                {
                    throw new NotSupportedException("lower left gate is not polygonal");
                }

                lrg = gates.Find(ds, lr);
                if (lrg == null)
                {
                    throw new NotSupportedException("cannot find lower right gate");
                }

                plr = lrg as PolygonalGate;

                if (plr == null)
                {
                    throw new NotSupportedException("lower right gate is not polygonal");
                }

                ulg = gates.Find(ds, ul);
                if (ulg == null)
                {
                    throw new NotSupportedException("cannot find upper left gate");
                }

                pul = ulg as PolygonalGate;

                if (pul == null)
                {
                    throw new NotSupportedException("upper left gate is not polygonal");
                }

                urg = gates.Find(ds, ur);
                if (urg == null)
                {
                    throw new NotSupportedException("cannot find upper right gate");
                }

                pur = urg as PolygonalGate;

                if (pur == null)
                {
                    throw new NotSupportedException("upper right gate is not polygonal");
                }

                constraints.AddHinged(pll, plr, pul, pur);
            }
        }

        /// <summary>
        /// The InputGate and VisibleGates names are read in the middle of the stream but resolved
        /// at the end, after DataSetRef has been read, because the lookups are scoped to
        /// item.DataSetRef. IsHighContrast is forced off, and all three text formats are reset to
        /// defaults.
        /// </summary>
        private void HistogramPlotSheetItem(string tag, object value)
        {
            var item = (HistogramPlotSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Annotations("Annotations", item);
                    this.PlotAxis("Axis", item);
                    this.Boolean("ClipHighLowChannels", item);
                    this.Enumeration("ColorMode", item);
                    this.Boolean("ComputeYAxisMaximum", item);
                    this.DataSetRef("DataSetRef", item);
                    // StringX returns null when InputGate is absent, and the input != null check
                    // below then leaves the item's input gate unchanged.
                    string input = this.StringX("InputGate");
                    this.Boolean("ShowDataSetNameInTitle", item);
                    this.Boolean("ShowGrid", item);
                    this.Boolean("ShowInputGateNameInTitle", item);
                    this.Boolean("ShowStatistics", item);
                    this.Boolean("ShowTickMarks", item);
                    this.Boolean("ShowTransformationDescriptionInTitle", item);
                    this.Boolean("ShowTransformationNameInTitle", item);
                    this.Boolean("ShowTransformationScaleInTitle", item);
                    this.Boolean("ShowYAxisLabel", item);
                    this.Boolean("SmoothData", item);
                    this.PopulationStatistics("Statistics", item);
                    this.Boolean("UseCustomTitle", item);

                    // The names are held here because DataSetRef has been read but the Y-axis
                    // fields have not; they are resolved once the struct body is complete.
                    IList<string> visible = this.GateNames("VisibleGates");

                    this.Double("YAxisMaximum", item);
                    this.Double("YAxisMinimum", item);
                    this.Enumeration("YAxisScale", item);
                    if (input != null)
                    {
                        item.InputGate = item.Protocol.Gates.Find(item.DataSetRef, input);

                        if (item.InputGate == null)
                        {
                            throw new NotSupportedException("cannot find input gate");
                        }
                    }

                    // VisibleGates is cleared and rebuilt in name order, and any name not found
                    // for the item's data set reference throws.
                    item.VisibleGates.Clear();

                    Gate gate;

                    foreach (string name in visible)
                    {
                        gate = item.VisibleGates.Protocol.Gates.Find(item.DataSetRef, name);
                        if (gate == null)
                        {
                            throw new NotSupportedException("cannot find gate");
                        }

                        item.VisibleGates.Add(gate);
                    }

                    item.IsHighContrast = false;

                    TextFormat(item.AxisFormat);
                    TextFormat(item.TextFormat);
                    TextFormat(item.TitleFormat);
                }
            );
        }

        /// <summary>
        /// Here item keeps the base sheet-item type. Properties are still resolved on its runtime
        /// type by name, and ImageSheetItemData casts it to ImageSheetItem.
        /// </summary>
        private void ImageSheetItem(string tag, object value)
        {
            var item = ((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Enumeration("FitStyle", item);
                    this.String("LastImportPath", item);
                    this.ImageSheetItemData("Data", item);
                }
            );
        }

        /// <summary>
        /// Reads an optional Data element. If it holds a non-empty Session, that value must equal
        /// the serializer cache's session, otherwise the load fails with OriginalImageNotAvailable.
        /// The Name element then picks the cache item, which is registered with the serializer.
        /// Without a Session, Name is used directly.
        /// </summary>
        private void ImageSheetItemData(string tag, object value)
        {
            if (this.Serializer.IsStartElement(tag))
            {
                var image = (ImageSheetItem)value;

                this.Serializer.ReadStartElement(tag);
                System.Guid session = System.Guid.Empty;
                if (this.Serializer.IsStartElement("Session"))
                {
                    this.Serializer.ReadStartElement("Session");
                    session = new System.Guid(this.Serializer.ReadString());
                    this.Serializer.ReadEndElement();
                }

                if (session != System.Guid.Empty)
                {
                    if (session != this.Serializer.Cache.Session)
                    {
                        throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
                    }

                    if (this.Serializer.IsStartElement("Name"))
                    {
                        this.Serializer.ReadStartElement("Name");
                        string name = this.Serializer.ReadString();
                        this.Serializer.ReadEndElement();
                        image.CacheItem = this.Serializer.Cache.Find(name);
                        this.Serializer.AddCacheItem(image.CacheItem);
                    }
                }
                else if (this.Serializer.IsStartElement("Name"))
                {
                    this.Serializer.ReadStartElement("Name");
                    string name = this.Serializer.ReadString();
                    this.Serializer.ReadEndElement();
                    image.CacheItem = this.Serializer.Cache.Find(name);
                    this.Serializer.AddCacheItem(image.CacheItem);
                }

                this.Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Rebuilds the item's rows as formulas from the Keywords list instead of reading rows from
        /// the stream. Each keyword yields one row whose value is a KEYVALUE formula for that
        /// keyword and data set number. The label formula depends on the ShowDescriptionInLabel and
        /// ShowKeywordInLabel flags.
        /// </summary>
        private void InformationSheetItem(string tag, object value)
        {
            var item = (InformationSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");

                    // The stored reference is shifted up by one before it is embedded in the
                    // formulas. For example, a stored 0 with keyword K gives the value formula
                    // =KEYVALUE("K",1).
                    int dataSetRef = this.Int("DataSetRef") + 1;

                    this.ColorPattern("EvenColor", item);

                    var keywords = this.Keywords("Keywords");

                    this.ColorPattern("OddColor", item);
                    this.Boolean("ShowBorders", item);
                    this.StringX("ShowDataSetNameInTitle");

                    bool description = bool.Parse(this.StringX("ShowDescriptionInLabel"));
                    bool show = bool.Parse(this.StringX("ShowKeywordInLabel"));

                    // Existing rows are removed, so only the keyword rows remain after the load.
                    item.Clear();

                    string l1, v1, l2, v2, l3, v3, l4, v4;

                    foreach (string keyword in keywords)
                    {
                        // With both flags set, the label is the description followed by the key
                        // name in parentheses. With only the description flag, it is the
                        // description. With only the keyword flag, it is the key name. With
                        // neither, the label is empty.
                        if (description && (show != false))
                        {
                            l1 = Invariant.Format("=KEYDESCRIPTION(\"{0}\") & \" (\" & KEYNAME(\"{0}\",{1}) & \")\"", keyword, dataSetRef);
                            v1 = Invariant.Format("=KEYVALUE(\"{0}\",{1})", keyword, dataSetRef);
                            item.AddRow(l1, v1);
                        }
                        else if (description)
                        {
                            l2 = Invariant.Format("=KEYDESCRIPTION(\"{0}\")", keyword, dataSetRef);
                            v2 = Invariant.Format("=KEYVALUE(\"{0}\",{1})", keyword, dataSetRef);
                            item.AddRow(l2, v2);
                        }
                        else if (show)
                        {
                            l3 = Invariant.Format("=KEYNAME(\"{0}\",{1})", keyword, dataSetRef);
                            v3 = Invariant.Format("=KEYVALUE(\"{0}\",{1})", keyword, dataSetRef);
                            item.AddRow(l3, v3);
                        }
                        else
                        {
                            l4 = string.Empty;
                            v4 = Invariant.Format("=KEYVALUE(\"{0}\",{1})", keyword, dataSetRef);
                            item.AddRow(l4, v4);
                        }
                    }

                    TextFormat(item.AxisFormat);
                    TextFormat(item.TextFormat);
                    TextFormat(item.TitleFormat);
                }
            );
        }

        /// <summary>
        /// Reads a required element's text and parses it as an invariant-culture integer.
        /// </summary>
        protected int Int(string tag)
        {
            return int.Parse(this.LoadString(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Property form of Int, assigning the parsed value to value's property named tag.
        /// </summary>
        protected void Int(string tag, object value)
        {
            this.Exchange(tag, value, (s, t) => int.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns the text of each Keyword child in document order; an empty Keywords wrapper
        /// yields an empty list.
        /// </summary>
        private IEnumerable<string> Keywords(string tag)
        {
            var list = new List<string>();

            this.Struct
            (
                tag,
                () =>
                {
                    while (this.Serializer.IsStartElement("Keyword"))
                    {
                        this.Serializer.ReadStartElement("Keyword");
                        list.Add(this.Serializer.ReadString());
                        this.Serializer.ReadEndElement();
                    }
                }
            );

            return list;
        }

        /// <summary>
        /// Linear gate: X0, X1 and a single Y, with only an X-axis transformation, bound to
        /// gate.Axes[0].
        /// </summary>
        private string LinearGate(string tag, DataSetRef ds, string name, GateList value)
        {
            var gate = value.AddLinearGate(ds, name);

            string input = null;
            this.Serializer.ReadStartElement(tag);
            this.DefaultColorPattern("Color", "IsDefaultColor", gate);
            this.NullableIntA("EngineID", gate);
            this.Enumeration("GateStatistics", gate);
            if (this.Serializer.IsStartElement("InputGate"))
            {
                input = this.LoadString("InputGate");
            }
            this.Boolean("IsColorEnabled", gate);
            this.BooleanA("IsSelected", gate);
            this.PointM("LabelOffset", gate);
            this.Boolean("ShowGateStatisticsLabel", gate);
            this.Double("X0", gate);
            this.Double("X1", gate);
            this.Transformation("XTransformation", gate);
            this.Double("Y", gate);
            this.Serializer.ReadEndElement();

            return input;
        }

        /// <summary>
        /// The Name and Source attributes are read before the start tag. DisplayRange and then
        /// Offset follow before LoadUtilities creates the measurement.
        /// </summary>
        private void LinearScaleItem(string tag, Protocol protocol)
        {
            string name = this.Serializer.GetAttribute("Name");
            string source = this.Serializer.GetAttribute("Source");

            this.Serializer.ReadStartElement(tag);
            double display = this.Double("DisplayRange");
            double offset = this.Double("Offset");

            this.Serializer.ReadEndElement();
            LoadUtilities.MeasurementFromLinearScale(protocol, name, source, display, offset);
        }

        /// <summary>
        /// Gate names come from the Name attributes of the Gate children. Each name is expanded
        /// across every data set reference, and all the resulting gates are joined into one linked
        /// constraint. Any missing gate, or fewer than two gates in total, throws.
        /// </summary>
        private void LinkedGateConstraint(string tag, Protocol value)
        {
            var gates = value.Gates;
            var constraints = value.GateConstraints;
            var names = new List<string>();
            bool isEmpty = this.Serializer.IsEmptyElement;

            this.Serializer.ReadStartElement(tag);
            while (this.Serializer.IsStartElement("Gate"))
            {
                names.Add(this.Serializer.GetAttribute("Name"));
                this.Serializer.ReadStartElement("Gate");
            }
            if (!isEmpty)
            {
                this.Serializer.ReadEndElement();
            }

            // Builds the cross product of names and references, sorted by name and then by
            // reference index. For example, names B and A with references 0 and 1 give A/0, A/1,
            // B/0, B/1. The first two create the constraint and the rest are linked to it.
            var constituents = names
                .SelectMany(a => value.DataSetRefs.Select(b => new { Name = a, DataSet = b }))
                .OrderBy(a => a.Name)
                .ThenBy(a => a.DataSet.Index)
                .Select(a => gates.Find(a.DataSet, a.Name))
                .ToArray();

            if (constituents.Any(a => a == null))
            {
                throw new NotSupportedException("cannot find gate");
            }

            // One name is enough when there are two or more references, because each reference
            // contributes its own gate.
            if (constituents.Length < 2)
            {
                throw new NotSupportedException("linked gate constraint must contain at least two gates");
            }

            var constraint = constraints.AddLinkedGateConstraint(constituents[0], constituents[1]);

            for (int i = 2; i < constituents.Length; i++)
            {
                constraint.Link(constituents[i]);
            }
        }

        /// <summary>
        /// Each Node child holds an integer sheet node ID that is resolved through the owner's
        /// sheet list, so this reader must run after Sheets, as Protocol arranges. All nodes are
        /// linked into one constraint, and fewer than two items throws.
        /// </summary>
        private void LinkedSheetItemConstraint(string tag, object user, CollectionItem value)
        {
            var collection = (SheetItemConstraintCollection)value.Value;
            var sheets = collection.Owner.Sheets;
            var items = new List<SheetItem>();

            while (this.Serializer.IsStartElement("Node"))
            {
                int ix = this.Int("Node");
                var node = sheets.FindNode(ix);

                if (node == null)
                {
                    throw new NotSupportedException("cannot find node");
                }

                items.Add(node.Item);
            }

            if (items.Count < 2)
            {
                throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");
            }

            var constraint = collection.AddLinkedSheetItemConstraint(items[0], items[1]);

            for (int i = 2; i < items.Count; i++)
            {
                constraint.Link(items[i]);
            }
        }

        /// <summary>
        /// Accepts the current element under whatever name the dispatcher matched and pairs it with
        /// the body reader for linked constraints.
        /// </summary>
        private CollectionItem LinkedSheetItemConstraintItem(string tag, object value)
        {
            return new CollectionItem(tag, value, this.LinkedSheetItemConstraint);
        }

        /// <summary>
        /// Reads a required element's text using _Serializer directly. Unlike StringX, it makes no
        /// presence or emptiness check before reading the start tag.
        /// </summary>
        protected string LoadString(string name)
        {
            _Serializer.ReadStartElement(name);
            string value = _Serializer.ReadString();
            _Serializer.ReadEndElement();

            return value;
        }

        /// <summary>
        /// Decades is read before DisplayRange, but the arguments are passed in the order display,
        /// decades.
        /// </summary>
        private void LogScaleItem(string tag, Protocol protocol)
        {
            string name = this.Serializer.GetAttribute("Name");
            string source = this.Serializer.GetAttribute("Source");

            this.Serializer.ReadStartElement(tag);
            double decades = this.Double("Decades");
            double display = this.Double("DisplayRange");

            this.Serializer.ReadEndElement();
            LoadUtilities.MeasurementFromLogScale(protocol, name, source, display, decades);
        }

        /// <summary>
        /// The stream order is Decades, DisplayRange, Width, while the call takes display before
        /// decades, followed by width.
        /// </summary>
        private void LogicleScaleItem(string tag, Protocol protocol)
        {
            string name = this.Serializer.GetAttribute("Name");
            string source = this.Serializer.GetAttribute("Source");

            this.Serializer.ReadStartElement(tag);
            double decades = this.Double("Decades");
            double display = this.Double("DisplayRange");
            double width = this.Double("Width");

            this.Serializer.ReadEndElement();
            LoadUtilities.MeasurementFromLogicleScale(protocol, name, source, display, decades, width);
        }

        /// <summary>
        /// item.Value is the marker that MarkersItem has just created. Its properties are set by
        /// name in stream order.
        /// </summary>
        private void Marker(string tag, object user, CollectionItem item)
        {
            this.BooleanA("IsSelected", item.Value);
            this.PointM("LabelOffset", item.Value);
            this.Double("X0", item.Value);
            this.Double("X1", item.Value);
            this.Double("Y", item.Value);
        }

        /// <summary>
        /// Replaces the overlay's markers with the Marker elements under tag.
        /// </summary>
        protected void Markers(string tag, object value)
        {
            var overlay = (OverlaySheetItem)value;

            this.Collection2(tag, overlay.Markers, this.MarkersInit, this.Empty, this.MarkersItem);
        }

        private object MarkersInit(OverlayMarkerCollection value)
        {
            value.Clear();

            return null;
        }

        /// <summary>
        /// Each marker is created under its Name attribute, read before the start tag, and then
        /// filled by Marker.
        /// </summary>
        private CollectionItem MarkersItem(object user, object value)
        {
            if (this.Serializer.IsStartElement("Marker"))
            {
                var markers = (OverlayMarkerCollection)value;
                string name = this.Serializer.GetAttribute("Name");

                return new CollectionItem("Marker", markers.Add(name), this.Marker);
            }

            return null;
        }

        /// <summary>
        /// Reads the Key and Value texts in that order and writes them through the collection
        /// indexer. An absent element yields null.
        /// </summary>
        private void Metadata(string tag, object user, CollectionItem item)
        {
            var metadata = (MetadataCollection)item.Value;
            string key = this.StringX("Key");
            string value = this.StringX("Value");

            metadata[key] = value;
        }

        /// <summary>
        /// Replaces the data set's metadata with the Entry elements under tag.
        /// </summary>
        private void MetadataCollection(string tag, object value)
        {
            DataSet ds = (DataSet)value;

            this.Collection2(tag, ds.Metadata, this.MetadataInit, this.Empty, this.MetadataItem);
        }

        private object MetadataInit(MetadataCollection value)
        {
            value.Clear();

            return null;
        }

        /// <summary>
        /// Every Entry shares the metadata collection as its item value; the method is virtual, so
        /// a derived loader can change the entry name.
        /// </summary>
        protected virtual CollectionItem MetadataItem(object user, object value)
        {
            if (this.Serializer.IsStartElement("Entry"))
            {
                return new CollectionItem("Entry", value, this.Metadata);
            }

            return null;
        }

        /// <summary>
        /// An absent or empty element gives null, which lets TextFormat substitute its default.
        /// </summary>
        private bool? NullableBoolean(string tag)
        {
            string value = this.StringX(tag);

            if (!string.IsNullOrEmpty(value))
            {
                return bool.Parse(value);
            }

            return null;
        }

        /// <summary>
        /// Returns null without reading anything when the tag element is absent. Otherwise it reads
        /// Color and then Pattern inside the element.
        /// </summary>
        private ColorPattern? NullableColorPattern(string tag)
        {
            ColorPattern? r;

            r = null;

            if (this.Serializer.IsStartElement(tag))
            {
                this.Serializer.ReadStartElement(tag);

                int color = this.Int("Color");
                var pattern = (Pattern)Enum.Parse(typeof(Pattern), this.StringX("Pattern"));

                this.Serializer.ReadEndElement();

                r = new ColorPattern()
                {
                    Color = color,
                    Pattern = pattern
                };
            }

            return r;
        }

        /// <summary>
        /// An absent or empty element gives null; any other text is parsed with the invariant
        /// culture.
        /// </summary>
        private double? NullableDouble(string tag)
        {
            var value = this.StringX(tag);

            if (!string.IsNullOrEmpty(value))
            {
                return double.Parse(value, CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Property form: empty or missing text assigns null, so the target property must accept a
        /// nullable double.
        /// </summary>
        private void NullableDouble(string tag, object value)
        {
            this.Exchange<double?>(tag, value, (s, t) =>
            {
                if (!string.IsNullOrEmpty(s))
                {
                    return double.Parse(s, CultureInfo.InvariantCulture);
                }

                return null;
            });
        }

        /// <summary>
        /// Property form for nullable integers: empty or missing text assigns null.
        /// </summary>
        private void NullableInt(string tag, object value)
        {
            this.Exchange<int?>(tag, value, (s, t) =>
            {
                if (!string.IsNullOrEmpty(s))
                {
                    return int.Parse(s, CultureInfo.InvariantCulture);
                }

                return null;
            });
        }

        /// <summary>
        /// Reads nothing unless IncludeAppState is set, so the element is consumed only in
        /// app-state streams.
        /// </summary>
        private void NullableIntA(string tag, object value)
        {
            if (this.Serializer.IncludeAppState)
            {
                this.NullableInt(tag, value);
            }
        }

        /// <summary>
        /// Adds a new layer, reads its fields, and then resolves the input gate and measurement
        /// from attribute values that OverlayLayers captured before the start tag. Both are
        /// resolved after DataSetRef is read, because the lookups go through layer.DataSetRef.
        /// </summary>
        protected virtual void OverlayLayer(string tag, OverlayLayerCollection value, string input, string transformation)
        {
            var protocol = value.Protocol;
            var layer = value.Add();

            this.Serializer.ReadStartElement(tag);
            this.Boolean("ClipHighLowChannels", layer);
            this.DataSetRef("DataSetRef", layer);
            this.ColorPattern("FillColor", layer);
            this.Boolean("ShowDataSetNameInTitle", layer);
            this.Boolean("ShowInputGateNameInTitle", layer);
            this.Boolean("ShowTransformationDescriptionInTitle", layer);
            this.Boolean("ShowTransformationNameInTitle", layer);
            this.Boolean("ShowTransformationScaleInTitle", layer);
            this.Boolean("SmoothData", layer);
            layer.Title = this.FormattedFormula("Title");
            this.Boolean("UseCustomTitle", layer);
            this.Serializer.ReadEndElement();

            if (input != null)
            {
                layer.InputGate = protocol.Gates.Find(layer.DataSetRef, input);

                if (layer.InputGate == null)
                {
                    throw new NotSupportedException("cannot find input gate");
                }
            }

            // LoadUtilities splits the transformation text into a measurement name and a scale.
            // The measurement is added to the reference's protocol if it is missing, then assigned
            // to the layer.
            if (transformation != null)
            {
                string name = LoadUtilities.FindMeasurementName(transformation);
                Scale scale = LoadUtilities.FindMeasurementScale(transformation);

                layer.Scale = scale;

                if (!layer.DataSetRef.Protocol.Measurements.Contains(name))
                {
                    layer.DataSetRef.Protocol.AddMeasurement(name);
                }
                layer.Measurement = layer.DataSetRef.Protocol.Measurements[name];
            }
        }

        /// <summary>
        /// Clears the existing layers. For each Layer element, the optional InputGate and
        /// Transformation attributes are captured before OverlayLayer consumes the start tag; an
        /// absent attribute is passed as null.
        /// </summary>
        protected virtual void OverlayLayers(string tag, OverlaySheetItem value)
        {
            value.OverlayLayers.Clear();

            bool empty = this.Serializer.IsEmptyElement;

            this.Serializer.ReadStartElement(tag);

            while (this.Serializer.IsStartElement("Layer"))
            {
                string input = null;

                if (this.Serializer.HasAttribute("InputGate"))
                {
                    input = this.Serializer.GetAttribute("InputGate");
                }

                string transformation = null;

                if (this.Serializer.HasAttribute("Transformation"))
                {
                    transformation = this.Serializer.GetAttribute("Transformation");
                }

                this.OverlayLayer("Layer", value.OverlayLayers, input, transformation);
            }

            if (!empty)
            {
                this.Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Header first, then overlay settings. Markers and OverlayLayers each replace their
        /// collections, the TransformationStatistics element fills the ScaleStatistics property,
        /// and XAxisLabel takes the text of a formatted formula. All three text formats are reset
        /// to defaults.
        /// </summary>
        protected virtual void OverlaySheetItem(string tag, object value)
        {
            OverlaySheetItem item = (OverlaySheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Byte("Alpha", item);
                    this.Annotations("Annotations", item);
                    this.Boolean("ComputeYAxisMaximum", item);
                    this.Markers("Markers", item);
                    this.OverlayLayers("OverlayLayers", item);
                    this.Boolean("ShowGrid", item);
                    this.Boolean("ShowLegend", item);
                    this.Boolean("ShowStatistics", item);
                    this.Boolean("ShowTickMarks", item);
                    this.Boolean("ShowYAxisLabel", item);
                    this.PopulationStatistics("Statistics", item);
                    this.ScaleStatistics("TransformationStatistics", "ScaleStatistics", item);
                    this.Boolean("UseCustomXAxisLabel", item);
                    item.XAxisLabel = this.FormattedFormula("XAxisLabel");
                    this.Double("YAxisMaximum", item);
                    this.Double("YAxisMinimum", item);
                    this.Enumeration("YAxisScale", item);
                    item.IsHighContrast = false;
                    TextFormat(item.AxisFormat);
                    TextFormat(item.TextFormat);
                    TextFormat(item.TitleFormat);
                }
            );
        }

        /// <summary>
        /// Header, then PageNumberFormat. Only TextFormat is read from the stream; AxisFormat and
        /// TitleFormat are reset to defaults.
        /// </summary>
        private void PageNumberSheetItem(string tag, object value)
        {
            var item = (PageNumberSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Enumeration("PageNumberFormat", item);
                    TextFormat(item.AxisFormat);
                    this.TextFormat("TextFormat", item.TextFormat);
                    TextFormat(item.TitleFormat);
                }
            );
        }

        /// <summary>
        /// Fetches the existing axis object from the property named tag and fills it in place. The
        /// Statistics element maps to the axis's Statistics property, and Transformation binds the
        /// measurement name and scale.
        /// </summary>
        private void PlotAxis(string tag, object value)
        {
            var axis = (IPlotAxis)GetProperty(value, tag);

            this.Struct
            (
                tag,
                () =>
                {
                    this.Boolean("ComputeMaximum", axis);
                    axis.Label = this.FormattedFormula("Label");
                    this.Double("Maximum", axis);
                    this.Double("Minimum", axis);
                    this.Boolean("ShowGrid", axis);
                    this.Boolean("ShowTicks", axis);
                    this.Boolean("ShowTransformationDescription", axis);
                    this.Boolean("ShowTransformationName", axis);
                    this.Boolean("ShowTransformationScale", axis);
                    this.ScaleStatistics("Statistics", "Statistics", axis);
                    this.Transformation("Transformation", axis);
                    this.Boolean("UseCustomLabel", axis);
                }
            );
        }

        /// <summary>
        /// Reads the sheet's attributes before the start tag, creates the sheet, and clamps its
        /// zoom. It then reads the optional body of nodes, and resolves the anchor and maximized
        /// nodes by ID only after all nodes exist.
        /// </summary>
        private void PlotSheet(SheetList collection)
        {
            int id, zoom;
            string name;
            int a, m;
            bool empty;

            id = this.Serializer.GetIntAttribute("ID");
            name = this.Serializer.GetAttribute("Name");
            // The anchor and maximized node are used only with IncludeAppState. A value of -1
            // means none and skips the lookups below.
            a = this.Serializer.IncludeAppState && this.Serializer.HasAttribute("AnchorPoint") ? this.Serializer.GetIntAttribute("AnchorPoint") : -1;
            m = this.Serializer.IncludeAppState && this.Serializer.HasAttribute("MaximizedNode") ? this.Serializer.GetIntAttribute("MaximizedNode") : -1;
            zoom = this.Serializer.GetIntAttribute("Zoom");
            empty = this.Serializer.IsEmptyElement;
            this.Serializer.ReadStartElement("PlotSheet");
            var sheet = collection.AddNewPlotSheet(id, name);
            Zoom(sheet, zoom);
            if (!empty)
            {
                this.Enumeration("GroupingMode", sheet);
                this.PointM("ScrollPosition", sheet);
                while (this.Serializer.IsStartElement("Node"))
                {
                    id = this.Serializer.GetIntAttribute("ID");
                    this.Serializer.ReadStartElement("Node");
                    // Each node starts with a TextSheetItem and is appended to the sheet.
                    // SheetItem then installs the item type named by the child element.
                    var node = new SheetItemNode(sheet, id, new TextSheetItem());
                    sheet.AppendNode(node);
                    this.SheetItem(node);
                    this.Serializer.ReadEndElement();
                }

                this.Serializer.ReadEndElement();
            }

            if (a >= 0)
            {
                sheet.AnchorPoint = sheet.FindNode(a);
            }

            if (m >= 0)
            {
                sheet.MaximizedNode = sheet.FindNode(m);
            }
        }

        /// <summary>
        /// Appends a PointM built from X and then Y to the gate's point list.
        /// </summary>
        private void Point(string tag, object user, CollectionItem item)
        {
            var points = (GatePointList)item.Value;

            points.Add(new PointM(this.Double("X"), this.Double("Y")));
        }

        /// <summary>
        /// Reads X and then Y inside the tag struct and assigns the PointM to the property named
        /// tag.
        /// </summary>
        protected void PointM(string tag, object value)
        {
            this.Struct(tag, () =>
            {
                var point = new PointM(this.Double("X"), this.Double("Y"));

                SetProperty(value, point, tag);
            });
        }

        /// <summary>
        /// Replaces the polygon's vertices with the Point elements under tag, in stream order.
        /// </summary>
        private void Points(string tag, object value)
        {
            var polygonal = (PolygonalGate)value;

            this.Collection2(tag, polygonal.Points, this.PointsInit, this.Empty, this.PointsItem);
        }

        private object PointsInit(GatePointList value)
        {
            value.Clear();

            return null;
        }

        /// <summary>
        /// Every Point shares the point list as its item value, and Point appends one vertex per
        /// element.
        /// </summary>
        private CollectionItem PointsItem(object user, object value)
        {
            if (this.Serializer.IsStartElement("Point"))
            {
                var points = (GatePointList)value;

                return new CollectionItem("Point", points, this.Point);
            }

            return null;
        }

        /// <summary>
        /// Polygonal gate: Angle, color, statistics, the optional input, the label offset, a Points
        /// list and a transformation for each axis.
        /// </summary>
        private string PolygonalGate(string tag, DataSetRef ds, string name, GateList value)
        {
            var gate = value.AddPolygonalGate(ds, name);

            string input = null;
            this.Serializer.ReadStartElement(tag);
            this.Double("Angle", gate);
            this.DefaultColorPattern("Color", "IsDefaultColor", gate);
            this.NullableIntA("EngineID", gate);
            this.Enumeration("GateStatistics", gate);
            if (this.Serializer.IsStartElement("InputGate"))
            {
                input = this.LoadString("InputGate");
            }
            this.Boolean("IsColorEnabled", gate);
            this.BooleanA("IsSelected", gate);
            this.PointM("LabelOffset", gate);
            this.Points("Points", gate);
            this.Boolean("ShowGateStatisticsLabel", gate);
            this.Boolean("ShowVertices", gate);
            this.Transformation("XTransformation", gate);
            this.Transformation("YTransformation", gate);
            this.Serializer.ReadEndElement();

            return input;
        }

        /// <summary>
        /// Fetches the existing statistics object from the property named tag and sets its three
        /// flags in place.
        /// </summary>
        protected void PopulationStatistics(string tag, object value)
        {
            object statistics = GetProperty(value, tag);

            this.Struct(tag, () =>
            {
                this.Boolean("ShowCount", statistics);
                this.Boolean("ShowPercentGated", statistics);
                this.Boolean("ShowPercentTotal", statistics);
            });
        }

        /// <summary>
        /// Fills the existing protocol returned by the property named tag. The protocol records the
        /// stream version and is switched to legacy scale mode before any child element is read.
        /// </summary>
        private void Protocol(string tag, object value)
        {
            Protocol protocol = (Protocol)GetProperty(value, tag);

            // The measurement cache is cleared on entry and again on exit, so it is empty both
            // when this protocol starts reading and after it finishes.
            LoadUtilities.ClearMeasurementCache();

            protocol.Version = _Serializer.Version;
            LoadUtilities.SetProtocolMode(protocol, ScaleModeType.Legacy);
            this.Struct(
                tag,
                () =>
                {
                    this.DataSetRefs("DataSetRefs");
                    this.ColorPattern("DefaultEventColor", protocol);
                    this.StringX("IsCompensationLinked");
                    this.String("Name", protocol);
                    this.Transformations("Transformations", protocol);
                    // Gates, constraints, history, sheets and sheet-item constraints are read only
                    // when the third-level owner is null. Otherwise those five elements are
                    // skipped, in the same order.
                    if (protocol.Owner.Owner.Owner == null)
                    {
                        this.Gates("Gates", protocol);
                        this.GateConstraints("GateConstraints", protocol);
                        this.GateHistory("GateHistory", protocol);
                        this.Sheets("Sheets", protocol);
                        this.SheetItemConstraints("SheetItemConstraints", protocol);
                        // Non-boolean gates in the default reference that have no constraint are
                        // linked with every gate of the same name across all references, compared
                        // with Gate.NameComparer. For example, a gate G present in three
                        // references becomes one linked constraint of three gates; a name found
                        // only once is skipped.
                        var gs = protocol.Gates.GetGatesIn(protocol.DataSetRefs.Default)
                            .Where(a => !(a is BooleanGate))
                            .Where(a => !a.Constraints.Any())
                            .Select(a => a.Name);

                        foreach (string name in gs)
                        {
                            var constituents = protocol.Gates.AllGates.Where(a => Gate.NameComparer.Equals(a.Name, name)).ToArray();

                            if (constituents.Length < 2)
                            {
                                continue;
                            }

                            var constraint = protocol.GateConstraints.AddLinkedGateConstraint(constituents[0], constituents[1]);

                            for (int i = 2; i < constituents.Length; i++)
                            {
                                constraint.Link(constituents[i]);
                            }
                        }
                    }
                    else
                    {
                        _Serializer.SkipElement("Gates");
                        _Serializer.SkipElement("GateConstraints");
                        _Serializer.SkipElement("GateHistory");
                        _Serializer.SkipElement("Sheets");
                        _Serializer.SkipElement("SheetItemConstraints");
                    }
                });

            LoadUtilities.ClearMeasurementCache();
        }

        /// <summary>
        /// Same lookup as the hinged constraint, except that each corner must be a RectangularGate.
        /// AddQuadrant is called once per data set reference.
        /// </summary>
        private void QuadrantGateConstraint(string tag, Protocol value)
        {
            var gates = value.Gates;
            var constraints = value.GateConstraints;
            string ll = this.Serializer.GetAttribute("LowerLeft");
            string lr = this.Serializer.GetAttribute("LowerRight");
            string ul = this.Serializer.GetAttribute("UpperLeft");
            string ur = this.Serializer.GetAttribute("UpperRight");

            this.Serializer.ReadStartElement(tag);

            Gate llg;
            Gate lrg;
            RectangularGate pll;
            RectangularGate plr;
            Gate ulg;
            RectangularGate pul;
            Gate urg;
            RectangularGate pur;

            foreach (var ds in value.DataSetRefs)
            {
                llg = gates.Find(ds, ll);
                if (llg == null)
                {
                    throw new NotSupportedException("cannot find lower left gate");
                }

                pll = llg as RectangularGate;

                if (pll == null)
                {
                    throw new NotSupportedException("lower left gate is not rectangular");
                }

                lrg = gates.Find(ds, lr);
                if (lrg == null)
                {
                    throw new NotSupportedException("cannot find lower right gate");
                }

                plr = lrg as RectangularGate;

                if (plr == null)
                {
                    throw new NotSupportedException("lower right gate is not rectangular");
                }

                ulg = gates.Find(ds, ul);
                if (ulg == null)
                {
                    throw new NotSupportedException("cannot find upper left gate");
                }

                pul = ulg as RectangularGate;

                if (pul == null)
                {
                    throw new NotSupportedException("upper left gate is not rectangular");
                }

                urg = gates.Find(ds, ur);
                if (urg == null)
                {
                    throw new NotSupportedException("cannot find upper right gate");
                }

                pur = urg as RectangularGate;

                if (pur == null)
                {
                    throw new NotSupportedException("upper right gate is not rectangular");
                }

                constraints.AddQuadrant(pll, plr, pul, pur);
            }
        }

        /// <summary>
        /// Replaces the radar plot's axes with the Axis elements under tag.
        /// </summary>
        protected void RadarPlotAxes(string tag, object value)
        {
            var item = (RadarPlotSheetItem)value;

            this.Collection2(tag, item.Axes, this.RadarPlotAxesInit, this.Empty, this.RadarPlotAxesItem);
        }

        private object RadarPlotAxesInit(RadarPlotAxisCollection value)
        {
            value.Clear();

            return null;
        }

        /// <summary>
        /// The Transformation attribute is required. The measurement it names is read straight from
        /// Measurements, without the add-if-missing step used in Transformation and OverlayLayer.
        /// </summary>
        private CollectionItem RadarPlotAxesItem(object user, object value)
        {
            if (this.Serializer.IsStartElement("Axis"))
            {
                var axes = (RadarPlotAxisCollection)value;
                string transformation = this.Serializer.GetAttribute("Transformation");

                if (transformation == null)
                {
                    throw new NotSupportedException("radar plot axes must have transformation specified");
                }

                string name = LoadUtilities.FindMeasurementName(transformation);
                var scale = LoadUtilities.FindMeasurementScale(transformation);
                var axis = axes.Add(axes.Protocol.Measurements[name], scale);

                return new CollectionItem("Axis", axis, this.RadarPlotAxis);
            }

            return null;
        }

        /// <summary>
        /// Fills one radar axis in stream order: Angle, IsAnimating, a Label formula, then Length.
        /// </summary>
        private void RadarPlotAxis(string tag, object user, CollectionItem item)
        {
            var axis = (RadarPlotAxis)item.Value;

            this.Double("Angle", axis);
            this.Boolean("IsAnimating", axis);
            axis.Label = this.FormattedFormula("Label");
            this.Double("Length", axis);
        }

        /// <summary>
        /// Header, then radar settings. The InputGate name is resolved at the end against
        /// item.DataSetRef, which throws if it is not found. Text formats are reset to defaults.
        /// </summary>
        protected virtual void RadarPlotSheetItem(string tag, object value)
        {
            var item = (RadarPlotSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Double("AnimationRate", item);
                    this.Annotations("Annotations", item);
                    this.RadarPlotAxes("Axes", item);
                    this.Enumeration("ColorMode", item);
                    this.DataSetRef("DataSetRef", item);
                    this.Enumeration("ImageSize", item);
                    string input = this.StringX("InputGate");
                    this.PointM("Origin", item);
                    this.Boolean("ShowDataSetNameInTitle", item);
                    this.Boolean("ShowInputGateNameInTitle", item);
                    this.Boolean("ShowStatistics", item);
                    this.Boolean("ShowTransformationDescription", item);
                    this.Boolean("ShowTransformationName", item);
                    this.Boolean("ShowTransformationScale", item);
                    this.PopulationStatistics("Statistics", item);
                    this.Boolean("UseCustomLabel", item);
                    this.Double("Zoom", item);
                    if (input != null)
                    {
                        item.InputGate = item.Protocol.Gates.Find(item.DataSetRef, input);

                        if (item.InputGate == null)
                        {
                            throw new NotSupportedException("cannot find input gate");
                        }
                    }

                    item.IsHighContrast = false;
                    TextFormat(item.AxisFormat);
                    TextFormat(item.TextFormat);
                    TextFormat(item.TitleFormat);
                }
            );
        }

        /// <summary>
        /// Rectangular gate: Angle, X0, X1, Y0 and Y1, with XTransformation binding Axes[0] and
        /// YTransformation binding Axes[1].
        /// </summary>
        private string RectangularGate(string tag, DataSetRef ds, string name, GateList value)
        {
            var gate = value.AddRectangularGate(ds, name);

            string input = null;
            this.Serializer.ReadStartElement(tag);
            this.Double("Angle", gate);
            this.DefaultColorPattern("Color", "IsDefaultColor", gate);
            this.NullableIntA("EngineID", gate);
            this.Enumeration("GateStatistics", gate);
            if (this.Serializer.IsStartElement("InputGate"))
            {
                input = this.LoadString("InputGate");
            }
            this.Boolean("IsColorEnabled", gate);
            this.BooleanA("IsSelected", gate);
            this.PointM("LabelOffset", gate);
            this.Boolean("ShowGateStatisticsLabel", gate);
            this.Double("X0", gate);
            this.Double("X1", gate);
            this.Transformation("XTransformation", gate);
            this.Double("Y0", gate);
            this.Double("Y1", gate);
            this.Transformation("YTransformation", gate);
            this.Serializer.ReadEndElement();

            return input;
        }

        /// <summary>
        /// Refresh callback for worklist collections. The value is cast with as, so anything that
        /// is not a Worklist reaches both link checks as null.
        /// </summary>
        private void RefreshWorklist(object value)
        {
            var worklist = value as Worklist;

            LinkedCompensation.CheckLink(worklist);
            LinkedDetectorSettings.CheckLink(worklist);
        }

        /// <summary>
        /// Like PlotSheet, but the body holds margins, orientation, page size, scroll position and
        /// the grid flag. These are followed by any mix of Node and MasterNode elements, and master
        /// nodes are added through AppendMasterNode. Only the anchor point is resolved afterwards.
        /// </summary>
        private void ReportSheet(SheetList collection)
        {
            int id, zoom;
            string name;
            int a;
            bool empty;

            id = this.Serializer.GetIntAttribute("ID");
            name = this.Serializer.GetAttribute("Name");
            a = this.Serializer.IncludeAppState && this.Serializer.HasAttribute("AnchorPoint") ? this.Serializer.GetIntAttribute("AnchorPoint") : -1;
            zoom = this.Serializer.GetIntAttribute("Zoom");
            empty = this.Serializer.IsEmptyElement;
            this.Serializer.ReadStartElement("ReportSheet");
            var sheet = collection.AddNewReportSheet(id, name);
            Zoom(sheet, zoom);
            if (!empty)
            {
                this.Double("BottomMargin", sheet);
                this.Double("LeftMargin", sheet);
                this.Enumeration("PageOrientation", sheet);
                SizeM("PageSize", sheet);
                this.Double("RightMargin", sheet);
                this.PointM("ScrollPosition", sheet);
                this.Boolean("ShowGrid", sheet);
                this.Double("TopMargin", sheet);
                while (true)
                {
                    if (this.Serializer.IsStartElement("Node"))
                    {
                        id = this.Serializer.GetIntAttribute("ID");
                        this.Serializer.ReadStartElement("Node");
                        var node = new SheetItemNode(sheet, id, new TextSheetItem());
                        sheet.AppendNode(node);
                        this.SheetItem(node);
                        this.Serializer.ReadEndElement();
                    }
                    else if (this.Serializer.IsStartElement("MasterNode"))
                    {
                        id = this.Serializer.GetIntAttribute("ID");
                        this.Serializer.ReadStartElement("MasterNode");
                        var node = new SheetItemNode(sheet, id, new TextSheetItem());
                        sheet.AppendMasterNode(node);
                        this.SheetItem(node);
                        this.Serializer.ReadEndElement();
                    }
                    else
                    {
                        break;
                    }
                }

                this.Serializer.ReadEndElement();
            }

            if (a >= 0)
            {
                sheet.AnchorPoint = sheet.FindNode(a);
            }
        }

        /// <summary>
        /// Parses the element text as a member name of Scale, case-sensitively.
        /// </summary>
        protected Scale Scale(string tag)
        {
            return (Scale)Enum.Parse(typeof(Scale), this.StringX(tag));
        }

        /// <summary>
        /// Header, then scatter settings. The InputGate and VisibleGates names are resolved after
        /// XAxis and YAxis have been read, against item.DataSetRef. IsHighContrast is forced off
        /// and the text formats are reset.
        /// </summary>
        private void ScatterPlotSheetItem(string tag, object value)
        {
            var item = (ScatterPlotSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Annotations("Annotations", item);
                    this.ColorBands("ColorBands", item);
                    this.Enumeration("ColorMode", item);
                    this.Boolean("ComputeColorBands", item);
                    this.DataSetRef("DataSetRef", item);
                    this.Enumeration("EventDisplayMode", item);
                    this.Enumeration("ImageSize", item);
                    string input = this.StringX("InputGate");
                    this.Boolean("ShowContours", item);
                    this.Boolean("ShowDataSetNameInTitle", item);
                    this.Boolean("ShowInputGateNameInTitle", item);
                    this.Boolean("ShowStatistics", item);
                    this.Boolean("ShowTransformationDescriptionInTitle", item);
                    this.Boolean("ShowTransformationNameInTitle", item);
                    this.Boolean("ShowTransformationScaleInTitle", item);
                    this.PopulationStatistics("Statistics", item);
                    this.Boolean("UseCustomTitle", item);
                    this.Boolean("UseLogBands", item);

                    IList<string> visible = this.GateNames("VisibleGates");

                    this.PlotAxis("XAxis", item);
                    this.PlotAxis("YAxis", item);
                    if (input != null)
                    {
                        item.InputGate = item.Protocol.Gates.Find(item.DataSetRef, input);

                        if (item.InputGate == null)
                        {
                            throw new NotSupportedException("cannot find input gate");
                        }
                    }

                    item.VisibleGates.Clear();

                    Gate gate;

                    foreach (string name in visible)
                    {
                        gate = item.VisibleGates.Protocol.Gates.Find(item.DataSetRef, name);
                        if (gate == null)
                        {
                            throw new NotSupportedException("cannot find gate");
                        }

                        item.VisibleGates.Add(gate);
                    }

                    item.IsHighContrast = false;

                    TextFormat(item.AxisFormat);
                    TextFormat(item.TextFormat);
                    TextFormat(item.TitleFormat);
                }
            );
        }

        /// <summary>
        /// Creates one segment from attributes. DataIndex is mandatory, and the optional Session
        /// selects which file cache holds the named entry. A copy is always acquired into the
        /// serializer's own cache and registered there, and a missing cache or entry throws
        /// OriginalDataSetNotAvailable.
        /// </summary>
        private CollectionItem SegmentItem(string tag, object value)
        {
            CollectionItem r = null;
            if (this.Serializer.IsStartElement(tag))
            {
                var segments = (DataSegmentList)value;
                int dataIndex = int.Parse(this.Serializer.GetAttribute("DataIndex"), CultureInfo.InvariantCulture);
                System.Guid session = System.Guid.Empty;

                if (this.Serializer.HasAttribute("Session"))
                {
                    session = new System.Guid(_Serializer.GetAttribute("Session"));
                }

                // Without a Session attribute, the serializer's own cache is searched; with one,
                // the FileCache for that session must exist.
                var cache = _Serializer.Cache;

                if (session != System.Guid.Empty)
                {
                    cache = FileCache.FindCache(session);
                    if (cache == null)
                    {
                        throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
                    }
                }

                var dsce = this.Serializer.Cache.AcquireCopy(cache.Find(this.Serializer.GetAttribute("Name")));
                if (dsce == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
                }

                this.Serializer.AddCacheItem(dsce);

                var segment = segments.Add(Resources.UnknownSegmentName, dsce, dataIndex);

                // Segments have no body to read, so the Inner callback is Empty.
                r = new CollectionItem("Segment", segment, this.Empty);
            }

            return r;
        }

        /// <summary>
        /// Replaces the data set's segments with the Segment elements under tag.
        /// </summary>
        private void Segments(string tag, object value)
        {
            var ds = (DataSet)value;

            this.Collection(tag, "Segment", ds.Segments, ds.Segments.Clear, this.Empty, this.SegmentItem);
        }

        /// <summary>
        /// Dispatches on the current element name, installs a new item of that type in the node,
        /// and reads it. Any other element throws NotSupportedException, so an unknown sheet-item
        /// kind stops the load.
        /// </summary>
        private void SheetItem(SheetItemNode node)
        {
            if (this.Serializer.IsStartElement("DateTimeSheetItem"))
            {
                node.Item = new DateTimeSheetItem();
                this.DateTimeSheetItem("DateTimeSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("HistogramPlotSheetItem"))
            {
                node.Item = new HistogramPlotSheetItem();
                this.HistogramPlotSheetItem("HistogramPlotSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("ImageSheetItem"))
            {
                node.Item = new ImageSheetItem();
                this.ImageSheetItem("ImageSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("InformationSheetItem"))
            {
                node.Item = new InformationSheetItem();
                this.InformationSheetItem("InformationSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("OverlaySheetItem"))
            {
                node.Item = new OverlaySheetItem();
                this.OverlaySheetItem("OverlaySheetItem", node);
            }
            else if (this.Serializer.IsStartElement("PageNumberSheetItem"))
            {
                node.Item = new PageNumberSheetItem();
                this.PageNumberSheetItem("PageNumberSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("RadarPlotSheetItem"))
            {
                node.Item = new RadarPlotSheetItem();
                this.RadarPlotSheetItem("RadarPlotSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("ScatterPlotSheetItem"))
            {
                node.Item = new ScatterPlotSheetItem();
                this.ScatterPlotSheetItem("ScatterPlotSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("StatisticsSheetItem"))
            {
                node.Item = new StatisticsSheetItem();
                this.StatisticsSheetItem("StatisticsSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("TextSheetItem"))
            {
                node.Item = new TextSheetItem();
                this.TextSheetItem("TextSheetItem", node);
            }
            else if (this.Serializer.IsStartElement("TreePlotSheetItem"))
            {
                node.Item = new TreePlotSheetItem();
                this.TreePlotSheetItem("TreePlotSheetItem", node);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Replaces the protocol's sheet-item constraints with the constraint elements under tag.
        /// </summary>
        private void SheetItemConstraints(string tag, object value)
        {
            var protocol = (Protocol)value;

            this.Collection2(tag, protocol.SheetItemConstraints, this.SheetItemConstraintsInit, this.Empty, this.SheetItemConstraintsItem);
        }

        private object SheetItemConstraintsInit(SheetItemConstraintCollection value)
        {
            value.Clear();

            return null;
        }

        /// <summary>
        /// The dispatch table is rebuilt on every call. The first kind whose name matches the
        /// current element produces the item, and null ends the collection.
        /// </summary>
        private CollectionItem SheetItemConstraintsItem(object user, object value)
        {
            var items = new Dictionary<string, Func<string, object, CollectionItem>>(StringComparer.OrdinalIgnoreCase);

            items["Linked"] = this.LinkedSheetItemConstraintItem;

            foreach (var kvp in items.Where(p => this.Serializer.IsStartElement(p.Key)))
            {
                return kvp.Value(kvp.Key, value);
            }

            return null;
        }

        /// <summary>
        /// NextID is taken directly from the attribute. SelectedSheet is resolved by ID only after
        /// all sheets have been read, and an absent attribute leaves the selection unchanged.
        /// </summary>
        private void Sheets(string tag, object value)
        {
            Protocol p = (Protocol)value;
            SheetList sheets = p.Sheets;

            sheets._NextID = this.Serializer.GetIntAttribute("NextID");
            int selected = this.Serializer.HasAttribute("SelectedSheet") ? this.Serializer.GetIntAttribute("SelectedSheet") : -1;

            bool empty = this.Serializer.IsEmptyElement;

            this.Serializer.ReadStartElement(tag);
            if (!empty)
            {
                while (true)
                {
                    if (this.Serializer.IsStartElement("PlotSheet"))
                    {
                        this.PlotSheet(sheets);
                    }
                    else if (this.Serializer.IsStartElement("ReportSheet"))
                    {
                        this.ReportSheet(sheets);
                    }
                    else
                    {
                        break;
                    }
                }

                this.Serializer.ReadEndElement();
            }

            if (selected >= 0)
            {
                sheets.SelectedSheet = sheets.FindSheet(selected);
            }
        }

        /// <summary>
        /// Height is read before Width, inside the tag struct, and the resulting SizeM is assigned
        /// to the property named tag.
        /// </summary>
        protected void SizeM(string tag, object value)
        {
            SizeM s;

            s = default(SizeM);
            this.Struct(tag, () =>
            {
                s.Height = this.Double("Height");
                s.Width = this.Double("Width");
            });
            SetProperty(value, s, tag);
        }

        /// <summary>
        /// Each Cell carries Row and Column attributes giving its matrix position, read before the
        /// start tag. Only the cells present are written; any others keep their current values.
        /// </summary>
        private void Spillover(string tag, object value)
        {
            var item = (ListmodeCompensation)value;
            var spillover = item.Spillover;

            this.Struct(tag, () =>
            {
                while (this.Serializer.IsStartElement("Cell"))
                {
                    int row, column;

                    row = this.Serializer.GetIntAttribute("Row");
                    column = this.Serializer.GetIntAttribute("Column");
                    this.Serializer.ReadStartElement("Cell");
                    spillover[row, column] = double.Parse(this.Serializer.ReadString(), CultureInfo.InvariantCulture);
                    this.Serializer.ReadEndElement();
                }
            });
        }

        /// <summary>
        /// Gates are read before the header and resolved at the end, after DataSetRef, each against
        /// item.DataSetRef. A missing gate throws.
        /// </summary>
        private void StatisticsSheetItem(string tag, object value)
        {
            var item = (StatisticsSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    IList<string> gates = this.GateNames("Gates");

                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.DataSetRef("DataSetRef", item);
                    this.Boolean("ShowDataSetNameInTitle", item);
                    this.Boolean("ShowLogic", item);
                    this.Boolean("ShowStatistics", item);
                    this.Boolean("ShowTotals", item);
                    this.PopulationStatistics("Statistics", item);
                    TextFormat(item.AxisFormat);
                    TextFormat(item.TextFormat);
                    TextFormat(item.TitleFormat);

                    item.Gates.Clear();

                    Gate gate;

                    foreach (string name in gates)
                    {
                        gate = item.Gates.Protocol.Gates.Find(item.DataSetRef, name);
                        if (gate == null)
                        {
                            throw new NotSupportedException("cannot find gate");
                        }

                        item.Gates.Add(gate);
                    }
                }
            );
        }

        /// <summary>
        /// Reads nothing unless IncludeAppState is set.
        /// </summary>
        private void StringA(string tag, object value)
        {
            if (this.Serializer.IncludeAppState)
            {
                this.String(tag, value);
            }
        }

        /// <summary>
        /// Assigns the raw text as read: null when the element is absent, an empty string when it
        /// is empty.
        /// </summary>
        protected void String(string tag, object value)
        {
            this.Exchange(tag, value, (s, t) => s);
        }

        /// <summary>
        /// Returns null when the element is absent and an empty string for an empty element, with
        /// no end tag read in that case. Otherwise it returns the element text.
        /// </summary>
        protected string StringX(string tag)
        {
            string result = null;

            if (this.Serializer.IsStartElement(tag))
            {
                result = string.Empty;

                bool isEmpty = this.Serializer.IsEmptyElement;

                this.Serializer.ReadStartElement(tag);
                if (!isEmpty)
                {
                    result = this.Serializer.ReadString();
                    this.Serializer.ReadEndElement();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs inner between the start tag and, for a non-empty element, the end tag. Emptiness is
        /// sampled before the start tag is consumed. inner still runs for an empty element, so any
        /// optional readers inside it simply find no children.
        /// </summary>
        protected void Struct(string tag, Action inner)
        {
            bool isEmpty = this.Serializer.IsEmptyElement;

            this.Serializer.ReadStartElement(tag);
            inner();
            if (!isEmpty)
            {
                this.Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Resets a format to the defaults of the full overload by passing null for every setting.
        /// Sheet items use it for formats that the stream does not carry.
        /// </summary>
        protected static void TextFormat(TextFormat value)
        {
            Load174.TextFormat(value, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Reads the seven settings in stream order inside the tag struct; a missing setting is
        /// passed as null and replaced by its default.
        /// </summary>
        private void TextFormat(string tag, TextFormat value)
        {
            Struct(tag, () =>
            {
                TextFormat(value, this.NullableColorPattern("BackgroundColor"), this.NullableBoolean("Bold"), this.StringX("FontFamily"), this.NullableDouble("FontSize"), this.NullableColorPattern("ForegroundColor"), this.NullableBoolean("Italic"), this.NullableBoolean("Underline"));
            });
        }

        /// <summary>
        /// Applies each setting, or its default when null. The font size is scaled by 0.75: a
        /// stored 20 becomes 15, and a missing size becomes 15.25 × 0.75 = 11.4375.
        /// </summary>
        private static void TextFormat(TextFormat value, ColorPattern? background, bool? bold, string font, double? size, ColorPattern? foreground, bool? italic, bool? underline)
        {
            value.BackgroundColor = background ?? new ColorPattern(0xff, 0xff, 0xff, 0xff);
            value.Bold = bold ?? false;
            value.FontFamily = font ?? "Trebuchet MS";
            value.FontSize = (size ?? 15.25) * 0.75;
            value.ForegroundColor = foreground ?? new ColorPattern(0xff, 0x00, 0x00, 0x00);
            value.Italic = italic ?? false;
            value.Underline = underline ?? false;
        }

        /// <summary>
        /// Header, then a Text struct whose Format fills TextFormat and whose Formula Value becomes
        /// item.Text. AxisFormat and TitleFormat are reset to defaults.
        /// </summary>
        private void TextSheetItem(string tag, object value)
        {
            var item = (TextSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Struct
                    (
                        "Text",
                        () =>
                        {
                            TextFormat(item.AxisFormat);
                            this.TextFormat("Format", item.TextFormat);
                            TextFormat(item.TitleFormat);
                            this.Struct("Formula", () =>
                            {
                                item.Text = this.StringX("Value");
                            });
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Does nothing if the element is absent. For a plot axis, it ensures the measurement
        /// exists in MeasurementProtocol and sets the name and scale. For a gate, it ensures the
        /// measurement exists in the gate's protocol and binds Axes[0] for XTransformation or
        /// Axes[1] for YTransformation.
        /// </summary>
        private void Transformation(string tag, object value)
        {
            if (this.Serializer.IsStartElement(tag))
            {
                string measurement = this.LoadString(tag);
                string name = LoadUtilities.FindMeasurementName(measurement);
                Scale scale = LoadUtilities.FindMeasurementScale(measurement);
                var axis = value as IPlotAxis;

                if (axis != null)
                {
                    if (!axis.MeasurementProtocol.Measurements.Contains(name))
                    {
                        axis.MeasurementProtocol.AddMeasurement(name);
                    }
                    axis.MeasurementName = name;
                    axis.Scale = scale;
                    return;
                }
                var gate = value as Gate;
                Measurement m = null;

                if (gate != null)
                {
                    if (!gate.DataSetRef.Protocol.Measurements.Contains(name))
                    {
                        gate.DataSetRef.Protocol.AddMeasurement(name);
                    }
                    m = gate.DataSetRef.Protocol.Measurements[name];
                    if (tag == "XTransformation")
                    {
                        gate.Axes[0].Measurement = m;
                        gate.Axes[0].Scale = scale;
                    }
                    else if (tag == "YTransformation")
                    {
                        gate.Axes[1].Measurement = m;
                        gate.Axes[1].Scale = scale;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the Column, Linear, Log and Logicle children until another element
        /// appears; an empty wrapper skips the loop entirely.
        /// </summary>
        private void Transformations(string tag, object value)
        {
            Protocol protocol = (Protocol)value;
            bool empty = this.Serializer.IsEmptyElement;

            this.Serializer.ReadStartElement(tag);
            while (!empty)
            {
                if (this.Serializer.IsStartElement("Column"))
                {
                    this.ColumnTransformationItem("Column", protocol);
                }
                else if (this.Serializer.IsStartElement("Linear"))
                {
                    this.LinearScaleItem("Linear", protocol);
                }
                else if (this.Serializer.IsStartElement("Log"))
                {
                    this.LogScaleItem("Log", protocol);
                }
                else if (this.Serializer.IsStartElement("Logicle"))
                {
                    this.LogicleScaleItem("Logicle", protocol);
                }
                else
                {
                    break;
                }
            }
            if (!empty)
            {
                this.Serializer.ReadEndElement();
            }

            // Once the measurements exist, their coefficients are copied to each child entry's
            // protocol. This relies on WorklistEntry reading Children before Protocol.
            if (protocol.Owner.Children.Count > 0)
            {
                WorklistEntry owner = protocol.Owner;
                foreach (WorklistEntry w in owner.Children)
                {
                    LoadUtilities.CopyMeasurementsCoefficientsOnly(protocol, w.Protocol);
                }
            }
        }

        /// <summary>
        /// tag names the stream element, while propertyName names the property that holds the
        /// statistics object. The ShowMean element is applied to ShowArithmeticMean.
        /// </summary>
        protected void ScaleStatistics(string tag, string propertyName, object value)
        {
            var statistics = (ScaleStatistics)GetProperty(value, propertyName);

            this.Serializer.ReadStartElement(tag);
            this.Boolean("ShowCV", statistics);
            this.Boolean("ShowHPCV", statistics);
            this.Boolean("ShowMaximum", statistics);
            statistics.ShowArithmeticMean = bool.Parse(this.StringX("ShowMean"));
            this.Boolean("ShowMedian", statistics);
            this.Boolean("ShowMinimum", statistics);
            this.Boolean("ShowMode", statistics);
            this.Boolean("ShowStdDev", statistics);
            this.Serializer.ReadEndElement();
        }

        /// <summary>
        /// The BranchGates and LeafGates names are read in the middle of the stream and resolved at
        /// the end against item.DataSetRef, after each list has been cleared. A missing gate
        /// throws. Text formats are reset to defaults.
        /// </summary>
        protected virtual void TreePlotSheetItem(string tag, object value)
        {
            var item = (TreePlotSheetItem)((SheetItemNode)value).Item;

            this.Struct
            (
                tag,
                () =>
                {
                    this.BooleanA("IsSelected", item);
                    this.Int("Layer", item);
                    PointM("Location", item);
                    this.Int("Page", item);
                    SizeM("Size", item);
                    item.Title = this.FormattedFormula("Title");
                    this.Annotations("Annotations", item);
                    this.ClassifierColors("ClassifierColors", item);

                    IList<string> branch = this.GateNames("BranchGates");

                    this.Boolean("ComputeYAxisMaximum", item);
                    this.DataSetRef("DataSetRef", item);
                    this.Boolean("HideEmptyStatisticsRows", item);
                    string input = this.StringX("InputGate");

                    IList<string> leaf = this.GateNames("LeafGates");

                    this.Boolean("ShowDataSetNameInTitle", item);
                    this.Boolean("ShowGrid", item);
                    this.Boolean("ShowInputGateNameInTitle", item);
                    this.Boolean("ShowLegend", item);
                    this.Boolean("ShowStatistics", item);
                    this.Boolean("ShowTickMarks", item);
                    this.Boolean("ShowYAxisLabel", item);
                    this.PopulationStatistics("Statistics", item);
                    this.Double("YAxisMaximum", item);
                    this.Double("YAxisMinimum", item);
                    this.Enumeration("YAxisScale", item);
                    if (input != null)
                    {
                        item.InputGate = item.Protocol.Gates.Find(item.DataSetRef, input);

                        if (item.InputGate == null)
                        {
                            throw new NotSupportedException("cannot find input gate");
                        }
                    }

                    item.BranchGates.Clear();

                    Gate gate;

                    foreach (string name in branch)
                    {
                        gate = item.BranchGates.Protocol.Gates.Find(item.DataSetRef, name);
                        if (gate == null)
                        {
                            throw new NotSupportedException("cannot find gate");
                        }

                        item.BranchGates.Add(gate);
                    }

                    item.LeafGates.Clear();

                    Gate gate2;

                    foreach (string name in leaf)
                    {
                        gate2 = item.LeafGates.Protocol.Gates.Find(item.DataSetRef, name);
                        if (gate2 == null)
                        {
                            throw new NotSupportedException("cannot find gate");
                        }

                        item.LeafGates.Add(gate2);
                    }

                    item.IsHighContrast = false;
                    TextFormat(item.AxisFormat);
                    TextFormat(item.TextFormat);
                    TextFormat(item.TitleFormat);
                }
            );
        }

        /// <summary>
        /// Reads one entry in a fixed order: its settings, then the DataSet, then the Children,
        /// then the Protocol. Children must precede Protocol because Transformations copies
        /// coefficients into the child protocols.
        /// </summary>
        private void WorklistEntry(string tag, object user, CollectionItem item)
        {
            var entry = item.Value as WorklistEntry;

            this.Enumeration("ComponentType", item.Value);
            int control = this.Int("ControlNumber");
            this.Enumeration("ContainerType", item.Value);
            this.StringA("FileName", item.Value);
            this.BooleanA("IsModified", item.Value);
            this.BooleanA("IsSelected", item.Value);
            this.GuidA("UniqueId", item.Value);
            this.DataSet("DataSet", item.Value);
            this.Children("Children", item.Value);
            this.Protocol("Protocol", item.Value);

            // The control number is stored only after the whole entry, including its children and
            // protocol, has been loaded. The control detectors are updated after that.
            LoadUtilities.StoreControlNumber(entry, control);
            LoadUtilities.UpdateControlDetectors(entry);
        }

        /// <summary>
        /// Appends a new entry to the worklist. The batch-update scope closes as soon as the
        /// CollectionItem is built, before WorklistEntry reads the body.
        /// </summary>
        private CollectionItem WorklistItem(string tag, object value)
        {
            CollectionItem result = null;
            if (this.Serializer.IsStartElement(tag))
            {
                var entry = ((Worklist)value).AppendNew();

                using (entry.StartBatchUpdate(SyncReason.WorklistEntryChanged))
                {
                    result = new CollectionItem("Entry", entry, this.WorklistEntry);
                }
            }

            return result;
        }

        /// <summary>
        /// Clamps the value into the range from MinimumZoom to MaximumZoom. For example, a value
        /// below MinimumZoom is stored as MinimumZoom.
        /// </summary>
        private static void Zoom(Sheet sheet, int value)
        {
            if (value < Sheet.MinimumZoom)
            {
                sheet.Zoom = Sheet.MinimumZoom;
            }
            else if (value > Sheet.MaximumZoom)
            {
                sheet.Zoom = Sheet.MaximumZoom;
            }
            else
            {
                sheet.Zoom = value;
            }
        }

        /// <summary>
        /// Pairs the element name to consume, the object its body is read into, and the reader for
        /// that body. The add callbacks of Collection and Collection2 create these.
        /// </summary>
        protected class CollectionItem
        {
            public CollectionItem(string tag, object value, Action<string, object, CollectionItem> inner)
            {
                this.Tag = tag;
                this.Value = value;
                this.Inner = inner;
            }

            public string Tag { get; private set; }
            public object Value { get; private set; }
            public Action<string, object, CollectionItem> Inner { get; private set; }
        }

        /// <summary>
        /// Key for _Properties: the runtime type plus the property name. The hash is computed once
        /// in the constructor as the XOR of both hashes, and equality compares the hash first, then
        /// the type and the name.
        /// </summary>
        private class PropertyKey : IEquatable<PropertyKey>
        {
            private Type _Type;
            private string _Tag;
            private int _Hash;

            /// <summary>
            /// Looks up a public or non-public instance property by name on each access, returning
            /// null when none matches.
            /// </summary>
            public PropertyInfo PropertyInfo
            {
                get
                {
                    return _Type.GetProperty(_Tag, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
            }

            public bool Equals(PropertyKey other)
            {
                return (other != null) && _Hash == other._Hash && _Type == other._Type && _Tag == other._Tag;
            }
            public override bool Equals(object obj)
            {
                return this.Equals(obj as PropertyKey);
            }
            public override int GetHashCode()
            {
                return _Hash;
            }

            public PropertyKey(Type type, string tag)
            {
                _Type = type;
                _Tag = tag;
                _Hash = _Type.GetHashCode() ^ _Tag.GetHashCode();
            }
        }

        /// <summary>
        /// Compiled accessor pair. Either delegate is null when the property has no getter or no
        /// setter.
        /// </summary>
        private class PropertyValue
        {
            public Func<object, object> Get { get; set; }
            public Action<object, object> Set { get; set; }
        }

        protected Serializer Serializer
        {
            get
            {
                return _Serializer;
            }
        }

        /// <summary>
        /// Reads the property named tag through the cached getter, throwing when the property has
        /// no getter.
        /// </summary>
        private static object GetProperty(object value, string tag)
        {
            var property = FindProperty(value, tag);

            if (property.Get == null)
            {
                throw new NotSupportedException("property does not have getter");
            }

            return property.Get(value);
        }

        /// <summary>
        /// Resolves the declared type by reflection on every call, without using _Properties. It
        /// throws when no such property exists.
        /// </summary>
        private static Type GetPropertyType(object value, string tag)
        {
            var pi = value.GetType().GetProperty(tag, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (pi == null)
            {
                throw new NotSupportedException("cannot find property");
            }

            return pi.PropertyType;
        }

        /// <summary>
        /// Writes through the cached setter, throwing when the property has no setter. The value is
        /// converted to the property type inside the compiled delegate.
        /// </summary>
        private static void SetProperty(object item, object value, string tag)
        {
            var property = FindProperty(item, tag);

            if (property.Set == null)
            {
                throw new NotSupportedException("property does not have setter");
            }

            property.Set(item, value);
        }

        /// <summary>
        /// Looks up the cache by runtime type and tag. On a miss it reflects the property, throws
        /// if none exists, and compiles and stores the accessors, so later calls skip reflection.
        /// </summary>
        private static PropertyValue FindProperty(object item, string tag)
        {
            var key = new PropertyKey(item.GetType(), tag);
            PropertyValue property;

            if (!_Properties.TryGetValue(key, out property))
            {
                var pi = key.PropertyInfo;

                if (pi == null)
                {
                    throw new NotSupportedException("cannot find property");
                }
                property = CompileProperty(pi);
                _Properties[key] = property;
            }

            return property;
        }

        /// <summary>
        /// Compiles instance =&gt; (object)((DeclaringType)instance).getter(), including non-public
        /// getters. The final Convert boxes value-type results.
        /// </summary>
        private static Func<object, object> CompileGetter(PropertyInfo pi)
        {
            var accessor = pi.GetGetMethod(true);

            if (accessor == null)
            {
                return null;
            }

            var i = System.Linq.Expressions.Expression.Parameter(typeof(object), "instance");
            var c = System.Linq.Expressions.Expression.Convert(i, pi.DeclaringType);
            var r = System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Call(c, accessor), typeof(object));
            var l = System.Linq.Expressions.Expression.Lambda<Func<object, object>>(r, i);
            return l.Compile();
        }

        private static PropertyValue CompileProperty(PropertyInfo pi)
        {
            var property = new PropertyValue();

            property.Get = CompileGetter(pi);
            property.Set = CompileSetter(pi);
            return property;
        }

        /// <summary>
        /// Compiles (instance, value) =&gt; ((DeclaringType)instance).setter((PropertyType)value),
        /// including non-public setters. The cast unboxes or converts the incoming object to the
        /// property type.
        /// </summary>
        private static Action<object, object> CompileSetter(PropertyInfo pi)
        {
            var accessor = pi.GetSetMethod(true);

            if (accessor == null)
            {
                return null;
            }

            var i = System.Linq.Expressions.Expression.Parameter(typeof(object), "instance");
            var c = System.Linq.Expressions.Expression.Convert(i, pi.DeclaringType);
            var v = System.Linq.Expressions.Expression.Parameter(typeof(object), "value");
            var e = System.Linq.Expressions.Expression.Convert(v, pi.PropertyType);
            var b = System.Linq.Expressions.Expression.Call(c, accessor, e);
            var l = System.Linq.Expressions.Expression.Lambda<Action<object, object>>(b, i, v);
            return l.Compile();
        }
    }
}
