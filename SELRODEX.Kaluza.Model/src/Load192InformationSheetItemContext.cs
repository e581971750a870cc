using SELRODEX.Kaluza.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;

using SELRODEX.Kaluza.Model.Properties;


namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// This context only converts formulas from an older format and looks up function definitions.
    /// The function classes nested below are what FindFunction can resolve. Their Arg attributes
    /// tell the converter which argument positions hold measurement names.
    /// </summary>
    internal class Load192InformationSheetItemContext : InterpreterContext
    {
        /// <summary>
        /// The format used to project a measurement token together with its scale.
        /// </summary>
        private const string ConversionFormat = "\"{0}\", {1}";

        /// <summary>
        /// The format used to project a measurement token without its scale.
        /// </summary>
        private const string ConversionFormatWithoutScale = "\"{0}\"";

        /// <summary>
        /// Function names to have the scale parameter removed.
        /// </summary>
        /// <remarks>
        /// These functions require only a single argument in the KIS implementation.
        /// </remarks>
        private static HashSet<string> RemoveScaleFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ParameterName",
            "ParameterDescription"
        };

        /// <summary>
        /// The number of datasets in the interpreter context.
        /// </summary>
        public override Int32 DataSetCount
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Creates a <see cref="Syntax"/> that corresponds to the Kaluza formula language.
        /// </summary>
        /// <returns>A <see cref="Syntax"/> that corresponds to the Kaluza formula language.</returns>
        public override Syntax CreateSyntax()
        {
            // Lexing and parsing in ConvertFormula use this syntax, so conversion follows its
            // token rules.
            return new FormulaSyntax();
        }

        /// <summary>
        /// Gets the names of all measurements in a formula.
        /// </summary>
        /// <param name="formula">A valid formula from which to extract measurement names.</param>
        /// <param name="dataSet">The dataset to process.</param>
        /// <returns>A collection of measurement names used in the specified formula.</returns>
        public override IEnumerable<string> GetAllMeasurementNames(string formula, DataSetRef dataSet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the dataset at the specified index.
        /// </summary>
        /// <param name="index">The index to search on.</param>
        /// <returns>The dataset at the specified index or <strong>null</strong>.</returns>
        public override DataSetRef GetDataSetRef(Int32 index)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the function definition for the specified function name.
        /// </summary>
        /// <param name="name">A function name.</param>
        /// <returns>A <see cref="InterpreterFunctionDefinition"/> that corresponds to the specified function name or <strong>null</strong> if the function name was not found.</returns>
        public override InterpreterFunctionDefinition GetFunctionDefinition(String name)
        {
            // A null name is rejected here, even though the private lookup would simply return
            // null for it.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            return FindFunction(name);
        }


        /// <summary>
        /// Get the gate object from the specified data set and gate name.  If the specified gate
        /// or parent gate is missing, then this method returns <see cref="MissingGate"/>.
        /// </summary>
        /// <param name="ds">A dataset.</param>
        /// <param name="name">A gate name.</param>
        /// <returns>A <see cref="Gate"/> that corresponds to the specified data set and gate name or <strong>null</strong> if the gate name was not found.</returns>
        public override Gate GetGate(DataSetRef ds, String name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets a measurement from the specified dataset and parameter.
        /// </summary>
        /// <param name="ds">A dataset to search on.</param>
        /// <param name="name">A parameter.</param>
        /// <returns>A <see cref="Measurement"/> that corresponds to the specified datset and parameter or null if the parameter was not found.</returns>
        public override Measurement GetMeasurement(DataSetRef ds, String name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Renames a gate within a <paramref name="formula"/>.
        /// </summary>
        /// <param name="formula">A formula string.</param>
        /// <param name="ds">A dataset to search on.</param>
        /// <param name="source">The name of the gate to rename.</param>
        /// <param name="target">The target name to update in the formula.</param>
        /// <returns>The updated formula after renaming the gate.</returns>
        public override string RenameGate(String formula, DataSetRef ds, String source, String target)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Renames a measurement within a <paramref name="formula"/>.
        /// </summary>
        /// <param name="formula">A formula string.</param>
        /// <param name="ds">A dataset.</param>
        /// <param name="source">The parameter to rename.</param>
        /// <param name="target">The target parameter to update.</param>
        /// <returns>The updated formula after renaming the measurement.</returns>
        public override string RenameMeasurement(String formula, DataSetRef ds, String source, String target)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Renumbers the dataset indexes within a formula.
        /// </summary>
        /// <param name="formula">A formula string.</param>
        /// <param name="start">The index to start renumbering at.</param>
        /// <param name="delta">The amount to increment or decrement the dataset indexes by.</param>
        /// <returns>The updated formula after renumbering the data set indexes.</returns>
        public override String RenumberDataSet(String formula, Int32 start, Int32 delta)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// The collection of supported transformation token suffixes.
        /// </summary>
        private static readonly Dictionary<String, String> _TransformSuffixes = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase)
        {
            { " Linear", Resources.LinearParameterToken },
            { " Lin", Resources.LinearParameterToken },
            { " Log", Resources.LogParameterToken },
            { " Logicle", Resources.LogicleParameterToken }
        };


        /// <summary>
        /// Converts a <paramref name="formula"/> to the Kgs implementation of the
        /// Kaluza formula language.
        /// </summary>
        /// <param name="formula">The Kaluza formula.</param>
        /// <returns>A Kgs formula that corresponds to the specified <paramref name="formula"/>.</returns>
        public String ConvertFormula(String formula)
        {
            // NOTE: it is assumed the formula was written in 1.9x; as such we
            // will attempt to convert it.

            var result = formula;
            // A KaluzaException from lexing or parsing leaves result as the untouched input. The
            // body is only a local copy, so a failure partway through never returns a
            // half-converted formula.
            try
            {
                // An empty formula has nothing to convert and comes back unchanged, as does any
                // formula that does not start with '='.
                if (formula.Length > 0)
                {
                    // If the formula does not begin with an equal ('=') symbol,
                    // then it is invalid and we fall back on formula as is.
                    if (formula[0] == '=')
                    {
                        // Attempt to parse the formula body -- which excludes the
                        // starting equal symbol.
                        var body = formula.Substring(1);
                        // Token indexes are relative to the body without the leading '=', so the
                        // replacement loop below must splice into that body and not into the
                        // original formula.
                        var synt = CreateSyntax();
                        var lex = new LexicalAnalyzer(body, synt);
                        var stx = new SyntacticAnalyzer(lex.Tokens, synt);

                        // Apply replacement backwards...
                        var tokens = (from t in FindTransformationTokens(stx.Root)
                                      orderby t.Token.Index
                                          descending
                                      select t)
                                     .ToArray();

                        // Replacements run from the last token to the first because each one
                        // changes the length of the body. Token indexes point into the unchanged
                        // text, so every splice must happen to the right of any token not yet
                        // handled. For example, with tokens at indexes 8 and 20, rewriting the one
                        // at 20 first leaves index 8 correct. Going forwards would shift it.
                        foreach (var t in tokens)
                        {
                            var tkn = t.Token;
                            // The body is rebuilt as the text before the token, then the converted
                            // measurement, then the text after it. For a token "FL1 Log" at index
                            // 8 with length 7, characters 8 to 14 become "FL1" in quotes, a comma,
                            // and the log scale command.
                            body = String.Concat(
                                body.Substring(0, tkn.Index),
                                ConvertTransformation(tkn.Text, t.Format),
                                body.Substring(tkn.Index + tkn.Length));
                        }

                        // Prepend the equal sign back on.
                        result = "=" + body;
                    }
                }
            }
            catch (KaluzaException)
            {
                // Do nothing for exceptions at this point.
            }
            // This is either the converted formula with '=' put back in front, or the input
            // exactly as it was passed in.
            return result;
        }


        /// <summary>
        /// Converts a transformation parameter from Kaluza to the Kgs implementation of
        /// the Kaluza formula language.
        /// </summary>
        /// <remarks>
        /// This function is provided to map the explicit transformation parameters from
        /// the Kaluza formula language into Kgs specific implementations.
        /// </remarks>
        /// <param name="transformation">The name of the transformation.</param>
        /// <param name="format">The Kgs format in which to convert the transformation to.</param>
        /// <returns>The Kgs equivalent transformation for the specified Kaluza implementation.</returns>
        private static String ConvertTransformation(String transformation, String format)
        {
            var found = false;

            // First throws InvalidOperationException if ScaleTokens has no entry for the scale.
            // Each of these three lookups therefore requires linear, log and logicle to be present
            // in that table.
            var linearTransformationPair = InterpreterFunctionInstance.ScaleTokens.First(P => P.Value == Scale.Linear);
            var linearTransformationCommand = linearTransformationPair.Key;


            var logTransformationPair = InterpreterFunctionInstance.ScaleTokens.First(P => P.Value == Scale.Log);
            var logTransformationCommand = logTransformationPair.Key;

            var logicleTransformationPair = InterpreterFunctionInstance.ScaleTokens.First(P => P.Value == Scale.Logicle);
            var logicleTransformationCommand = logicleTransformationPair.Key;

            var transformed = transformation;
            // Linear is the default scale. A measurement with no recognised suffix keeps its whole
            // text as the name. For example, "FL1" becomes "FL1" in quotes followed by the linear
            // command.
            var command = linearTransformationCommand;

            // At most one key can match, because no suffix in the table is a trailing part of
            // another one. A name ending in " Linear" does not end in " Lin", and one ending in "
            // Logicle" does not end in " Log". Enumeration order therefore does not change the
            // result.
            foreach (var suffix in _TransformSuffixes.Keys)
            {
                if (transformation.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;

                    // Remove the ' Linear' portion from the transformation but keep the rest...
                    var index = transformation.IndexOf(suffix, StringComparison.OrdinalIgnoreCase);
                    // Everything before the suffix becomes the measurement name. For "FL1 Log"
                    // that is "FL1", and the scale is chosen from the suffix's token below.
                    transformed = transformation.Substring(0, index);

                    if (_TransformSuffixes[suffix] == Resources.LinearParameterToken)
                    {
                        command = linearTransformationCommand;
                    }
                    else if (_TransformSuffixes[suffix] == Resources.LogicleParameterToken)
                    {
                        command = logicleTransformationCommand;
                    }
                    else if (_TransformSuffixes[suffix] == Resources.LogParameterToken)
                    {
                        command = logTransformationCommand;
                    }

                    break;
                }
            }

            // We did not have a match for one of the suffixes, so try one of the variations.
            if (found == false)
            {
                // This second pass looks for the resource token values themselves, each with a
                // leading space. It covers spellings that match none of the fixed English keys.
                // Distinct is needed because two keys share the linear token, and this avoids
                // testing it twice.
                foreach (var ts in _TransformSuffixes.Values.Distinct())
                {
                    var suffix = " " + ts;
                    if (transformation.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    {
                        // Remove the ' Linear' portion from the transformation but keep the rest...
                        var index = transformation.IndexOf(suffix, StringComparison.OrdinalIgnoreCase);
                        // Same trimming as the first pass: the text before the token suffix is
                        // kept as the measurement name.
                        transformed = transformation.Substring(0, index);

                        if (ts == Resources.LinearParameterToken)
                        {
                            command = linearTransformationCommand;
                        }
                        else if (ts == Resources.LogicleParameterToken)
                        {
                            command = logicleTransformationCommand;
                        }
                        else if (ts == Resources.LogParameterToken)
                        {
                            command = logTransformationCommand;
                        }

                        break;
                    }
                }
            }

            // The format comes from the caller. With the format that has no scale placeholder, the
            // command is supplied but ignored, so only the quoted name appears.
            return Invariant.Format(format, transformed, command);
        }


        /// <summary>
        /// Enumerates the language tokens corresponding to a transformation token.
        /// </summary>
        /// <param name="node">The syntax node from which to find transformation tokens.</param>
        /// <returns>An enumeration of tokens within the specified node which contain transformations.</returns>
        private static IEnumerable<TokenFormatPair> FindTransformationTokens(SyntacticNode node)
        {
            // A null node yields nothing. A node whose name is not a known function also yields
            // nothing, and neither do its children. This includes leaf tokens, whose FunctionName
            // is null.
            if (node != null)
            {
                var func = FindFunction(node.FunctionName);
                if (func != null)
                {
                    // Build the conversion format string...
                    var conversionFormat = ConversionFormat;
                    // Functions in this set take a measurement without a scale argument, so their
                    // measurements are projected as a quoted name only. The lookup ignores case,
                    // as function lookup does.
                    if (RemoveScaleFunctions.Contains(func.Name))
                    {
                        conversionFormat = ConversionFormatWithoutScale;
                    }

                    // Convert the children's measurement names that are not variables.
                    var children = node.Children.ToArray();
                    // Only argument positions that the function declares as measurements are
                    // converted. Positions beyond the children actually written in the call are
                    // skipped. Children that are function calls themselves are left to the
                    // recursion below, so only plain tokens are rewritten here.
                    foreach (var token in func.Measurements.Where(a => a >= 0 && a < children.Length)
                                                           .Select(a => children[a])
                                                           .Where(a => a.FunctionName == null)
                                                           .Select(a => a.Token))
                    {
                        // Tokens come back parent first and then children. That order does not
                        // matter, because the caller sorts them by index before applying them.
                        yield return new TokenFormatPair {
                            Token = token,
                            Format = conversionFormat
                        };
                    }

                    // Recurse the children to convert their transformations...
                    foreach (var token in children.SelectMany(a => FindTransformationTokens(a)))
                    {
                        // Results from nested function calls are passed through, so measurements
                        // at any depth are converted.
                        yield return token;
                    }
                }
            }
        }


        /// <summary>
        /// A grouping of <see cref="Token"/> and the conversion format string to project the token back.
        /// </summary>
        private class TokenFormatPair
        {
            /// <summary>
            /// The token object to update.
            /// </summary>
            public LexicalToken Token
            {
                get;
                set;
            }

            /// <summary>
            /// The format string to apply a conversion with.
            /// </summary>
            public String Format
            {
                get;
                set;
            }
        }


        /// <summary>
        /// Locates a function definition based on a function <paramref name="name"/>.
        /// </summary>
        /// <param name="name">A function name.</param>
        /// <returns>An <see cref="InterpreterFunctionDefinition"/> corresponding to the specified <paramref name="name"/> or <strong>null</strong> if the function does not exist.</returns>
        private static InterpreterFunctionDefinition FindFunction(string name)
        {
            if (name != null)
            {
                InterpreterFunctionDefinition result = null;
                // An entry stored with a null value is treated the same as a missing name.
                if (_Functions.TryGetValue(name, out result) == true &&
                    result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// A collection of supported expression functions.
        /// </summary>
        private static Dictionary<string, InterpreterFunctionDefinition> _Functions
            = (from a in (typeof(InterpreterContext).GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                      .Union(typeof(Load192InformationSheetItemContext).GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
               select new InterpreterFunctionDefinition(a))
               .ToDictionary(a => a.Name, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Renumbers the <see cref="QCInformationSheetItem.PointedDataSetIndex"/> of the formula
        /// </summary>
        public override String RenumberQCDataSet(String formula, Int32 pointedIndex)
        {
            throw new NotImplementedException();
        }

        #region Functions

        /// <summary>
        /// Returns the sample name for one of the data sets in a group template. The sample name
        /// is stored in the KEYWD statement for $TOT.
        /// </summary>
        /// <remarks>
        /// <note type="note">For information about the format of the FCS file and definitions of all standard
        /// keywords (for backward compatibility) refer to the FCS 3.0 definition.</note>
        /// <para>A data set describes one flow cytometry sample.</para>
        /// <para>Kaluza templates always store some information in keywords, even if they were not supplied
        /// 	by the Instrument. Keyword names that start with a $ are usually statements required by the
        /// 	FCS specification. Keywords that start with Comp. are derived from the example compensation
        /// 	files that we ship with Kaluza. Templates made by software other than Kaluza may not
        /// 	include the Comp. keywords.</para>
        /// <para>Apart from the keyword name and value, this function also lets you explicitly specify the
        /// 	data set for which you want to retrieve information. This allows you to make results tables
        /// 	that list values from more than one data set. However you will normally leave this back as
        /// 	this, which in a table sheet tells the function to use the data set for each row.
        /// 	This back implies that you want to retrieve the data from the data set which is in the
        /// 	current row of a table.</para>
        /// <para>The return type of each function refers to the type of data it returns, for example a
        /// 	number or a percentage. These types are useful for checking when functions are nested
        /// 	within other functions and in <see cref="InformationSheetItem"/> sheets.</para>
        /// <para>This function returns a text string as its return type, so you can use it in any other
        /// 	function that works with text strings. Some statistical functions can be written to expect
        /// 	specific kinds of data and it is really important to choose the statistical functions
        /// 	that suit the type of data you are working with.</para>
        /// <note type="tip">You can choose a specific data set for this function. You specify an INDEX as the
        /// 	second argument. If you do this then the data from all rows of the information
        /// 	sheet will be drawn from the data set that you specify (which is why this
        /// 	feature is mostly useful when Column by Column formulas are turned on).
        /// 	<para>Normally you will not choose a specific data set, which means that the
        /// 		data that is shown for each row will be drawn from the data set for
        /// 		that row.</para></note>
        /// </remarks>
        [Arg(0, ArgType.DataSetIndex)]
        public sealed class DataSetName : InterpreterFunctionInstanceBase<String>
        {
        }


        /// <summary>
        /// Gets the <see cref="Gate.Name"/> of a <see cref="Gate"/> based on its <see cref="Gate.Id"/>.
        /// </summary>
        /// <remarks>
        /// <note type="note">This function typically would not be used in Information Kaluza Sheets, which take gates by name.</note>
        /// <para>This function returns a text string: as its return type, so you can use it in any other
        /// 	function that works with text strings. Some statistical functions can be written to expect specific types of
        /// 	data and it is important to choose the statistical functions that suit the type of data you are
        /// 	working with.</para>
        /// <note type="tip">You can choose a specific data set for this function. You specify an INDEX as the second argument. If you do this then the data
        /// 	from all rows of the information sheet will be drawn from the data set that you specify (which is
        /// 	why this feature is mostly useful when Column by Column formulas are turned on).
        /// 	<para>Normally you will not choose a specific data set, which means that the data that is shown for
        /// 		each row will be drawn from the data set for that row.</para></note>
        /// </remarks>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class GateName : InterpreterFunctionInstanceBase<String>
        {
        }


        /// <summary>
        /// Returns a named keyword from the statement section of an FCS file. A Kaluza Template
        /// always contains a number of keywords, as described in the <see href="http://www.isac-net.org/files/public/518/4/File/documents/flowrelatedstuff/FCS3.pdf#search=fcs%203.1"> FCS 3.0 Specification</see>.
        /// Apart from the keyword name and value, this function also lets you explicitly specify the data set for
        /// which you want to retrieve information. This allows you to make results tables that list values from more
        /// than one data set. However you will normally leave this back as this, which in a table sheet tells the function to use the data set for each row.
        /// This back implies that you want to retrieve the data from the data set which is in the current row of a table.
        /// </summary>
        /// <remarks>
        /// <para>Kaluza templates always store some information in keywords, even if they were not supplied by the
        /// 	Instrument. Keyword names that start with a $ are usually statements required by the FCS specification. Keywords that
        /// 	start with Comp. are derived from the example compensation files that we ship with Kaluza. Templates made by software
        /// 	other than Kaluza may not include the Comp. keywords.</para>
        /// <para>By default the return type of this function is a block of text. This means that the text can be used
        /// 	in other functions that work with text, but it also means that you need to be very careful with the
        /// 	kinds of statistical functions you associate with numeric returns such as PctTotal. However
        /// 	you can use Count to provide a rough count of how often a particular keyword value is
        /// 	found across the samples that make up a population.</para>
        /// </remarks>
        [Arg(0, ArgType.String)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class KeyName : InterpreterFunctionInstanceBase<String>
        {
        }


        /// <summary>
        /// This function returns the description of a keyword.
        /// </summary>
        /// <remarks>
        /// <para>Keyword descriptions contain the equivalent of manual pages for Kaluza template keywords,
        /// 	explaining exactly what each keyword stores and how that information got recorded on the
        /// 	instrument during acquisition.</para>
        /// <para>By default the return type of this function is a block of text. This means that the text can be used
        /// 	in other functions that work with text, but it also means that you need to be very careful with the
        /// 	kinds of statistical functions you associate with numeric returns such as PctTotal. However
        /// 	you can use Count to provide a rough count of how often a particular keyword value is
        /// 	found across the samples that make up a population.</para>
        /// </remarks>
        [Arg(0, ArgType.String)]
        public sealed class KeyDescription : InterpreterFunctionInstanceBase<String>
        {
        }


        /// <summary>
        /// This function returns a named keyword from the statement section of an
        /// FCS file.  A Kaluza Template always contains a number of keywords as
        /// described in the <see href="http://www.isac-net.org/files/public/518/4/File/documents/flowrelatedstuff/FCS3.pdf#search=fcs%203.1">FCS 3.0 Specification</see>.
        /// </summary>
        /// <remarks>
        /// <para>By default the return type of this function is a block of text. This
        /// 	means that the text can be used in other functions that work with text,
        /// 	but it also means that you need to be very careful with the kinds of
        /// 	statistical functions you associate with numeric returns such as
        /// 	PctTotal. However you can use Count to provide a rough
        /// 	count of how often a particular keyword value is found across the samples
        /// 	that make up a population.</para>
        /// </remarks>
        [Arg(0, ArgType.String)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class KeyValue : InterpreterFunctionInstanceBase<String>
        {
        }


        /// <summary>
        /// This statistical function returns the minimum event value for a parameter.
        /// </summary>
        /// <remarks>
        /// <para>By default the minimum is calculated across all samples in the population.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>The minimum can be shown on an axis by using <strong>AxisAppearance</strong> in the column
        /// 	header of a gate.</para>
        /// <note type="tip">You can Add or Remove a Bleedthrough statement attached to a measurement.
        /// 	The bleedthrough will then be applied throughout your analysis (compensation)., </note>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class Min : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the maximum event value for a parameter.
        /// </summary>
        /// <remarks>
        /// <para>By default the maximum is calculated across all samples in the population.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>The maximum can be shown on an axis by using <strong>AxisAppearance</strong> in the column
        /// 	header of a gate.</para>
        /// <note type="tip">You can Add or Remove a Bleedthrough statement attached to a measurement.
        /// 	The bleedthrough will then be applied throughout your analysis (compensation).</note>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class Max : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the arithmetic mean of a parameter.
        /// </summary>
        /// <remarks>
        /// <para>By Default the arithmetic mean is calculated across all samples within a gate.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>The mean can be shown on an axis by using <strong>AxisAppearance</strong> in the column
        /// 	header of a gate.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class ArithmeticMean : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the geometric mean of a parameter.
        /// </summary>
        /// <remarks>
        /// <para>The geometric mean returned by this function takes subset range and transformation into
        /// 	account. You can work with transformed values if you add a transformation suffix after the
        /// 	measurement name.</para>
        /// <para>By Default the geometric mean is calculated across all samples within a gate.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>The mean can be shown on an axis by using <strong>AxisAppearance</strong> in the column
        /// 	header of a gate.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class GeometricMean : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the median of a parameter.
        /// </summary>
        /// <remarks>
        /// <para>By Default the median is calculated across all samples within a gate.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>The median can be shown on an axis by using <strong>AxisAppearance</strong> in the column
        /// 	header of a gate.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class Median : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the mode of a parameter.
        /// </summary>
        /// <remarks>
        /// <para>By Default the mode is calculated across all samples within a gate.</para>
        /// <para>The mode is the median value of the histogram bin with the highest number of events in it.
        /// 	The histogram uses the range and the number of event bins that have been specified for
        /// 	the parameter.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>The mode can be shown on an axis by using <strong>AxisAppearance</strong> in the column
        /// 	header of a gate.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class Mode : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the standard deviation of a parameter.
        /// </summary>
        /// <remarks>
        /// <para>By Default the standard deviation is calculated across all samples within a gate.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class Stdev : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the coefficient of variation of a parameter.
        /// </summary>
        /// <remarks>
        /// <para>By Default the coefficient of variation is calculated across all samples within a gate.</para>
        /// <para>The CV value is displayed as a percentage of the geometric mean.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class CV : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the HPCV of a parameter. The HPCV statistic
        /// is based upon width at half parameter.
        /// </summary>
        /// <remarks>
        /// <para>By Default the HPCV is calculated across all samples within a gate.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>Analysis of Half Parameter CV involves superimposing Gaussian (or low kurtosis) distribution
        /// 	and non-Gaussian (or high kurtosis) distributions on a histogram, and disriminating events by cell
        /// 	cycle phase as well as determining whether each is purely Gaussian or overlimits. The calculation of
        /// 	Half Parameter CV (HPCV) itself is quite simple. The HPCV statistic is based upon width at half parameter.
        /// 	In essence, HPCV simply calculates a CV from the difference of FWHM (full-parameter width at half-parameter
        /// 	max intensity) the width of a G1 parameter histogram and a FWHM of a G2 parameter histogram.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.DataSetIndex)]
        public sealed class HPCV : InterpreterFunctionInstanceBase<double>
        {
        }


        /// <summary>
        /// This statistical function returns the number of events in a gate.
        /// </summary>
        /// <remarks>
        /// <para>By Default the count is calculated across one sample within a gate.</para>
        /// <para>This function returns a numeric value, so you can use it in any other function that
        /// 	works with numbers or is expected to return a specific type of data.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>This gives the actual number of events within a gate, whereas the PctGated
        /// 	function gives the number of events in a gate as a percentage of the number of
        /// 	events in the parent gate.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class Count : InterpreterFunctionInstanceBase<Int32>
        {
        }


        /// <summary>
        /// This statistical function returns the percentage of events in a gate when
        /// compared to the number of events in its parent gate.
        /// </summary>
        /// <remarks>
        /// <para>By Default the percentage is calculated across one sample within a gate.</para>
        /// <para>This function returns a percentage value (an integer from 0-100), so you
        /// 	can use it in any other function that works with percentages.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// <para>This gives the number of events in a gate as a percentage of the number of
        /// 	events in the parent gate, whereas the Count function gives the actual
        /// 	number of events in a gate.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class PctGated : InterpreterFunctionInstanceBase<Percent>
        {
        }


        /// <summary>
        /// This statistical function returns the percentage of events within the gate
        /// if compared to the number of events in the entire dataset.
        /// </summary>
        /// <remarks>
        /// <para>By Default the percentage is calculated across one sample within a gate.</para>
        /// <para>This function returns a percentage value (an integer from 0-100), so you
        /// 	can use it in any other function that works with percentages.</para>
        /// <para>Some statistical functions can be written to expect specific kinds of data and it is
        /// 	really important to choose the statistical functions that suit the return type of the
        /// 	measurement you are working with.</para>
        /// </remarks>
        [Prepare(true)]
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class PctTotal : InterpreterFunctionInstanceBase<Percent>
        {
        }


        /// <summary>
        /// This function returns the name of the parameter used to create a particular
        /// measurement. This is extracted from the statement section of the FCS file.
        /// </summary>
        /// <remarks>
        /// <para>The statement section stores descriptive language text (strings) and stores
        /// 	information against common statement names, called <em>keywords</em>. An important part
        /// 	of the information stored against keywords is a parameter name for all parameters
        /// 	associated with the data section.</para>
        /// <para>By default the return type of this function is a block of text. This means that it can
        /// 	be used in other functions that work with text, but it also means that you need to be
        /// 	careful with the kinds of statistical functions you associate with it. In particular you should
        /// 	avoid numeric functions such as PctTotal. However you can use the Count
        /// 	function to provide a count of how often each keyword value is found across a whole
        /// 	population. You should also avoid the GeometricMean function when associating it
        /// 	with ParameterName, because GeometricMean does understand what to do with
        /// 	geometric values.</para>
        /// <note type="tip">Details of where ParameterName is found can be viewed in a detail tool tip for the
        /// 	gate.</note>
        /// </remarks>
        [Arg(0, ArgType.MeasurementName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class ParameterName : InterpreterFunctionInstanceBase<String>
        {
        }


        /// <summary>
        /// This function returns the description field from the statement section of
        /// an FCS file. You can use this function to provide additional information
        /// about the origin of the measurement.
        /// </summary>
        /// <remarks>
        /// <para>The statement section stores descriptive language text (strings) and stores
        /// 	information against common statement names, called <em>keywords</em>. A particularly
        /// 	important part of the information stored against keywords is a parameter name for all
        /// 	parameters associated with the data section. However flow cytometer instruments
        /// 	can also add other information about parameters, including descriptions of optical
        /// 	filters.</para>
        /// <para>By default the return type of this function is a block of text. This means that it can
        /// 	be used in other functions that work with text, but it also means that you need to be
        /// 	careful with the kinds of statistical functions you associate with it. In particular you should
        /// 	avoid numeric functions such as PctTotal. However you can use the Count
        /// 	function to provide a count of how often each keyword value is found across a whole
        /// 	population. You should also avoid the GeometricMean function when associating it
        /// 	with ParameterDescription, because GeometricMean does understand what to do
        /// 	with geometric values.</para>
        /// <note type="tip">Descriptions of where ParameterDescription is found can be viewed in a detail tool tip for
        /// 	the gate.</note>
        /// <note type="tip">Datasets are created from FCS files and holds ParameterDescription.
        /// 	Details of where ParameterName and Description is found can be viewed in a detail tool tip for the gate.</note>
        /// </remarks>
        [Arg(0, ArgType.MeasurementName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class ParameterDescription : InterpreterFunctionInstanceBase<String>
        {
        }

        #endregion
    }
}
