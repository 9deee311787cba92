// Stand-in (see Program.cs): the build storage. At start it reads one folder per build (named by
// its four-number version) and makes every blob that ../../../shared/DESIGN.md lists for the
// latest build L: manifest.txt with the full pack and a delta pack from each earlier build,
// manifest2.txt with each file's source and deltas, and the newfiles pack. Each blob is gzip'd and
// cut into chunks, as the launcher fetches them.
using System;
using System.Collections.Generic;
using System.Data.HashFunction.xxHash;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace StandInServer
{
    public class BuildStore
    {
        private readonly int chunkSize;

        /// <summary>
        /// Blob name under the builds address -> its bytes.
        /// </summary>
        public Dictionary<string, byte[]> Blobs { get; } = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        public string Latest { get; }

        public BuildStore(string buildsDir, int chunkSize)
        {
            this.chunkSize = chunkSize;

            // Build version -> (path with '/' -> content), oldest first; paths in ordinal order.
            var builds = Directory.GetDirectories(buildsDir)
                .Select(Path.GetFileName)
                .Where(name => Version.TryParse(name, out Version v) && v.Revision >= 0)
                .OrderBy(Version.Parse)
                .Select(name => new KeyValuePair<string, SortedDictionary<string, byte[]>>(name, ReadBuild(Path.Combine(buildsDir, name))))
                .ToList();
            if (builds.Count == 0)
            {
                throw new ArgumentException("No build folders (named a.b.c.d) in " + buildsDir);
            }

            Latest = builds.Last().Key;
            SortedDictionary<string, byte[]> latestFiles = builds.Last().Value;

            // manifest.txt: the full pack of L, and a delta pack from each earlier build's full pack.
            byte[] latestPack = FullPack(latestFiles);
            var packs = new Dictionary<string, object> { [Latest] = AddPack(Latest + "/" + Latest + ".bin", latestPack) };
            foreach (var build in builds.Take(builds.Count - 1))
            {
                packs[build.Key] = AddPack(Latest + "/" + build.Key + ".bin", Delta(FullPack(build.Value), latestPack));
            }

            AddText(Latest + "/manifest.txt", new { TotalGameSize = latestFiles.Values.Sum(o => (long)o.Length), Packs = packs });

            // manifest2.txt: per file a source from the first build that has it, then a delta for
            // each later build in which it changed.
            var files = new List<object>();
            foreach (var file in latestFiles)
            {
                var history = new List<object>();
                byte[] previous = null;
                foreach (var build in builds.Where(b => b.Value.ContainsKey(file.Key)))
                {
                    byte[] content = build.Value[file.Key];
                    if (previous == null || !previous.SequenceEqual(content))
                    {
                        string versionPath = build.Key + (previous == null ? "/files/" : "/deltas/") + file.Key;
                        history.Add(AddEntry(versionPath, previous == null ? content : Delta(previous, content), content));
                    }

                    previous = content;
                }

                files.Add(new { FilePath = file.Key, Hash = Hash(file.Value), FileLength = file.Value.LongLength, History = history });
            }

            AddText(Latest + "/manifest2.txt", new { BuildNumber = Latest, Files = files });

            // newfiles: the files of L that the build before it lacks, one pack chunk each.
            var previousFiles = builds.Count > 1 ? builds[builds.Count - 2].Value : new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            var newFiles = latestFiles.Where(o => !previousFiles.ContainsKey(o.Key)).ToList();
            var manifest = new StringBuilder().Append(newFiles.Count).Append('\n');
            for (int i = 0; i < newFiles.Count; i++)
            {
                var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream))
                {
                    if (i == 0)
                    {
                        writer.Write(newFiles.Count);
                    }

                    writer.Write(Encoding.UTF8.GetByteCount(newFiles[i].Key));
                    writer.Write(newFiles[i].Key);
                    writer.Write(newFiles[i].Value.LongLength);
                    writer.Write(Hash(newFiles[i].Value));
                    writer.Write(newFiles[i].Value);
                }

                byte[] chunk = Gzip(stream.ToArray());
                Blobs[Latest + "/newfiles.pack." + i] = chunk;
                manifest.Append(newFiles[i].Key).Append('\n').Append(newFiles[i].Value.Length).Append('\n').Append(Hash(chunk)).Append('\n');
            }

            Blobs[Latest + "/newfiles.manifest"] = Encoding.UTF8.GetBytes(manifest.ToString());
        }

        private static SortedDictionary<string, byte[]> ReadBuild(string folder)
        {
            var files = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                files[file.Substring(folder.Length + 1).Replace('\\', '/')] = File.ReadAllBytes(file);
            }

            return files;
        }

        /// <summary>
        /// int32 count; per file a BinaryWriter string path, int64 size, uint32 hash, the bytes.
        /// </summary>
        private static byte[] FullPack(SortedDictionary<string, byte[]> files)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(files.Count);
                foreach (var file in files)
                {
                    writer.Write(file.Key);
                    writer.Write(file.Value.LongLength);
                    writer.Write(Hash(file.Value));
                    writer.Write(file.Value);
                }
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Stores gzip(pack) as chunks name.0, name.1, ... and describes it for manifest.txt.
        /// </summary>
        private object AddPack(string name, byte[] pack)
        {
            byte[] compressed = Gzip(pack);
            var chunks = new List<object>();
            foreach (byte[] chunk in Cut(compressed))
            {
                Blobs[name + "." + chunks.Count] = chunk;
                chunks.Add(new { Hash = Hash(chunk), ChunkSize = chunk.LongLength });
            }

            return new { UncompressedPackSize = pack.LongLength, CompressedPackSize = compressed.LongLength, Chunks = chunks };
        }

        /// <summary>
        /// Cuts a history entry into pieces, each gzip'd alone at versionPath.x, and describes it
        /// for manifest2.txt; Hash and FileLength are the file's after the entry.
        /// </summary>
        private object AddEntry(string versionPath, byte[] entry, byte[] result)
        {
            var segments = new List<long>();
            var hashes = new List<long>();
            foreach (byte[] piece in Cut(entry))
            {
                byte[] compressed = Gzip(piece);
                Blobs[versionPath + "." + segments.Count] = compressed;
                segments.Add(piece.LongLength);
                hashes.Add(Hash(compressed));
            }

            return new { VersionPath = versionPath, FileLength = result.LongLength, Hash = Hash(result), Segments = segments, Hashes = hashes };
        }

        private void AddText(string name, object value)
        {
            Blobs[name] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        private IEnumerable<byte[]> Cut(byte[] data)
        {
            int offset = 0;
            do
            {
                int length = Math.Min(chunkSize, data.Length - offset);
                yield return data.Skip(offset).Take(length).ToArray();
                offset += length;
            }
            while (offset < data.Length);
        }

        private static byte[] Gzip(byte[] data)
        {
            var stream = new MemoryStream();
            using (var gzip = new GZipStream(stream, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }

            return stream.ToArray();
        }

        /// <summary>
        /// xxHash32, its first four bytes read little-endian.
        /// </summary>
        private static uint Hash(byte[] data)
        {
            return BitConverter.ToUInt32(xxHashFactory.Instance.Create().ComputeHash(data).Hash, 0);
        }

        /// <summary>
        /// "DLT1", the SHA-256 of target, then copy commands for the runs of at least Block bytes
        /// that basis holds (found by block-aligned pieces of basis) and data commands for the rest.
        /// </summary>
        public static byte[] Delta(byte[] basis, byte[] target)
        {
            const int Block = 16;
            var blocks = new Dictionary<string, int>();
            for (int offset = 0; offset + Block <= basis.Length; offset += Block)
            {
                string key = Convert.ToBase64String(basis, offset, Block);
                if (!blocks.ContainsKey(key))
                {
                    blocks[key] = offset;
                }
            }

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            using (var sha = SHA256.Create())
            {
                writer.Write(Encoding.ASCII.GetBytes("DLT1"));
                writer.Write(32);
                writer.Write(sha.ComputeHash(target));

                int position = 0, literalStart = 0;
                while (position < target.Length)
                {
                    if (position + Block <= target.Length && blocks.TryGetValue(Convert.ToBase64String(target, position, Block), out int source))
                    {
                        int length = Block;
                        while (source + length < basis.Length && position + length < target.Length && basis[source + length] == target[position + length])
                        {
                            length++;
                        }

                        WriteData(writer, target, literalStart, position - literalStart);
                        writer.Write((byte)1);
                        writer.Write((long)source);
                        writer.Write((long)length);
                        position += length;
                        literalStart = position;
                    }
                    else
                    {
                        position++;
                    }
                }

                WriteData(writer, target, literalStart, target.Length - literalStart);
            }

            return stream.ToArray();
        }

        private static void WriteData(BinaryWriter writer, byte[] data, int offset, int length)
        {
            if (length > 0)
            {
                writer.Write((byte)2);
                writer.Write((long)length);
                writer.Write(data, offset, length);
            }
        }
    }
}
