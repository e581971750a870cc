/*
 * Builds protocols in memory, opens them through ProtocolReader.OpenStream and checks what the
 * reader returns. MakeCxp writes CXP protocols as INI text. MakeXl writes XL protocols as a binary
 * header, one section descriptor and one region entry. Several tests patch that binary output at
 * fixed offsets: the header is 222 bytes and the descriptor 54, so the region entry starts at byte
 * 276. Each test checks the platform found, the parameters, gates, regions, plots and
 * compensation, or the exception a malformed stream raises.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Protocol;
using Xunit;

namespace Kaluza.Core.Tests
{
    public class ProtocolReaderTests
    {
        /// <summary>
        /// A CXP protocol: an INI file whose long sections hold '/'-delimited keywords in
        /// numbered lines wrapped in '#', and whose CYTOSTRING holds the instrument settings in
        /// hexadecimal, followed by the stop time.
        /// </summary>
        internal static string MakeCxp(string cytometer, int noOfFiles, int[] compensation)
        {
            // The compensation ints are copied four bytes each from the start, so 256 of them fill
            // the first 1024 bytes and the rest stay zero. The bytes are then written as two hex
            // digits each and followed by "*120", which the reader returns as a 120 second
            // StopTime.
            var settings = new byte[1304];
            for (int i = 0; i < compensation.Length; i++)
                BitConverter.GetBytes(compensation[i]).CopyTo(settings, i * 4);
            // Character Count is the length of the value without its '#' wrappers.
            string Long(string name, string value) =>
                "[" + name + "]\r\nLine Count=1\r\nLine 1=#" + value + "#\r\nCharacter Count=" + value.Length + "\r\n";
            // NoofFiles is written as given, but only one File Number section follows, so a count
            // of 2 makes the reader throw.
            return "[BuildInformation]\r\nBuildCaption=Test build\r\n"
                + "[File Section]\r\nNoofFiles=" + noOfFiles + "\r\n"
                + "[File Number : 1]\r\nCal File=Setup 1\r\n"
                + Long("Setup 1", "/$CYT/" + cytometer + "/$P1N/FS/$P1R/1024/$P2N/FL1/$P2S/CD4 FITC/$P2E/4,1/$P2R/1024")
                + Long("Gates", "/$G0N/Lymphs/$G0M/R1/$G0C/255")
                + Long("Regions", "/$R1N/A/$R1I/2/$R1W/100,20;500,20/$R1P/150,40")
                + Long("CYTOSTRING", string.Concat(settings.Select(b => b.ToString("X2"))) + "*120")
                + "[Plots Section]\r\nNoofPlots=1\r\n"
                + "[Plot :1]\r\nPlot Type=130\r\nXLabelCaption=$STAIN\r\nYLabelCaption=$NAME\r\nX Parameter=2\r\nGate Number=0\r\nShow Regions=0\r\n";
        }

        /// <summary>
        /// Tests pass bytes rather than a reader type; OpenStream picks the reader from the
        /// content, which the first test checks with IsType.
        /// </summary>
        private static ProtocolReader Open(byte[] bytes)
        {
            return ProtocolReader.OpenStream(new MemoryStream(bytes));
        }

        [Fact]
        public void ReadsACxpProtocolWithItsGalliosSpilloverMatrix()
        {
            // Rows of the 16-wide grid are offset by 2 and columns by 2, so the value lands in
            // cell 35. The test expects 125 to read as 0.125, while the transposed cell stays 0.
            var compensation = new int[256];
            // Signal FL1 (index 0) receives 12.5 % of contributor FL2 (index 1).
            compensation[(0 + 2) * 16 + (1 + 2)] = 125;
            var reader = Open(Encoding.ASCII.GetBytes(MakeCxp("Gallios", 1, compensation)));

            Assert.IsType<CXPProtocolReader>(reader);
            Assert.Equal(HardwarePlatform.Gallios, reader.TargetHardware);
            Assert.Equal(TimeSpan.FromSeconds(120), reader.StopTime);
            // The list is numbered as the keywords $Pn are; the parameters of the file follow.
            var parameters = new FcsParameterCollection(reader);
            // The collection skips the parameter slot that no $Pn keyword uses, while
            // reader.Parameters is indexed by the $Pn number itself.
            Assert.Equal(new[] { "FS", "FL1" }, parameters.Select(p => p.Name));
            Assert.Equal("CD4 FITC", parameters[1].Description);
            Assert.Equal(Scale.Logarithmic, parameters[1].Scale);
            // $P2E "4,1" is expected to give 4 decades.
            Assert.Equal(4.0, reader.Parameters[2].Decades);
            Assert.Equal("Lymphs", reader.Gates.Single().Name);
            Assert.Equal("R1", reader.Gates[0].Formula);
            var region = reader.Regions.Single();
            Assert.Equal("A", region.Name);
            Assert.Equal(RegionType.Interval, region.RegionType);
            Assert.Equal(1, region.XParameter);
            // $R1W lists 100,20;500,20, and the test expects the region's X bounds as 100 and 501.
            // $R1I 2 gives XParameter 1.
            Assert.Equal(new[] { 100.0, 501.0 }, region.Points.Select(p => p.X));
            Assert.Equal(150.0, region.LabelX);
            var plot = reader.Plots.Single();
            // Plot Type=130 reads as a histogram, and Show Regions=0 still yields region index 0
            // in the plot.
            Assert.Equal(PlotType.Histogram, plot.PlotType);
            Assert.Equal(new[] { 0 }, plot.Regions);

            var spillover = reader.Compensation;
            // For a Gallios protocol the matrix has ten detectors, FL1 to FL10.
            Assert.Equal(Enumerable.Range(1, 10).Select(i => "FL" + i), spillover.Detectors);
            Assert.Equal(0.125, spillover.Spillover[0, 1]);
            Assert.Equal(0.0, spillover.Spillover[1, 0]);
        }

        [Fact]
        public void ACxpParameterNumberLeftOutAddsNoCopyOfTheNextParameter()
        {
            // The second parameter is numbered 3, so number 2 is missing.
            var cxp = MakeCxp("Gallios", 1, new int[256]).Replace("$P2", "$P3");
            var reader = Open(Encoding.ASCII.GetBytes(cxp));

            // Slot 2 exists but stays empty instead of taking a copy of parameter 3.
            Assert.Null(reader.Parameters[2].Name);
            Assert.Single(new FcsParameterCollection(reader), p => p.Description == "CD4 FITC");
        }

        [Fact]
        public void BuildsNoCompensationForOtherPlatforms()
        {
            // The CYTOSTRING is still present, but an FC 500 protocol gets no spillover matrix.
            var reader = Open(Encoding.ASCII.GetBytes(MakeCxp("FC 500", 1, new int[256])));
            Assert.Equal(HardwarePlatform.FC500, reader.TargetHardware);
            Assert.Null(reader.Compensation);
        }

        /// <summary>
        /// An XL protocol: a packed binary header whose identification starts with "XL" and
        /// eight NULs, then section descriptors each followed by their entries.
        /// </summary>
        internal static byte[] MakeXl(int sectionOffset)
        {
            // The array starts zeroed, so the eight bytes after "XL" are NULs without being
            // written. file_length says 100000, far more than the bytes that follow.
            var header = new byte[222];
            Encoding.ASCII.GetBytes("XL").CopyTo(header, 0);
            BitConverter.GetBytes(100000).CopyTo(header, 202); // file_length
            BitConverter.GetBytes((short)1).CopyTo(header, 208); // number_of_sections
            // The descriptor holds the name at byte 2, the section type at 34, the entry count at
            // 36, the entry size of 98 at 38 and the offset at 42. With offset 0 the entry right
            // after the descriptor is read; with 8 the reader throws.
            var section = new byte[54];
            Encoding.ASCII.GetBytes("Linear regions").CopyTo(section, 2);
            BitConverter.GetBytes((short)17).CopyTo(section, 34); // LinearRegionSection
            BitConverter.GetBytes((short)1).CopyTo(section, 36);
            BitConverter.GetBytes(98).CopyTo(section, 38);
            BitConverter.GetBytes(sectionOffset).CopyTo(section, 42);
            // The name sits at byte 4 and the signal at 42. Bounds 100 and 500 and height 20 sit
            // at 44, 46 and 48, and no upper bound is moved up by one, unlike the CXP case.
            var region = new byte[98];
            Encoding.ASCII.GetBytes("B").CopyTo(region, 4);
            BitConverter.GetBytes((short)1).CopyTo(region, 36); // id
            BitConverter.GetBytes(1u).CopyTo(region, 38); // index
            BitConverter.GetBytes((short)8).CopyTo(region, 42); // signal 8: the second parameter
            BitConverter.GetBytes((short)100).CopyTo(region, 44);
            BitConverter.GetBytes((short)500).CopyTo(region, 46);
            BitConverter.GetBytes((short)20).CopyTo(region, 48);
            BitConverter.GetBytes((short)-1).CopyTo(region, 52); // drawn on no plot
            return header.Concat(section).Concat(region).ToArray();
        }

        [Fact]
        public void ReadsAnXlProtocolWithItsDefaultParametersAndRegions()
        {
            var reader = Open(MakeXl(0));

            Assert.Equal(HardwarePlatform.XL, reader.TargetHardware);
            // The file holds no parameters, so the seven default XL parameters are expected.
            Assert.Equal(new[] { "FS", "SS", "Aux", "FL1", "FL2", "FL3", "FL4" }, reader.Parameters.Select(p => p.Name));
            var region = reader.Regions.Single();
            Assert.Equal("B", region.Name);
            Assert.Equal(RegionType.Interval, region.RegionType);
            Assert.Equal(1, region.XParameter);
            Assert.Equal(new[] { 100.0, 500.0 }, region.Points.Select(p => p.X));
            Assert.Equal(new[] { 20.0, 20.0 }, region.Points.Select(p => p.Y));
            Assert.Null(reader.Compensation);
        }

        [Fact]
        public void AnXlGateOnAnExcludedRegionLeavesThatRegionOut()
        {
            var file = MakeXl(0);
            // The header now announces two sections; the second descriptor and its entry are
            // appended below.
            BitConverter.GetBytes((short)2).CopyTo(file, 208); // number_of_sections
            // 222 + 54 + 42 = 318 is the signal field of the region entry.
            BitConverter.GetBytes((short)4).CopyTo(file, 222 + 54 + 42); // signal 4: the region is excluded
            var section = new byte[54];
            BitConverter.GetBytes((short)16).CopyTo(section, 34); // ColorEquationSection
            BitConverter.GetBytes((short)1).CopyTo(section, 36);
            // The descriptor's offset field is left 0, so its 8-byte entry is the one appended
            // after it.
            BitConverter.GetBytes(8).CopyTo(section, 38);
            // The first colour is gated on region index 1, the excluded region.
            var equation = BitConverter.GetBytes(1u).Concat(BitConverter.GetBytes(1u));
            // The layout is header, region descriptor, region entry, equation descriptor, equation
            // entry.
            var reader = Open(file.Concat(section).Concat(equation).ToArray());

            // The excluded region is dropped, but the gate that refers to it still loads.
            Assert.Empty(reader.Regions);
            Assert.Single(reader.Gates);
        }

        [Fact]
        public void RefusesStreamsOfNeitherFormatAndMalformedProtocols()
        {
            Assert.Throws<ArgumentNullException>(() => ProtocolReader.OpenStream(null));
            Assert.Throws<InvalidDataException>(() => Open(Encoding.ASCII.GetBytes("not a protocol at all")));
            // Starts like an INI file, but has no build information.
            Assert.Throws<InvalidDataException>(() => Open(Encoding.ASCII.GetBytes("[Other]\r\nKey=Value\r\n")));
            var ex = Assert.Throws<KaluzaException>(() => Open(Encoding.ASCII.GetBytes(MakeCxp("Gallios", 2, new int[256]))));
            Assert.Equal(FcsMessages.UnexpectedValueCode, ex.Messages.Single().ErrorCode);
            Assert.Throws<InvalidDataException>(() => Open(MakeXl(8)));
            // 300 bytes cut the region entry, which would end at byte 374.
            Assert.Throws<InvalidDataException>(() => Open(MakeXl(0).Take(300).ToArray()));
        }
    }
}
