using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics.Contracts;

namespace SELRODEX.Kaluza.Core
{
	/// <summary>
	/// Reads an FCS file.
	/// </summary>
	public sealed class FcsFile : IDisposable
	{
		/// <summary>
		/// <see langword="$DFC"/> key pattern.
		/// </summary>
		static Regex _Pattern = new Regex(@"\$DFC(\d+)TO(\d+)");

		/// <summary>
		/// These keyword fields are overwritten on each data set pass of the constructor, so after
		/// loading they hold the values of the last data set read.
		/// </summary>
		string _Autofluorescence;
		string _BdSpillover;
		string _CompSpillover;
		Dictionary<DfcKey, FcsCompensationTriple> _DfcSpillover;
		int _EventIndex;
		string _FcsSpillover;
		/// <summary>
		/// The Has flags are only ever set to true, never cleared, so a keyword seen in any data
		/// set that was read stays reported.
		/// </summary>
		bool _HasAcquisitionProtocolOffset;
		bool _HasCytCrsPrototype;
		bool _HasSysSummit;
		bool _HasTestFileAtKeyword;
		bool _HasTestFileKeyword;
		bool _HasXlVerKeyword;
		Dictionary<string, string> _Metadata;
		FcsParameterCollection _Parameters;
		byte[] _Protocol;
		FcsReader _Reader;

		/// <summary>
		/// DFC key.
		/// </summary>
		private class DfcKey : IEquatable<DfcKey>
		{
			/// <summary>
			/// Equality is by both indices, so the same From/To pair parsed twice maps to one
			/// dictionary entry and the later value wins.
			/// </summary>
			int _From;
			int _To;

			public DfcKey( int from, int to )
			{
				_From = from;
				_To = to;
			}

			public bool Equals( DfcKey other )
			{
				return other != null && _From == other._From && _To == other._To;
			}

			public override bool Equals( object obj )
			{
				return this.Equals( obj as DfcKey );
			}

			public override int GetHashCode()
			{
				// XOR makes (a,b) and (b,a) hash alike, and also every (n,n); such keys still
				// compare unequal through Equals.
				return _From.GetHashCode() ^ _To.GetHashCode();
			}
		}

		/// <summary>
		/// An FCS file's preamble attributes.
		/// </summary>
		public FcsAttributes Attributes
		{
			get
			{

				// Attribute flags are rebuilt from the stored fields on every read instead of
				// being cached.
				FcsAttributes attributes = 0;

				if( _Protocol != null )
				{
					attributes |= FcsAttributes.HasProtocol;
				}

				if( !string.IsNullOrEmpty( _Autofluorescence ) )
				{
					attributes |= FcsAttributes.HasAutofluorescence;
				}

				// The dictionary is created in the constructor, so it is never null here even when
				// the file has no $DFC keywords.
				if( _DfcSpillover.Any() )
				{
					attributes |= FcsAttributes.HasDfcSpillover;
				}

				if( !string.IsNullOrEmpty( _BdSpillover ) )
				{
					attributes |= FcsAttributes.HasBdSpillover;
				}

				if( !string.IsNullOrEmpty( _CompSpillover ) )
				{
					attributes |= FcsAttributes.HasCompSpillover;
				}

				if( !string.IsNullOrEmpty( _FcsSpillover ) )
				{
					attributes |= FcsAttributes.HasFcsSpillover;
				}

				if( _HasCytCrsPrototype )
				{
					attributes |= FcsAttributes.HasCytCrsPrototype;
				}

				if( _HasAcquisitionProtocolOffset )
				{
					attributes |= FcsAttributes.HasAcquisitionProtocolOffset;
				}

				if( _HasXlVerKeyword )
				{
					attributes |= FcsAttributes.HasXlVerKeyword;
				}

				if( _HasTestFileKeyword )
				{
					attributes |= FcsAttributes.HasTestFileKeyword;
				}

				if( _HasTestFileAtKeyword )
				{
					attributes |= FcsAttributes.HasTestFileAtKeyword;
				}

				if( _HasSysSummit )
				{
					attributes |= FcsAttributes.HasSysSummit;
				}

				return attributes;
			}
		}

		/// <summary>
		/// Gets the value of the <see langword="@AUTOFLUORESCENCE"/> keyword.
		/// </summary>
		/// <example>
		///   <code>11061.9,4553.23,9089.37,1680</code>
		/// </example>
		/// <returns>Returns the keyword value, which is a four value list.</returns>
		public string Autofluorescence
		{
			get
			{
				return _Autofluorescence;
			}
		}

		/// <summary>
		/// Gets the value of the <see langword="SPILL"/> keyword.
		/// </summary>
		/// <example>
		///   <code>1,DAPI,0,0,0,0|0,FITC (B1),0,0,0,0|0,PE (B2),0,0,0,0|0,PE-Alexa Fluor 610 (B7),0,0,0,0|7,PerCP-Cy 5.5 (B8),6,0,0,0,0,0|0,RL-PE-TXR (B11),0,0,0,0|0,RL-PE-Cy 5 (B12),0,0,0,0|0,RL-PE-Cy 5.5 (B13),0,0,0,0|0,RL-PE-Cy 7 (B15),0,0,0,0|0,RL-PE-esF710 (B16),0,0,0,0|100,DAPI,path120903_02.hlx</code>
		/// </example>
		/// <remarks>This seems to be the compensation matrix calculated
		/// when a spillover file is loaded at data verification time.
		/// The value of this keyword is a series of lists.</remarks>
		/// <returns>Returns the keyword value, which is a list of lists.</returns>
		public string BdSpillover
		{
			get
			{
				return _BdSpillover;
			}
		}

		/// <summary>
		/// Gets the value of the <see langword="$COMP"/> keyword.
		/// </summary>
		/// <example>
		///   <code>0,-0.104621,1,-0.079682,2,0.010459,3,-0.02954,6,0.050445,8,-0.028649,9,-0.107361,10,-0.03305,12,-0.006833,13,0.005793,15,-0.018118,16,-0.027054,21,0.061829,3,-0.088532,6,0.060209,11,0.098967,13,-0.026931,19,0.111221,3,-0.002985,6,-0.02748,7,0.135432,9,-0.012388,10,-0.00988,11,-0.034342,12,0.003117,13,-0.006704,16,0.008279</code>
		/// </example>
		/// <remarks>Some FCS files included in the FCS3.0-withcomp dataset
		/// have this keyword. This seems to be the compensation matrix
		/// calculated by the experts.</remarks>
		/// <returns>Returns the keyword value.</returns>
		public string CompSpillover
		{
			get
			{
				return _CompSpillover;
			}
		}

		/// <summary>
		/// Gets the values of the <see langword="$DFC"/> keywords.
		/// </summary>
		public IEnumerable<FcsCompensationTriple> DfcSpillover
		{
			get
			{
				// Returns the live dictionary value view, so callers see one triple per distinct
				// From/To pair in no set order.
				return _DfcSpillover.Values;
			}
		}

		/// <summary>
		/// Gets the number of events in the FCS file.
		/// </summary>
		/// <returns>Returns the event count found in the data header.</returns>
		public long EventCount
		{
			get
			{
				return _Reader.EventCount;
			}
		}

		/// <summary>
		/// Gets the FCS file version identified by the file header.
		/// </summary>
		/// <returns>Returns an enumeration value identifying the FCS
		/// file version.</returns>
		public FcsVersion FileVersion
		{
			get
			{
				return _Reader.Info.Version;
			}
		}

		/// <summary>
		/// An index into the current data set.
		/// </summary>
		public int EventIndex
		{
			get
			{
				return _EventIndex;
			}
		}

		/// <summary>
		/// Gets the value of the <see langword="$SPILLOVER"/> keyword.
		/// </summary>
		/// <example>
		///   <code>4,DAPI,0.0721079,0.0325461,0.00579956|0.0155214,FITC,0.156043,0.00259108,0.00211336|0.00320299,PE,0.0254707,0.129731,0.0297336|0.00712771,PE-Alexa Fluor 610,7.5222E-05,0.0513212,0.893103|0.0952232,PerCP-Cy 5.5,0.366829,0.0115349,0.0281651|0.00176725,RL-PE-TXR,0.000427767,0.0695788,0.457698|0.00168681,RL-PE-Cy 5,0.000374638,0.0363918,0.031434|0.212439,RL-PE-Cy 5.5,0.0334637,0.0426026,0.0499195|0.00133061,RL-PE-Cy 7,2.31E-06,3.36E-05,0.00184466|0.00881268,RL-PE-esF710,0.0152702,0.00187957,0.00220045|0.000856358,DAPI,0.000810107,0.00104516,0.00170142</code>
		/// </example>
		/// <remarks>This seems to be the original spillover matrix
		/// supplied at acquisition time. The value of this keyword
		/// is a series of lists.</remarks>
		/// <returns>Returns the keyword value, which is a list of lists.</returns>
		public string FcsSpillover
		{
			get
			{
				return _FcsSpillover;
			}
		}

		/// <summary>
		/// Gets a value identifying whether the FCS file had a protocol block.
		/// </summary>
		/// <remarks>This can be used to determine whether the protocol block
		/// should be read. The protocol block may not read properly.</remarks>
		public bool HasProtocol
		{
			get
			{
				return _Protocol != null;
			}
		}

		/// <summary>
		/// Gets metadata from the FCS file's keyword list. Some keywords are ignored.
		/// </summary>
		public IDictionary<string, string> Metadata
		{
			get
			{
				return _Metadata;
			}
		}

		/// <summary>
		/// Gets the parameters in the FCS file.
		/// </summary>
		/// <returns>Returns the parameters found in the text
		/// segment and the optional universal data segment.</returns>
		public ReadOnlyCollection<FcsParameterData> Parameters
		{
			get
			{
				// A read-only wrapper is handed out on each call so callers cannot alter the
				// parameter list.
				return _Parameters.AsReadOnly();
			}
		}

		/// <summary>
		/// Releases all resources used by the file.
		/// </summary>
		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Initializes a new file reader.
		/// </summary>
		/// <param name="path">Identifies the file.</param>
		public FcsFile( string path )
		{
			_DfcSpillover = new Dictionary<DfcKey, FcsCompensationTriple>();
			// Keys are matched ignoring case, so keywords differing only in case collapse to one
			// entry and the last one read is kept.
			_Metadata = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
			_Parameters = new FcsParameterCollection( path );
			_Reader = new FcsReader( path );

			// The protocol is read before the data set loop, so it comes from the reader's initial
			// position.
			if( _Reader.HasProtocol )
			{
				_Protocol = _Reader.GetProtocol();
			}

			// Each pass reads the keywords of the current data set; later passes add to or
			// overwrite what earlier passes stored.
			for( ; ; )
			{
				this.ParseDfc();
				this.LoadMetadata();
				this.SetAttributes();

				// A second data set is only visited when the file carries "@Acquisition Protocol
				// Offset"; otherwise only the first is loaded.
				if( !_Reader.HasNextDataSet || !_HasAcquisitionProtocolOffset )
				{
					break;
				}

				// Analyser cannot parse more than two data sets

				if( _EventIndex >= 1 )
				{
					break;
				}

				_EventIndex++;
				// The reader now points at the next data set, so later Read and GetValue calls
				// work on that set.
				_Reader.MoveNextDataSet();
			}
		}

		/// <summary>
		/// Disposes of the file if the client forgot.
		/// </summary>
		~FcsFile()
		{
			this.Dispose( false );
		}

		/// <summary>
		/// Finds a parameter by its name.
		/// </summary>
		/// <param name="name">Parameter name to find.</param>
		/// <returns>Returns the index of the parameter, if it is found; else -1.</returns>
		public int FindParameter( string name )
		{
			// Name match is exact and case-sensitive, returning the first match only.
			return _Parameters.FirstIndex( p => p.NameText == name );
		}

		/// <summary>
		/// Finds a parameter by its detector name, if it can be determined.
		/// </summary>
		/// <param name="name">Detector name to find.</param>
		/// <returns>Returns the index of the parameter, if it is found; else -1.</returns>
		public int FindParameterByDetectorName( string name )
		{
			return _Parameters.FirstIndex( p => p.Detector == name );
		}

		/// <summary>
		/// Gets the value of a parameter's <see langword="PnR"/> key.
		/// </summary>
		/// <param name="index">Parameter index.</param>
		/// <returns>Returns the value of the <see langword="PnR"/> key.</returns>
		public double GetParameterRange( int index )
		{
			return _Reader.GetParameterRange( index );
		}

		/// <summary>
		/// Gets the file's raw protocol as an extracted array of
		/// bytes. The data may still be in Base64 or OLE
		/// encoding.
		/// </summary>
		/// <returns>Returns the extracted data, or <see langword="null"/>
		/// when the file has no protocol.</returns>
		public byte[] GetProtocolData()
		{
			return _Protocol;
		}

		/// <summary>
		/// Gets an event data value.
		/// </summary>
		/// <param name="index">Index of event value to get.</param>
		/// <returns>Returns the value.</returns>
		public double GetValue( int index )
		{
			return _Reader.GetValue( index );
		}

		/// <summary>
		/// Determines whether a parameter index is valid.
		/// </summary>
		/// <param name="parameter">Parameter index tested for validity.</param>
		/// <returns>Returns <see langword="true"/> if the index is valid.
		/// Otherwise returns <see langword="false"/>.</returns>
		public bool IsValidParameterIndex( int parameter )
		{
			return parameter >= 0 && parameter < _Parameters.Count;
		}

		/// <summary>
		/// Changes the current parameter for a promotion parameter.
		/// </summary>
		/// <param name="index">Parameter to promote.</param>
		/// <returns>Returns the index of the promoted parameter, if
		/// found; else -1.</returns>
		public int PromoteParameter( int index )
		{
			int promoted = -1;

			// A negative index returns -1 without touching the collection; an index past the end
			// is passed straight to the indexer.
			if( index >= 0 )
			{
				FcsParameterData parameter = _Parameters[index];

				// Follows the Promotion chain to its last link; a chain that loops back on itself
				// would never end.
				while( parameter.Promotion != null )
				{
					parameter = parameter.Promotion;
				}

				// Matched by reference, so the result is the position of that exact object, or -1
				// when the promoted parameter is not in this file's collection.
				promoted = _Parameters.FirstIndex( p => Object.ReferenceEquals( p, parameter ) );
			}

			return promoted;
		}

		/// <summary>
		/// Advances the reader to the next event data row.
		/// </summary>
		/// <returns>Returns <see langword="true"/> when there is another
		/// event. Otherwise returns <see langword="false"/>.</returns>
		public bool Read()
		{
			return _Reader.Read();
		}

		/// <summary>
		/// Called to manage disposal of resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> if called from <see cref="Dispose()"/>.
		/// <see langword="false"/> if called from the destructor.</param>
		private void Dispose( bool disposing )
		{
			// Since Dispose may be called from the finalizer, make sure any
			// other finalizable references are valid.
			if( disposing )
			{
				// Setting the reader to null makes a second Dispose call do nothing.
				if( _Reader != null )
				{
					_Reader.Dispose();
					_Reader = null;
				}
			}
		}

		/// <summary>
		/// Loads the metadata for various readers.
		/// </summary>
		private void LoadMetadata()
		{
			// Per-parameter keys and the three spillover keys are left out because they are
			// exposed through Parameters and the spillover properties.
			Regex[] omit = new Regex[]
			{
				new Regex( @"^\$P\d+.*$" ),
				new Regex( @"^@P\d+.*$" ),
				new Regex( @"^P\d+GAIN$" ),
				new Regex( @"^\$SPILLOVER$" ),
				new Regex( @"^\$COMP$" ),
				new Regex( @"^SPILL$" ),
			};

			foreach( KeyValuePair<string, string> pair in _Reader.Keywords )
			{
				// Keys are trimmed before matching, so a key with surrounding spaces is stored
				// under its trimmed form.
				string key = pair.Key.Trim();
				string value = pair.Value;

				bool skip = false;

				foreach( Regex regex in omit )
				{
					if( regex.Match( key ).Success )
					{
						skip = true;
						break;
					}
				}

				// I've seen some keywords that begin with a NUL.
				// I've also seen source data that has a SOH.

				if( key.Contains( '\0' ) || key.Contains( '\u0001' ) || string.IsNullOrEmpty( key ) )
				{
					skip = true;
				}

				if( !skip )
				{
					// The indexer overwrites, so a duplicate key, or one also present in an
					// earlier data set, keeps the last value.
					_Metadata[key] = value;
				}
			}
		}

		/// <summary>
		/// Parses <see langword="$DFC"/> keyword.
		/// </summary>
		private void ParseDfc()
		{
			foreach( KeyValuePair<string, string> pair in _Reader.Keywords )
			{
				string key = pair.Key;
				MatchCollection matches = _Pattern.Matches( key );

				// Only the first match in the key is used; Matches is not anchored, so the pattern
				// may sit anywhere inside the key.
				if( matches.Count > 0 )
				{
					Match match = matches[0];
					int to;
					int from;
					double adjust;

					// Entries are skipped without error when either index or the value fails to
					// parse, for example when digits overflow an int.
					if
					(
						Invariant.TryParse( match.Groups[1].Value, out from )
						&&
						Invariant.TryParse( match.Groups[2].Value, out to )
						&&
						Invariant.TryParse( pair.Value, out adjust )
					)
					{
						DfcKey pairKey = new DfcKey( from, to );
						FcsCompensationTriple pairValue = new FcsCompensationTriple( from, to, adjust );
						_DfcSpillover[pairKey] = pairValue;
					}
				}
			}
		}

		/// <summary>
		/// Sets the file's attributes.
		/// </summary>
		private void SetAttributes()
		{
			// Work around unusual cases where an attribute might be
			// cleared or the file was incorrectly rewritten

			Func<string, string> attribute = key =>
				_Reader.ContainsKeyword( key ) ?
				_Reader.GetKeywordValue( key ) : string.Empty;

			if( _Reader.ContainsKeyword( "@Acquisition Protocol Offset" ) )
			{
				_HasAcquisitionProtocolOffset = true;
			}

			// The rest can be determined from the keyword alone

			_Autofluorescence = attribute( "@AUTOFLUORESCENCE" );

			_BdSpillover = attribute( "SPILL" );

			_CompSpillover = attribute( "$COMP" );

			if( attribute( "$CYT" ) == "CRS PROTOTYPE" )
			{
				_HasCytCrsPrototype = true;
			}

			_FcsSpillover = attribute( "$SPILLOVER" );

			// Prefix test is case-insensitive and needs the trailing space, so a value of just
			// "Summit" does not match.
			if( Invariant.StartsWith( attribute( "$SYS" ), "Summit ", true ) )
			{
				_HasSysSummit = true;
			}

			if( _Reader.ContainsKeyword( "@TESTFILE" ) )
			{
				_HasTestFileAtKeyword = true;
			}

			if( _Reader.ContainsKeyword( "TESTFILE" ) )
			{
				_HasTestFileKeyword = true;
			}

			if( _Reader.ContainsKeyword( "XLVER" ) )
			{
				_HasXlVerKeyword = true;
			}
		}
	}
}
