/*
 * Builds FCS files byte by byte in memory and checks that FcsReader and FcsFile read them back.
 * MakeFcs lays out the HEADER, TEXT and DATA segments with computed offsets, Keywords supplies the
 * keywords of a list-mode data set, and Values turns numbers into DATA bytes in either byte order.
 * TwoDataSets chains a second data set through $NEXTDATA. The tests cover integer and float data,
 * masking to the range, refused streams, truncated data, metadata and renamed scatter parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Core;
using Xunit;

namespace Kaluza.Core.Tests
{
    public class FcsReaderTests
    {
        /// <summary>
        /// An FCS file as the standard lays it out: a 58-byte HEADER with the segment offsets,
        /// the TEXT segment of '/'-delimited keywords, then the DATA segment.
        /// </summary>
        internal static byte[] MakeFcs(string version, IDictionary<string, string> keywords, byte[] data)
        {
            // TEXT starts right after the 58-byte HEADER: 10 bytes of version and six 8-character
            // offset fields.
            const int textBegin = 58;
            var text = new StringBuilder();
            // The offsets of the DATA segment are written with a fixed width, so the TEXT length
            // is known before they are.
            string Keyword(string key, string value) => "/" + key + "/" + value;
            foreach (var pair in keywords)
                text.Append(Keyword(pair.Key, pair.Value));
            // Placeholders of the final 8-digit width make fixedLength the finished TEXT length,
            // closing '/' included, and DATA begins right after it.
            int fixedLength = text.Length + Keyword("$BEGINDATA", "00000000").Length + Keyword("$ENDDATA", "00000000").Length + 1;
            int dataBegin = textBegin + fixedLength;
            // Offsets are inclusive: with 200 bytes of TEXT and 4 data bytes, DATA runs from 258
            // to 261.
            int dataEnd = dataBegin + data.Length - 1;
            text.Append(Keyword("$BEGINDATA", dataBegin.ToString("D8"))).Append(Keyword("$ENDDATA", dataEnd.ToString("D8"))).Append('/');
            // The HEADER holds the version padded to 10, then TEXT begin and end, DATA begin and
            // end, and zero analysis offsets, each right-aligned in 8 characters.
            string header = version.PadRight(10) + (textBegin).ToString().PadLeft(8) + (textBegin + text.Length - 1).ToString().PadLeft(8)
                + dataBegin.ToString().PadLeft(8) + dataEnd.ToString().PadLeft(8) + "0".PadLeft(8) + "0".PadLeft(8);
            return Encoding.ASCII.GetBytes(header + text).Concat(data).ToArray();
        }

        internal static Dictionary<string, string> Keywords(string dataType, string byteOrder, int bits, params string[] names)
        {
            // $TOT is always 2, so every data set built here declares two events; $MODE L is list
            // mode.
            var keywords = new Dictionary<string, string>
            {
                { "$BYTEORD", byteOrder }, { "$DATATYPE", dataType }, { "$MODE", "L" }, { "$NEXTDATA", "0" },
                { "$PAR", names.Length.ToString() }, { "$TOT", "2" }, { "$CYT", "Test Cytometer" },
            };
            for (int i = 0; i < names.Length; i++)
            {
                keywords["$P" + (i + 1) + "N"] = names[i];
                keywords["$P" + (i + 1) + "B"] = bits.ToString();
                keywords["$P" + (i + 1) + "R"] = "1024";
                // The second parameter gets $PnE 4,1, read back as logarithmic amplification and
                // scale, and all others get 0,0, linear.
                keywords["$P" + (i + 1) + "E"] = i == 1 ? "4,1" : "0,0";
            }
            return keywords;
        }

        private static byte[] Values<T>(Func<T, byte[]> convert, bool bigEndian, params T[] values)
        {
            // BitConverter gives each value's bytes in machine order; reversing them per value
            // gives the big-endian layout on a little-endian host.
            return values.SelectMany(v => { var b = convert(v); if (bigEndian) Array.Reverse(b); return b; }).ToArray();
        }

        private static List<double[]> ReadAll(FcsReader reader)
        {
            var events = new List<double[]>();
            while (reader.Read())
            {
                // A fresh array per event, because the list keeps each one.
                var values = new double[reader.ParameterCount];
                reader.GetValues(values);
                events.Add(values);
            }
            return events;
        }

        [Fact]
        public void ReadsParametersKeywordsAndEventsOfAnFcs30File()
        {
            var data = Values<ushort>(BitConverter.GetBytes, false, 10, 1000, 20, 900);
            using (var reader = new FcsReader(new MemoryStream(MakeFcs("FCS3.0", Keywords("I", "1,2", 16, "FS", "FL1"), data))))
            {
                Assert.Equal(FcsVersion.FCS3, reader.Info.Version);
                Assert.Equal(2, reader.ParameterCount);
                Assert.Equal(2L, reader.EventCount);
                Assert.Equal("FS", reader.GetParameterName(0));
                Assert.Equal("FL1", reader.GetParameterName(1));
                Assert.Equal(1024.0, reader.GetParameterRange(1));
                Assert.Equal(Amplification.Linear, reader.GetParameterAmplification(0));
                Assert.Equal(Amplification.Logarithmic, reader.GetParameterAmplification(1));
                // Keyword lookup ignores case: $cyt finds $CYT.
                Assert.Equal("Test Cytometer", reader.GetKeywordValue("$cyt"));
                Assert.True(reader.ContainsKeyword("$TOT"));
                var events = ReadAll(reader);
                Assert.Equal(new[] { new[] { 10.0, 1000.0 }, new[] { 20.0, 900.0 } }, events);
            }
        }

        [Theory]
        [InlineData("FCS3.0", "1,2,3,4", false)]
        [InlineData("FCS3.1", "4,3,2,1", true)]
        public void ReadsFloatDataInEitherByteOrder(string version, string byteOrder, bool bigEndian)
        {
            var data = Values<float>(BitConverter.GetBytes, bigEndian, 1.5f, -2.25f, 300f, 0.125f);
            using (var reader = new FcsReader(new MemoryStream(MakeFcs(version, Keywords("F", byteOrder, 32, "SS", "FL2"), data))))
            {
                // 1,2,3,4 is little-endian and 4,3,2,1 is big-endian, matching the bytes Values
                // wrote.
                Assert.Equal(bigEndian ? ByteOrder.BigEndian : ByteOrder.LittleEndian, reader.Info.ByteOrder);
                Assert.Equal(new[] { new[] { 1.5, -2.25 }, new[] { 300.0, 0.125 } }, ReadAll(reader));
            }
        }

        [Fact]
        public void ReadsBigEndianIntegersMaskedToTheirRange()
        {
            // 16-bit values keep only the bits below their range: 1024 keeps 0x3FF.
            var data = Values<ushort>(BitConverter.GetBytes, true, 0x0401, 5, 1023, 0xFFFF);
            // 0x0401 keeps 0x001, which is 1, and 0xFFFF keeps 0x3FF, which is 1023; 5 and 1023
            // are already in range.
            using (var reader = new FcsReader(new MemoryStream(MakeFcs("FCS3.0", Keywords("I", "2,1", 16, "A", "B"), data))))
                Assert.Equal(new[] { new[] { 1.0, 5.0 }, new[] { 1023.0, 1023.0 } }, ReadAll(reader));
        }

        [Fact]
        public void ReadsThirtyTwoBitIntegersWhoseRangeIsAboveTwoToTheThirtyFirst()
        {
            var keywords = Keywords("I", "1,2,3,4", 32, "A");
            keywords["$P1R"] = "4294967295";
            var data = Values<int>(BitConverter.GetBytes, false, 5, 70000);
            // With a range of 2^32 - 1, the values 5 and 70000 come back whole.
            using (var reader = new FcsReader(new MemoryStream(MakeFcs("FCS3.0", keywords, data))))
                Assert.Equal(new[] { new[] { 5.0 }, new[] { 70000.0 } }, ReadAll(reader));
        }

        /// <summary>
        /// A first data set of two 16-bit events whose $NEXTDATA points at the second data set.
        /// </summary>
        private static byte[] TwoDataSets(Dictionary<string, string> keywords, byte[] second)
        {
            // A placeholder of the final width lets a first build measure the data set's length,
            // which becomes $NEXTDATA so it points just past the first data set. The rebuild keeps
            // that length because only the digits change and DATA stays 4 bytes.
            keywords["$NEXTDATA"] = "00000000";
            keywords["$NEXTDATA"] = MakeFcs("FCS3.0", keywords, new byte[4]).Length.ToString("D8");
            return MakeFcs("FCS3.0", keywords, Values<ushort>(BitConverter.GetBytes, false, 1, 2)).Concat(second).ToArray();
        }

        [Fact]
        public void ReadsTheEventsOfASecondDataSetWhoseHeaderGivesNoDataOffsets()
        {
            // The second data set's HEADER gives 0 for its DATA offsets, which leaves them to
            // $BEGINDATA and $ENDDATA, counted from the data set's own start.
            var second = MakeFcs("FCS3.0", Keywords("I", "1,2", 16, "B"), Values<ushort>(BitConverter.GetBytes, false, 7, 8));
            // Bytes 26 to 41 are the HEADER's DATA begin and end fields, after the 10-byte version
            // and the two TEXT offsets.
            Encoding.ASCII.GetBytes("0".PadLeft(8) + "0".PadLeft(8)).CopyTo(second, 26);
            using (var reader = new FcsReader(new MemoryStream(TwoDataSets(Keywords("I", "1,2", 16, "A"), second))))
            {
                // MoveNextDataSet switches the reader to the second data set's parameters and
                // events.
                Assert.True(reader.MoveNextDataSet());
                Assert.Equal("B", reader.GetParameterName(0));
                Assert.Equal(new[] { new[] { 7.0 }, new[] { 8.0 } }, ReadAll(reader));
            }
        }

        private static int RefusalCode(byte[] file)
        {
            // The constructor itself refuses the stream, with a single message whose code names
            // the reason.
            var ex = Assert.Throws<KaluzaException>(() => new FcsReader(new MemoryStream(file)));
            return ex.Messages.Single().ErrorCode;
        }

        [Fact]
        public void RefusesStreamsThatAreNotFcsOrCutShort()
        {
            var file = MakeFcs("FCS3.0", Keywords("I", "1,2", 16, "FS"), new byte[4]);
            // Replacing the leading FC with PK breaks the version text.
            Assert.Equal(FcsMessages.StreamIsNotFcsCode, RefusalCode(Encoding.ASCII.GetBytes("PK").Concat(file.Skip(2)).ToArray()));
            // 40 bytes cannot hold the 58-byte HEADER, and 100 bytes hold the HEADER but cut off
            // the TEXT.
            Assert.Equal(FcsMessages.StreamIsTooSmallCode, RefusalCode(file.Take(40).ToArray()));
            Assert.Equal(FcsMessages.CannotReadPrimaryTextBlockCode, RefusalCode(file.Take(100).ToArray()));
        }

        [Fact]
        public void StopsAtTheEndOfADataSegmentThatIsCutShort()
        {
            var data = Values<ushort>(BitConverter.GetBytes, false, 1, 2, 3);
            // Six data bytes hold one full 4-byte event of two 16-bit parameters and half of the
            // second; only the full one is read.
            var file = MakeFcs("FCS3.0", Keywords("I", "1,2", 16, "A", "B"), data);
            using (var reader = new FcsReader(new MemoryStream(file)))
                Assert.Single(ReadAll(reader));
        }

        [Fact]
        public void FcsFileGivesParametersMetadataAttributesAndEvents()
        {
            var keywords = Keywords("I", "1,2", 16, "FS", "FL1", "FL1");
            keywords["$SPILLOVER"] = "1,FL1,1";
            keywords["$SYS"] = "Summit 4.3";
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fcs");
            // Six values over three parameters make the two events (1,2,3) and (4,5,6).
            File.WriteAllBytes(path, MakeFcs("FCS3.0", keywords, Values<ushort>(BitConverter.GetBytes, false, 1, 2, 3, 4, 5, 6)));
            try
            {
                using (var file = new FcsFile(path))
                {
                    Assert.Equal(FcsVersion.FCS3, file.FileVersion);
                    Assert.Equal(2L, file.EventCount);
                    // Names are made unique; the second FL1 is told apart.
                    Assert.Equal(new[] { "FS", "FL1", "FL1 (2)" }, file.Parameters.Select(p => p.Name));
                    Assert.Equal(Scale.Logarithmic, file.Parameters[1].Scale);
                    // FindParameter finds the first FL1, at index 1.
                    Assert.Equal(1, file.FindParameter("FL1"));
                    Assert.Equal("Test Cytometer", file.Metadata["$cyt"]);
                    // Metadata leaves out per-parameter keywords such as $P1N.
                    Assert.False(file.Metadata.ContainsKey("$P1N"));
                    Assert.Equal("1,FL1,1", file.FcsSpillover);
                    // $SPILLOVER and the $SYS value set exactly these two attributes.
                    Assert.Equal(FcsAttributes.HasFcsSpillover | FcsAttributes.HasSysSummit, file.Attributes);
                    Assert.True(file.Read());
                    Assert.True(file.Read());
                    // GetValue reads from the current event: column 2 of the second event is 6.
                    Assert.Equal(6.0, file.GetValue(2));
                    // A third Read fails after the two events of $TOT.
                    Assert.False(file.Read());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OpensAFileWhoseSecondDataSetAloneGivesParameterAddresses()
        {
            var keywords = Keywords("I", "1,2", 16, "FS");
            // The first data set carries an acquisition protocol offset but no parameter
            // addresses, while the second gives @P1ADDRESS.
            keywords["@Acquisition Protocol Offset"] = "0";
            var secondKeywords = Keywords("I", "1,2", 16, "FS");
            secondKeywords["@P1ADDRESS"] = "3";
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fcs");
            File.WriteAllBytes(path, TwoDataSets(keywords, MakeFcs("FCS3.0", secondKeywords, Values<ushort>(BitConverter.GetBytes, false, 7, 8))));
            try
            {
                using (var file = new FcsFile(path))
                {
                    Assert.Equal("FS", file.Parameters[0].Name);
                    Assert.True(file.Read());
                    // 7 is the second data set's first event, not the first set's 1, so events are
                    // read from the second data set.
                    Assert.Equal(7.0, file.GetValue(0));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ScatterSignalsAreRenamedOntoTheScatterDetectorsWithTheirSignal()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fcs");
            File.WriteAllBytes(path, MakeFcs("FCS3.0", Keywords("I", "1,2", 16, "FSC-A", "SSC-H", "FL3-W"), Values<ushort>(BitConverter.GetBytes, false, 1, 2, 3, 4, 5, 6)));
            try
            {
                using (var file = new FcsFile(path))
                {
                    // Names stay as written, while the detector drops the -A, -H or -W suffix,
                    // mapping FSC and SSC onto FS and SS; the suffix becomes the signal.
                    Assert.Equal(new[] { "FSC-A", "SSC-H", "FL3-W" }, file.Parameters.Select(p => p.Name));
                    Assert.Equal(new[] { "FS", "SS", "FL3" }, file.Parameters.Select(p => p.Detector));
                    Assert.Equal(new[] { SignalMeasurement.Area, SignalMeasurement.Height, SignalMeasurement.Width }, file.Parameters.Select(p => p.Signal).ToArray());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
