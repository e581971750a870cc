using System;

namespace SELRODEX.Kaluza.Core
{
	/// <summary>
	/// Extends <see cref="IFcsEventWriter"/> with common functions.
	/// </summary>
	public static class FcsWriterExtensions
	{
		/// <summary>
		/// Sets "@ACQSOFTWARE" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetAcquisitionSoftware( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "@ACQSOFTWARE", value );
		}

		/// <summary>
		/// Sets "@ACQTIME" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set. &gt;= 0.</param>
		public static void SetAcquisitionTime( this IFcsEventWriter writer, TimeSpan value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			// A negative duration is rejected because the keyword value is written as a count of
			// seconds.
			if( value.TotalSeconds < 0.0 )
			{
				throw new ArgumentOutOfRangeException( "value" );
			}

			// One decimal place: 83.46 seconds is written as "83.5".
			var text = Invariant.Format( "{0:0.0}", value.TotalSeconds );
			writer.SetKeywordValue( "@ACQTIME", text );
		}

		/// <summary>
		/// Sets "@BARCODE" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set. Can be <see langword="null" /> or empty.</param>
		/// <remarks>If <paramref name="value" /> is <see langword="null" /> or
		/// empty, uses the value "NOREAD".</remarks>
		public static void SetBarcode( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			// A null or empty barcode is written as "NOREAD" so the keyword is always present with
			// a value.
			if( string.IsNullOrEmpty( value ) )
			{
				value = "NOREAD";
			}

			writer.SetKeywordValue( "@BARCODE", value );
		}

		/// <summary>
		/// Sets "$BTIM" and "$DATE" values.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetBeginTime( this IFcsEventWriter writer, DateTime value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			// Both keywords come from the same DateTime, so the date and begin time always
			// describe one instant.
			writer.SetKeywordValue( "$DATE", Invariant.ToFcsDate( value ) );
			writer.SetKeywordValue( "$BTIM", Invariant.ToFcsTime( value ) );
		}

		/// <summary>
		/// Sets "@CAROUSEL" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetCarouselNumber( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "@CAROUSEL", value );
		}

		/// <summary>
		/// Sets "$CYTSN" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetCytometerSerialNumber( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "$CYTSN", value );
		}

		/// <summary>
		/// Sets "$CYT" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetCytometerType( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "$CYT", value );
		}

		/// <summary>
		/// Sets "@ELAPSEDTIME" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set. &gt;= 0.</param>
		public static void SetElapsedTime( this IFcsEventWriter writer, TimeSpan value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			if( value.TotalSeconds < 0.0 )
			{
				throw new ArgumentOutOfRangeException( "value" );
			}

			// Same one-decimal seconds format as @ACQTIME: 2 minutes 5.04 seconds becomes "125.0".
			var text = Invariant.Format( "{0:0.0}", value.TotalSeconds );
			writer.SetKeywordValue( "@ELAPSEDTIME", text );
		}

		/// <summary>
		/// Sets "$ETIM" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetEndTime( this IFcsEventWriter writer, DateTime value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "$ETIM", Invariant.ToFcsTime( value ) );
		}

		/// <summary>
		/// Sets the "$FIL" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetFileName( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			// Only the file name part is kept, so any directory in the value is stripped before
			// writing.
			var fileName = System.IO.Path.GetFileName( value );
			writer.SetKeywordValue( "$FIL", fileName );
		}

		/// <summary>
		/// Sets "@xLASERPOWER_END" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="invariantLaserColor">Invariant color.</param>
		/// <param name="laserPowerInMilliwatts">Value to set. &gt;= 0.</param>
		public static void SetLaserPowerEnd( this IFcsEventWriter writer, string invariantLaserColor, decimal laserPowerInMilliwatts )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			if( laserPowerInMilliwatts < 0 )
			{
				throw new ArgumentOutOfRangeException( "laserPowerInMilliwatts" );
			}

			// The color text goes straight into the key; with "BLUE" the key is
			// "@BLUELASERPOWER_END" and 22.5 is written as "22.5 mW".
			var key = "@" + invariantLaserColor + "LASERPOWER_END";
			var value = Invariant.ToString( laserPowerInMilliwatts ) + " mW";
			writer.SetKeywordValue( key, value );
		}

		/// <summary>
		/// Sets "@xLASERPOWER_START" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="invariantLaserColor">Invariant color.</param>
		/// <param name="laserPowerInMilliwatts">Value to set. &gt;= 0.</param>
		public static void SetLaserPowerStart( this IFcsEventWriter writer, string invariantLaserColor, decimal laserPowerInMilliwatts )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			if( laserPowerInMilliwatts < 0 )
			{
				throw new ArgumentOutOfRangeException( "laserPowerInMilliwatts" );
			}

			// With "RED" the key is "@REDLASERPOWER_START"; the value carries a " mW" suffix, as
			// in "10 mW".
			var key = "@" + invariantLaserColor + "LASERPOWER_START";
			var value = Invariant.ToString( laserPowerInMilliwatts ) + " mW";
			writer.SetKeywordValue( key, value );
		}

		/// <summary>
		/// Sets "@xTARGETPOWER" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="invariantLaserColor">Invariant color.</param>
		/// <param name="laserPowerInMilliwatts">Value to set. &gt;= 0.</param>
		public static void SetLaserTargetPower( this IFcsEventWriter writer, string invariantLaserColor, decimal laserPowerInMilliwatts )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			if( laserPowerInMilliwatts < 0 )
			{
				throw new ArgumentOutOfRangeException( "laserPowerInMilliwatts" );
			}

			// Unlike the two power keywords this one has no END or START suffix: "BLUE" gives
			// "@BLUETARGETPOWER".
			var key = "@" + invariantLaserColor + "TARGETPOWER";
			var value = Invariant.ToString( laserPowerInMilliwatts ) + " mW";
			writer.SetKeywordValue( key, value );
		}

		/// <summary>
		/// Sets "$INST" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetInstitution( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "$INST", value );
		}

		/// <summary>
		/// Sets "$SYS" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetOperatingSystem( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "$SYS", value );
		}

		/// <summary>
		/// Sets "$OP" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetOperator( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "$OP", value );
		}

		/// <summary>
		/// Sets "$PROJ" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetProject( this IFcsEventWriter writer, string value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			writer.SetKeywordValue( "$PROJ", value );
		}

		/// <summary>
		/// Sets "@STOPREASON" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.</param>
		public static void SetStopReason( this IFcsEventWriter writer, StopReason value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			// Several reasons share one keyword value: both stop conditions write "PROTOCOL" and
			// both manual reasons write "MANUAL".
			switch( value )
			{
				case StopReason.Error:
					writer.SetKeywordValue( "@STOPREASON", "ERROR" );
					break;
				case StopReason.TimeStopCondition:
				case StopReason.EventStopCondition:
					writer.SetKeywordValue( "@STOPREASON", "PROTOCOL" );
					break;
				case StopReason.ManualStop:
				case StopReason.ManualNextSample:
					writer.SetKeywordValue( "@STOPREASON", "MANUAL" );
					break;
				case StopReason.MaxEventCount:
					writer.SetKeywordValue( "@STOPREASON", "MAX EVENTS" );
					break;
				default:
					// Any reason not listed, including an undefined cast value, throws instead of
					// writing a keyword.
					throw new ArgumentOutOfRangeException( "value" );
			}
		}

		/// <summary>
		/// Sets "$TIMESTEP" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set.  &gt; 0.</param>
		public static void SetTimeStep( this IFcsEventWriter writer, double value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			// Zero and negative steps are rejected; NaN passes this check because comparisons with
			// NaN are false.
			if( value <= 0.0 )
			{
				throw new ArgumentOutOfRangeException( "value" );
			}

			var text = Invariant.ToString( value );
			writer.SetKeywordValue( "$TIMESTEP", text );
		}

		/// <summary>
		/// Sets "@TUBENO" value.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="value">Value to set. Must be &gt;= 1.</param>
		public static void SetTubeNumber( this IFcsEventWriter writer, int value )
		{
			if( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			// Tube numbers start at 1, so 0 and negatives are rejected.
			if( value < 1 )
			{
				throw new ArgumentOutOfRangeException( "value" );
			}

			var text = Invariant.ToString( value );
			writer.SetKeywordValue( "@TUBENO", text );
		}
	}
}
