// Stand-in for FastRsync (FastRsyncNet), which no registry serves. It applies deltas in the format
// that ../../../shared/DESIGN.md describes: "DLT1", int32 n, n bytes of the output's SHA-256, then
// copy (1: int64 offset, int64 length) and data (2: int64 length, bytes) commands to the end.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FastRsync.Diagnostics;

namespace FastRsync.Diagnostics
{
    public enum ProgressOperationType
    {
        ApplyingDelta
    }

    public class ProgressReport
    {
        public ProgressOperationType Operation { get; set; }
        public long CurrentPosition { get; set; }
        public long Total { get; set; }
    }
}

namespace FastRsync.Delta
{
    public class BinaryDeltaReader
    {
        internal readonly BinaryReader Reader;
        private readonly IProgress<ProgressReport> progress;

        public BinaryDeltaReader(Stream stream, IProgress<ProgressReport> progress, int readBufferSize)
        {
            Reader = new BinaryReader(new BufferedStream(stream, readBufferSize));
            this.progress = progress;
        }

        internal void Report()
        {
            progress?.Report(new ProgressReport
            {
                Operation = ProgressOperationType.ApplyingDelta,
                CurrentPosition = Reader.BaseStream.Position,
                Total = Reader.BaseStream.Length
            });
        }
    }

    public class DeltaApplier
    {
        private readonly int bufferSize;

        public bool SkipHashCheck { get; set; }

        public DeltaApplier(int readBufferSize)
        {
            bufferSize = readBufferSize;
        }

        /// <summary>
        /// Writes the output that the delta describes and, unless SkipHashCheck, throws
        /// InvalidDataException when its SHA-256 differs from the delta's header.
        /// </summary>
        public void Apply(Stream basisFileStream, BinaryDeltaReader delta, Stream outputStream)
        {
            BinaryReader reader = delta.Reader;
            // Only the "DLT1" layout is read here, so a delta written by the real FastRsync, which
            // has its own header and command layout, is rejected as not a delta.
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "DLT1")
            {
                throw new InvalidDataException("Not a delta");
            }

            byte[] expectedHash = reader.ReadBytes(reader.ReadInt32());
            byte[] buffer = new byte[Math.Min(bufferSize, 1 << 20)];

            using (SHA256 sha = SHA256.Create())
            {
                int command;
                while ((command = reader.BaseStream.ReadByte()) != -1)
                {
                    long length;
                    Stream source;
                    if (command == 1)
                    {
                        basisFileStream.Seek(reader.ReadInt64(), SeekOrigin.Begin);
                        length = reader.ReadInt64();
                        source = basisFileStream;
                    }
                    else if (command == 2)
                    {
                        length = reader.ReadInt64();
                        source = reader.BaseStream;
                    }
                    else
                    {
                        throw new InvalidDataException("Unknown delta command " + command);
                    }

                    while (length > 0)
                    {
                        int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                        if (read <= 0)
                        {
                            throw new EndOfStreamException("Delta reads past the end of its source");
                        }

                        outputStream.Write(buffer, 0, read);
                        sha.TransformBlock(buffer, 0, read, null, 0);
                        length -= read;
                    }

                    delta.Report();
                }

                sha.TransformFinalBlock(new byte[0], 0, 0);
                outputStream.Flush();

                if (!SkipHashCheck && !((IStructuralEquatable)sha.Hash).Equals(expectedHash, StructuralComparisons.StructuralEqualityComparer))
                {
                    throw new InvalidDataException("Verification of the patched file failed");
                }
            }
        }
    }
}
