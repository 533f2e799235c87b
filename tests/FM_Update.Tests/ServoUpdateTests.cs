/*
 * Each test builds a firmware image, writes it into a temporary folder and links two
 * pseudo-terminals with socat. It starts ServoDrive on one end, giving it a flash image path and
 * the test's arguments, then invokes FM_Update's entry point on the other end with the firmware
 * path. A run is judged by the returned exit code, the console text captured during the run and
 * the bytes the drive leaves in flash.bin. OldFile and NewFile build the two firmware layouts and
 * embed the encoded block from InfoBlock. Dispose kills the started processes and resets the
 * Appconfig statics that tests change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FM_Update.Common;
using Xunit;

namespace FM_Update.Tests
{
    /// <summary>
    /// Runs FM_Update's Main against the ServoDrive stand-in over a socat pty pair.
    /// </summary>
    public class ServoUpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder for the pty
        /// links, fw.bin and flash.bin.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("fmtest").FullName;
        /// <summary>
        /// Every process Start launches is kept here, so Dispose can kill it even when a test fails
        /// midway.
        /// </summary>
        readonly List<Process> _processes = new List<Process>();

        public void Dispose()
        {
            // Kill(true) also ends child processes. Exceptions, such as one from a process that
            // has already exited, are ignored so the Appconfig resets below still run.
            foreach (Process p in _processes) { try { p.Kill(true); } catch (Exception) { } }
            // These Appconfig values are static, so a test's changes (2 CPUs, log mode 1, a 2000
            // ms ack timeout) would otherwise carry into later tests.
            Appconfig.ServoCPUCount = 1;
            Appconfig.LogMode = 0;
            Appconfig.AckTimeOut = 30000;
        }

        Process Start(string file, string args, Func<bool> ready)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true });
            _processes.Add(p);
            // Polls ready every 50 ms, at most 200 times (about 10 s), and returns the process
            // whether or not ready ever became true, so a startup failure only shows up later as a
            // failed run.
            for (int i = 0; i < 200 && !ready(); i++) Thread.Sleep(50);
            return p;
        }

        /// <summary>Starts the drive with the given arguments, runs FM_Update on the file, returns its exit code and output.</summary>
        (int code, string output) Update(byte[] firmware, string driveArgs)
        {
            // fm and drive become symlinks to the two ends of the pty pair. flash.bin is not
            // created here, which lets TwoSections pre-fill it before the drive starts.
            string fm = Path.Combine(_dir, "ttyFM"), drive = Path.Combine(_dir, "ttyDrive"), file = Path.Combine(_dir, "fw.bin");
            File.WriteAllBytes(file, firmware);
            Start("socat", $"pty,raw,echo=0,link={fm} pty,raw,echo=0,link={drive}", () => File.Exists(fm) && File.Exists(drive));
            // The readiness check passes at once because the ReadLine below blocks until the drive
            // prints its first line.
            Process d = Start("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "ServoDrive.dll")} {drive} {Path.Combine(_dir, "flash.bin")} {driveArgs}", () => true);
            d.StandardOutput.ReadLine();
            // Console.Out is process-wide, so what FM_Update prints from the task below lands in
            // this StringWriter; the finally restores the console even when the wait assert
            // throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main is called through the assembly's entry point with the fm pty and the
                // firmware path, and its return value is the exit code. Running it on a task gives
                // the 60 s bound below.
                Task<int> main = Task.Run(() => (int)typeof(Appconfig).Assembly.EntryPoint.Invoke(null, new object[] { new[] { fm, file } }));
                Assert.True(main.Wait(60000), "FM_Update did not finish");
                return (main.Result, output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// Reads the drive's flash image again on every call and returns length bytes starting at
        /// addr.
        /// </summary>
        byte[] Flash(int addr, int length)
        {
            return File.ReadAllBytes(Path.Combine(_dir, "flash.bin")).Skip(addr).Take(length).ToArray();
        }

        /// <summary>The firmware information block, encoded as the file holds it.</summary>
        static byte[] InfoBlock(ushort type)
        {
            // Four 16-bit values, the type and then 2, 1 and 1, each written by BitConverter in
            // machine byte order.
            byte[] block = new byte[8];
            BitConverter.GetBytes(type).CopyTo(block, 0);
            BitConverter.GetBytes((ushort)2).CopyTo(block, 2);
            BitConverter.GetBytes((ushort)1).CopyTo(block, 4);
            BitConverter.GetBytes((ushort)1).CopyTo(block, 6);
            // Each byte is rotated left by three bits: 0x31 gives 0x88 | 0x01 = 0x89, and 0x02
            // gives 0x10.
            return block.Select(b => (byte)(b << 3 | b >> 5)).ToArray();
        }

        /// <summary>
        /// Seeded with the length, so two calls with the same length return the same bytes and
        /// every run gets repeatable data.
        /// </summary>
        static byte[] Random(int length)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Places the block so that, once flash is written from address shift, it sits at 0x7BFCC.
        /// Shift 0x2000 puts it at file offset 0x79FCC, over the eight cleared bytes. Shift 0x4000
        /// puts it at 0x77FCC and leaves those bytes zero.
        /// </summary>
        static byte[] OldFile(int shift)
        {
            byte[] file = Random(600 * 1024);
            Array.Clear(file, 0x7BFCC - 0x2000, 8);
            InfoBlock(0x31).CopyTo(file, 0x7BFCC - shift);
            return file;
        }

        /// <summary>
        /// New format: header, file information table, download section table, data, CRC. Each part
        /// is (type, cpu, code offset, memory address, length); a CPU part holds its information block at 0x100.
        /// </summary>
        static byte[] NewFile(uint version, params (uint type, uint cpu, uint offset, uint mem, uint len)[] parts)
        {
            // Header words: version, 0x31, 24 (the byte offset of the part count), the byte offset
            // of the section count, the header size (filled in below), 0, and the part count. With
            // two parts the section count is at 28 + 48 = 76.
            List<uint> words = new List<uint> { version, 0x31, 24, 28 + 24 * (uint)parts.Length, 0, 0, (uint)parts.Length };
            // Each part entry is six words: type, its index, 1, cpu, code offset and 0x100.
            for (int i = 0; i < parts.Length; i++)
                words.AddRange(new uint[] { parts[i].type, (uint)i, 1, parts[i].cpu, parts[i].offset, 0x100 });
            // The section table follows: its count, then per section the words 0, memory address
            // and length.
            words.Add((uint)parts.Length);
            foreach (var part in parts) words.AddRange(new uint[] { 0, part.mem, part.len });
            // Header size in bytes, which Data reads back from byte 16. One part gives 7 + 6 + 1 +
            // 3 = 17 words, so 68 bytes.
            words[4] = (uint)words.Count * 4;
            byte[] data = Random((int)parts.Sum(p => p.len));
            // The block lands at offset 0x100 of the combined data, so only a part whose code
            // starts at offset 0 contains it.
            InfoBlock(0x31).CopyTo(data, 0x100);
            byte[] file = words.SelectMany(BitConverter.GetBytes).Concat(data).Concat(new byte[2]).ToArray();
            // Fills the two appended zero bytes with the CRC16 of everything before them. Any
            // later edit must repeat this call, as TwoSections does.
            Utility.CRC16(file, file.Length - 2, out file[file.Length - 1], out file[file.Length - 2]);
            return file;
        }

        /// <summary>
        /// The data region starts at the header size stored at byte 16.
        /// </summary>
        static byte[] Data(byte[] newFile, int offset, int length)
        {
            return newFile.Skip((int)BitConverter.ToUInt32(newFile, 16) + offset).Take(length).ToArray();
        }

        [Fact]
        public void OldFormatFile_Boot4_WritesFlashInSmallPackets()
        {
            byte[] file = OldFile(0x2000);
            var run = Update(file, "0x31 2 7 3 4 1");
            Assert.Equal(0, run.code);
            // The first 512 KiB of the file, less the shift, must appear in flash from the shift
            // address on, and the 0x2000 bytes below it must stay 0xFF.
            Assert.Equal(file.Take(512 * 1024 - 0x2000), Flash(0x2000, 512 * 1024 - 0x2000));
            Assert.All(Flash(0, 0x2000), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void OldFormatFile_16KShift_Boot5()
        {
            byte[] file = OldFile(0x4000);
            var run = Update(file, "0x31 2 7 3 5 1");
            Assert.Equal(0, run.code);
            Assert.Equal(file.Take(512 * 1024 - 0x4000), Flash(0x4000, 512 * 1024 - 0x4000));
        }

        [Fact]
        public void NewFormatFile_CpuAndFpgaParts()
        {
            // Two parts: type 1 on cpu 1 with code at offset 0, and type 2 on cpu 0 with code at
            // offset 4096, each expected at its own section address.
            byte[] file = NewFile(1, (1, 1, 0, 0x10000, 4096), (2, 0, 4096, 0x20000, 2048));
            var run = Update(file, "0x31 2 7 3 5 1");
            Assert.Equal(0, run.code);
            Assert.Equal(Data(file, 0, 4096), Flash(0x10000, 4096));
            Assert.Equal(Data(file, 4096, 2048), Flash(0x20000, 2048));
        }

        [Fact]
        public void TwoSections_Boot4_BothErasedBeforeWriting()
        {
            byte[] file = NewFile(1, (1, 1, 0, 0x10000, 4096), (1, 1, 0, 0x30000, 2048));
            // Byte 24 is the low byte of the part count and byte 36 is the low byte of the first
            // entry's third word. The second entry's bytes stay in place, because the
            // section-count offset in the header still points past them.
            file[24] = 1;   // one part, holding both sections
            file[36] = 2;
            Utility.CRC16(file, file.Length - 2, out file[file.Length - 1], out file[file.Length - 2]);
            // A 1 MiB zero-filled flash image exists before the drive starts, so any area the run
            // does not write stays zero.
            File.WriteAllBytes(Path.Combine(_dir, "flash.bin"), new byte[1024 * 1024]);
            var run = Update(file, "0x31 2 7 3 4 1");
            Assert.Equal(0, run.code);
            Assert.Equal(Data(file, 0, 4096), Flash(0x10000, 4096));
            // Both sections are expected to hold data from offset 0, because section entries carry
            // no code offset of their own.
            Assert.Equal(Data(file, 0, 2048), Flash(0x30000, 2048));
        }

        [Fact]
        public void MultiAxisDrive_HandshakesAndChecksPerAxis()
        {
            // Matches the drive's last argument 2 in this test; Dispose sets the count back to 1.
            Appconfig.ServoCPUCount = 2;
            byte[] file = NewFile(1, (1, 1, 0, 0x10000, 2048));
            var run = Update(file, "0x31 2 7 3 5 2");
            Assert.Equal(0, run.code);
            Assert.Equal(Data(file, 0, 2048), Flash(0x10000, 2048));
        }

        [Fact]
        public void LogMode1_PrintsTraceAndProgressReaches100()
        {
            Appconfig.LogMode = 1;
            var run = Update(NewFile(1, (1, 1, 0, 0x10000, 1024)), "0x31 2 7 3 5 1");
            Assert.Equal(0, run.code);
            // The erase trace prints the address as 0x followed by eight hex digits.
            Assert.Contains(UpdateNotify.EraseAddr + "0x00010000", run.output);
            Assert.Contains("==>" + Environment.NewLine + "0x57", run.output);
            Assert.Contains("100%", run.output);
        }

        [Fact]
        public void UnsupportedFiles_AreRefused()
        {
            byte[] badCRC = NewFile(1, (1, 1, 0, 0x10000, 1024));
            // Byte 40 lies in the first part entry and the CRC is not recomputed, so only the
            // checksum is off.
            badCRC[40] ^= 1;
            // A file of 1 MiB + 1 bytes, the bad-CRC file and a version-2 file must each give exit
            // code 1 and print the UnSupportFmFileFormat name.
            foreach (byte[] file in new[] { Random(1024 * 1024 + 1), badCRC, NewFile(2, (1, 1, 0, 0x10000, 1024)) })
            {
                var run = Update(file, "0x31 2 7 3 5 1");
                Assert.Equal(1, run.code);
                Assert.Contains(nameof(UpdateErr.UnSupportFmFileFormat), run.output);
            }
        }

        /// <summary>
        /// The first case gives the drive 0x32 as its first argument while the file carries 0x31.
        /// The other cases add a seventh drive argument.
        /// </summary>
        [Theory]
        [InlineData("0x32 2 7 3 5 1", UpdateErr.DeviceNotMatch)]
        [InlineData("0x31 2 7 3 5 1 badcrc", UpdateErr.RequestDeviceInfoTimeout)]
        [InlineData("0x31 2 7 3 5 1 refusewrite", UpdateErr.WriteFlashFail)]
        [InlineData("0x31 2 7 3 5 1 silenterase", UpdateErr.EraseFlashTimeOut)]
        [InlineData("0x31 2 7 3 5 1 silentwrite", UpdateErr.WriteFlashFail)]
        public void DriveRefusals_EndTheRun(string driveArgs, UpdateErr expected)
        {
            // Shortens the ack wait so the silent cases time out in about 2 s; Dispose restores
            // 30000.
            Appconfig.AckTimeOut = 2000;
            var run = Update(NewFile(1, (1, 1, 0, 0x10000, 1024)), driveArgs);
            Assert.Equal(1, run.code);
            // The error's enum name must be the last line FM_Update prints.
            Assert.EndsWith(expected + Environment.NewLine, run.output);
        }
    }
}
