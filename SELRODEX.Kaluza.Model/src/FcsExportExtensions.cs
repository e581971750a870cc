using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// This static class is intended to assist applications in writing FCS files from
  /// Kaluza protocols.
  /// </summary>
  public static class FcsExportExtensions
  {
    /// <summary>
    /// Embeds acquisition log as a segment in FCS file.
    /// </summary>
    /// <param name="writer">An <see cref="IFcsEventWriter"/> used to write to
    /// an FCS file. This must have the <see cref="SELRODEX.Kaluza.Core.FcsValue.Uninitialized"/> 
    /// flag cleared.</param>
    /// <param name="values">The string values to be written to the segment.</param>
    /// <exception cref="NotSupportedException"><paramref name="writer"/> does
    /// not implement <see cref="IFcsWriter"/>.</exception>
    public static void SetAcquisitionLog(this IFcsEventWriter writer, IEnumerable<string> values)
    {
      // Disposing the StreamWriter also closes the MemoryStream, so the embed must happen inside
      // the inner using.
      using (var stream = new MemoryStream())
      {
        // Write text to stream.
        using (var text = new StreamWriter(stream))
        {
          foreach (var item in values)
          {
            // Write null-terminated line.
            text.Write(item);
            // Each value ends with a NUL, and one more NUL closes the list. Lines a and b become
            // "a\0b\0\0".
            text.Write('\0');
          }
          // Write null terminator.
          text.Write('\0');
          // The writer buffers text, so flush before rewinding the stream and reading it.
          text.Flush();

          // Get reference to IFcsExport interface.
          var export = writer as IFcsWriter;
          if (export == null)
            throw new NotSupportedException();

          // Write the stream content to the FCS file.
          stream.Position = 0;
          export.EmbedStream(stream, "KAQL");
        }
      }
    }
    /// <summary>
    /// Embeds a Kaluza protocol as a segment in an FCS file.
    /// </summary>
    /// <param name="writer">An <see cref="IFcsEventWriter"/> used to write to
    /// an FCS file. This must have the <see cref="FcsValue.Uninitialized"/> 
    /// flag cleared.</param>
    /// <param name="protocol">The <see cref="Protocol"/> providing the content.</param>
    /// <exception cref="ArgumentNullException"><paramref name="writer"/> is
    /// <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="protocol"/> is
    /// <see langword="null"/>.</exception>
    /// <exception cref="NotSupportedException"><paramref name="writer"/> does
    /// not implement <see cref="IFcsWriter"/>.</exception>
    /// <exception cref="KaluzaException">An error occurred writing the protocol 
    /// to the temporary file.</exception>
    public static void SetProtocol(this IFcsEventWriter writer, Protocol protocol)
    {
      // Write keywords from protocol.
      writer.SetKeywordsFromProtocol(protocol);

      // Get the repository.
      var repository = protocol.Analysis.Model.Repository;

      // Get the minimum necessary parts of the entry
      // to record the protocol.
      var entries = new[] { protocol.Owner };

      // Get the target temporary file.
      var temp = protocol.Analysis.Model.Cache.Create(null, "protocol", null);
      // The cache only provides the path; the save session must create the file itself.
      temp.DeleteFileHandle();
      
      using(var session = repository.PrepareSave(entries, temp.FullName, StorageMode.Protocol))
      {
        // Check for errors in session.
        if (session.Messages.Any())
          throw new KaluzaException(session.Messages.Cast<KaluzaMessage>());

            // Save the compressed protocol to the target file.
        session.Compression = true;
        // Messages are checked before and after execution, so setup and save failures both throw
        // with the session's messages.
        session.Execute();

        // Check for errors in session.
        if (session.Messages.Any())
          throw new KaluzaException(session.Messages.Cast<KaluzaMessage>());
      }

      // Embed the temporary file in the FCS file.
      using (var stream = new FileStream(temp.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        // Get reference to IFcsExport interface.
        var export = writer as IFcsWriter;
        if (export == null)
          throw new NotSupportedException();

        // Embed the compressed protocol.
        export.EmbedStream(stream, "KPRO");
      }

      // Runs after embedding, so the embedded segment is written along with the keywords.
      writer.Flush(true);
    }

    /// <summary>
    /// Writes keywords from a protocol to an open FCS file.
    /// </summary>
    /// <param name="writer">An <see cref="IFcsWriter"/> providing
    /// the keyword values to write to the FCS file.</param>
    /// <param name="protocol">The <see cref="Protocol"/> providing
    /// the source of the keywords to write.</param>
    /// <exception cref="ArgumentNullException"><paramref name="writer"/> is
    /// <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="protocol"/> is
    /// <see langword="null"/>.</exception>
    internal static void SetKeywordsFromProtocol(this IFcsEventWriter writer, Protocol protocol)
    {
      // Check arguments.
      if (writer == null)
        throw new ArgumentNullException("writer");
      // The writer null check passes for extension calls, but the protocol is dereferenced first
      // in SetProtocol, so a null protocol there throws NullReferenceException.
      if (protocol == null)
        throw new ArgumentNullException("protocol");

      // Get the valid measurements.
      var measurements = protocol.Measurements.Where(a => a.IsValid).ToList().AsReadOnly();

      // Set $PnN, $PnS, $PnR    
      // Also set $PnV, $PnG
      SetParameters(writer, measurements);

      // Set $SPILLOVER for spillover compensation matrix.
      SetSpillover(writer, protocol.Detectors, protocol.Compensation.Spillover);

      // Set @AUTOFLUORESCENCE for autofluorescence correction values.
      SetAutofluorescence(writer, protocol.Detectors, protocol.Compensation.Autofluorescence);

      // Set @ABSCALFACTOR
      // Set @DISCRIMINATOR
      // Set @SAMPLEID1
      // Set @SAMPLEID2
      MetadataCollection metadata = protocol.Owner.DataSet.Metadata;
      // Metadata keys that are missing are skipped; empty values become a single space.
      SetKeywordFromMetadata(writer, metadata, "@ABSCALFACTOR");
      SetKeywordFromMetadata(writer, metadata, "@DISCRIMINATOR");
      SetKeywordFromMetadata(writer, metadata, "@SAMPLEID1");
      SetKeywordFromMetadata(writer, metadata, "@SAMPLEID2");

      // Set $ORIGINALITY
      writer.SetKeywordValue("$ORIGINALITY", "Original");

      // Flush all keywords to file.
      writer.Flush(false);
    }

    /// <summary>
    /// Writes "n,name1..namen,coef1..coefn", built only from valid measurements on PMT detectors.
    /// </summary>
    private static void SetAutofluorescence(IFcsEventWriter writer, IEnumerable<Detector> detectors, IAutofluorescenceValues autofl)
    {
      // Check arguments.
      if (writer == null)
        throw new ArgumentNullException("writer");

      // Get active detectors.
      var active = detectors.Where(a => a.SourceType == SourceType.Fluorescence).ToList();
      // With no PMT detector there is nothing to write.
      if (active.Count < 1)
        return;

      // Get valid measurements in these detectors.
      var measurements = active.SelectMany(a => a.Measurements).Where(a => a.IsValid).ToList();

      // For efficiency, use a string array and string.Join, rather than
      // string concatenation.
      //
      // First element is dimensionality
      // Following elements are the names
      // Following elements are the coefficients
      var data = new string[1 + measurements.Count + measurements.Count];

      // Element zero denotes count.
      data[0] = Invariant.ToString(measurements.Count);

      // Compute names and coefficients.
      bool hasNonzeroData = true;
      // With two measurements the array is [2, N1, N2, c1, c2]; the coefficients start at index
      // n+1.
      for (int i = 0; i < measurements.Count; i++)
      {
        // First copy names.
        data[i + 1] = measurements[i].Name;

        // Then copy coefficients.
        var index = i + measurements.Count + 1;
        // Values are looked up by detector, so measurements on the same detector share one
        // coefficient.
        var value = autofl[measurements[i].Detector];
        data[index] = Invariant.ToString(value);

        // Record if nonzero.
        if (value != 0)
          hasNonzeroData = false;
      }

      // Write to file only if any coefficients are nonzero.
      if (!hasNonzeroData)
        writer.SetKeywordValue("@AUTOFLUORESCENCE", string.Join(",", data));
    }

    /// <summary>
    /// Writes a single space for an empty value, so the keyword is still emitted.
    /// </summary>
    private static void SetKeywordFromMetadata(IFcsEventWriter writer, MetadataCollection metadata, string key)
    {
      string value = null;
      if (metadata.TryGetValue(key, out value))
      {
        if (string.IsNullOrEmpty(value))
          value = " ";
        writer.SetKeywordValue(key, value);
      }
    }

    /// <summary>
    /// Resizes the writer's parameter count to match the measurements before writing, so indices
    /// line up one for one.
    /// </summary>
    private static void SetParameters(IFcsEventWriter writer, IList<Measurement> measurements)
    {
      // Check arguments.
      if (writer == null)
        throw new ArgumentNullException("writer");

      // Get reference to IFcsWriter interface.
      var export = writer as IFcsWriter;
      if (export == null)
        throw new NotSupportedException();

      // Resize if the parameter count differs.
      if (export.ParameterCount != measurements.Count)
        export.ParameterCount = measurements.Count;

      // Write keywords for each parameter.
      for (int i = 0; i < export.ParameterCount; ++i)
      {
        var item = measurements[i];
        export.SetParameterShortName(i, item.Name);
        export.SetParameterLongName(i, item.Description);
        export.SetParameterRange(i, item.Range);
        export.SetParameterVoltage(i, item.Detector.Voltage);
        export.SetParameterGain(i, item.Detector.Gain);
      }
    }

    private static void SetSpillover(IFcsEventWriter writer, IEnumerable<Detector> detectors, ISpilloverValues spillover)
    {
      // Check arguments.
      if (writer == null)
        throw new ArgumentNullException("writer");

      // Get active pmt detectors.
      var active = detectors.Where(a => a.SourceType == SourceType.Fluorescence).ToList();
      // Needs at least two PMT detectors for a cross term to exist.
      if (active.Count < 2)
        return;

      // Get valid measurements in active pmt detectors.
      var measurements = active.SelectMany(a => a.Measurements).Where(a => a.IsValid).ToList();

      // For efficiency, use a string array and string.Join, rather than
      // string concatenation.
      //
      // First element is dimensionality
      // Following elements are the names
      // Following elements are the coefficients
      var data = new string[1 + measurements.Count + measurements.Count * measurements.Count];

      // Element zero denotes count.
      data[0] = Invariant.ToString(measurements.Count);

      // Construct string with parameter names and
      // spillover coefficients.
      bool hasSpillover = true;
      // Row-major n×n matrix after the n names. For n=2, row 1 column 0 goes to index 1*2+0+3=5.
      for (int r = 0; r < measurements.Count; r++)
      {
        // First copy names.
        data[r + 1] = measurements[r].Name;
        for (int c = 0; c < measurements.Count; c++)
        {
          var value = 1.0;
          // The diagonal is always 1; pairs of different measurement types are always 0 and do not
          // count as spillover.
          if (c != r)
          {
            // Only compute if the measurement types match.
            if (measurements[c].MeasurementType == measurements[r].MeasurementType)
            {
              // Indexed [column detector, row detector], so the order of detector arguments
              // matters.
              value = spillover[measurements[c].Detector, measurements[r].Detector];
              if (value != 0)
                hasSpillover = false;
            }
            else
              value = 0.0;
          }
          // Compute the index for storing the string into the array.
          var index = r * measurements.Count + c + measurements.Count + 1;
          data[index] = Invariant.ToString(value);
        }
      }

      // Write to file only if spillover is a nontrivial matrix.
      if (!hasSpillover)
        writer.SetKeywordValue("$SPILLOVER", string.Join(",", data));
    }
  }
}
