/*
 * Builds a 10-detector spillover matrix from a protocol's compensation settings, for Gallios
 * hardware only. Create is the only way to get an instance, and it turns invalid settings into
 * null instead of an exception.
 */
using System;

namespace SELRODEX.Kaluza.Core {
  namespace Protocol {
    class CxpCompensation : ICompensation {
      public double DefaultAutofluorescence {
        get {
          return Constants.DefaultAutofluorescenceValue;
        }
      }
      
      private string[] _Detectors;
      public string[] Detectors {
        get {
          return _Detectors;
        }
      }
      
      private double[,] _Spillover;
      public double[,] Spillover {
        get {
          return _Spillover;
        }
      }
      
      /// <summary>
      /// Null means no compensation: the hardware is not Gallios, or the constructor threw an
      /// ArgumentException, including the ArgumentNullException for null settings.
      /// </summary>
      public static CxpCompensation Create(CXPProtocolReader reader, CrsCytoSettings settings) {
        try {
          if (reader.TargetHardware != HardwarePlatform.Gallios) {
            return null;
          }
          return new CxpCompensation(settings);
        } catch (ArgumentException) {
          // Assume that all errors creating the comp are protocol errors, not bugs in our code.
          return null;
        }
      }
      
      private CxpCompensation(CrsCytoSettings settings) {
        if (settings == null) {
          throw new ArgumentNullException("settings");
        }
        if (settings.Compensation == null) {
          throw new ArgumentException("compensation is not initialized.", "settings");
        }
        // The 256 entries form a 16x16 table, of which a 10x10 block is read.
        if (settings.Compensation.Length != 256) {
          throw new ArgumentException("compensation is unexpected size.", "settings");
        }
        
        _Detectors = new string[] {
          "FL1", "FL2", "FL3", "FL4", "FL5", "FL6", "FL7", "FL8", "FL9", "FL10",
        };
        _Spillover = new double[10, 10];
        for (int signal = 0; signal < 10; ++signal) {
          for (int contributor = 0; contributor < 10; ++contributor) {
            // Rows are signals and columns are contributors; each entry goes through
            // UnitConverter.PermillToDouble.
            _Spillover[signal, contributor] = UnitConverter.PermillToDouble(settings.Compensation[ComputeIndex(signal, contributor)]);
          }
        }
      }
      
      /// <summary>
      /// Skips the first two rows and columns of the 16-wide table. Example: signal 0 and
      /// contributor 0 give 2*16+2 = 34; signal 9 and contributor 9 give 11*16+11 = 187.
      /// </summary>
      private static int ComputeIndex(int signal, int contributor) {
        // Keeps the +2 below from overflowing int.
        if (signal >= int.MaxValue - 2) {
          throw new OverflowException();
        }
        if (contributor >= int.MaxValue - 2) {
          throw new OverflowException();
        }
        var sigIndex = signal + 2;
        var conIndex = contributor + 2;
        return (sigIndex * 16) + conIndex;
      }
    }
  }
}
