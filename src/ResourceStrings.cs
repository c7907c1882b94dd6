/*
 * Resolves integer ids to strings held in an embedded manifest resource of the executing assembly.
 * GetString answers from a concurrent cache and otherwise calls Decode. Under a lock on that
 * cache, Decode opens the resource when no reader is held, derives a key, seeks to an id-derived
 * offset, and reads an entry header and payload. It then unscrambles the payload, optionally
 * decompresses it, and turns the bytes into text. Entries can redirect to another id, and the
 * reader and key material are dropped once the cache reaches a fixed size.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using Ellavan.Auditing.Services;

internal static class ResourceStrings
{
	/// <summary>
	/// Set by the static constructor from the immediate caller; Decode refuses real lookups unless
	/// VerifiedCaller is present.
	/// </summary>
	[Flags]
	private enum ResourceFlags
	{
		UnknownCaller = 1,
		ReflectionCaller = 4,
		VerifiedCaller = 16
	}

	/// <summary>
	/// Minimal little-endian reader over the resource stream: ReadInt16 turns the bytes 0x34, 0x12
	/// into 0x1234.
	/// </summary>
	private sealed class ResourceReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceReader(Stream stream)
		{
			this.stream = stream;
			this.buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return this.stream;
		}

		public short ReadInt16()
		{
			this.FillBuffer(2);
			return (short)((int)this.buffer[0] | (int)this.buffer[1] << 8);
		}

		public int ReadInt32()
		{
			this.FillBuffer(4);
			return (int)this.buffer[0] | (int)this.buffer[1] << 8 | (int)this.buffer[2] << 16 | (int)this.buffer[3] << 24;
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// Reads exactly count bytes into the shared four-byte buffer, looping over partial reads
		/// and throwing EndOfStreamException if the stream ends first.
		/// </summary>
		private void FillBuffer(int count)
		{
			int offset = 0;
			int read = 0;
			if (count == 1)
			{
				read = this.stream.ReadByte();
				if (read == -1)
				{
					ResourceReader.ThrowEndOfStream();
				}
				this.buffer[0] = (byte)read;
				return;
			}
			do
			{
				read = this.stream.Read(this.buffer, offset, count - offset);
				if (read == 0)
				{
					ResourceReader.ThrowEndOfStream();
				}
				offset += read;
			}
			while (offset < count);
		}

		public void Close()
		{
			Stream current = this.stream;
			this.stream = null;
			if (current != null)
			{
				current.Close();
			}
			this.buffer = null;
		}

		/// <summary>
		/// Unlike FillBuffer, this tolerates a short stream and returns only the bytes actually
		/// read, copied into a smaller array.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int total = 0;
			do
			{
				int read = this.stream.Read(array, total, count);
				if (read == 0)
				{
					break;
				}
				total += read;
				count -= read;
			}
			while (count > 0);
			if (total != array.Length)
			{
				byte[] trimmed = new byte[total];
				Buffer.BlockCopy(array, 0, trimmed, 0, total);
				array = trimmed;
			}
			return array;
		}
	}

	private static byte[] publicKeyToken;

	private static byte[] sharedKey;

	/// <summary>
	/// Decode XORs constants into this during setup and compares the result with fixed values
	/// later; the value 43962 makes every lookup return a placeholder.
	/// </summary>
	private static int state;

	private static int keyOffset;

	private static ConcurrentDictionary<int, string> cache;

	private static int masterKey;

	private static ResourceFlags flags;

	/// <summary>
	/// Per-entry key length used when the resource has no shared key; -1 means each entry stores
	/// its own masked length.
	/// </summary>
	private static short keyLength;

	private static ResourceReader reader;

	/// <summary>
	/// Inspects the frame that triggered type initialization. A frame declared on
	/// RuntimeMethodHandle marks a reflection caller. A frame with no declaring type counts as
	/// verified only if IsCalledFromFramework agrees, and any other frame is verified. The branch
	/// taken also alters the seed added to keyOffset.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStrings()
	{
		cache = new ConcurrentDictionary<int, string>();
		int skipFrames = 2;
		StackTrace trace = new StackTrace(skipFrames, false);
		skipFrames -= 2;
		StackFrame frame = trace.GetFrame(skipFrames);
		int frameIndex = skipFrames;
		if (frame == null)
		{
			trace = new StackTrace();
			frameIndex = 1;
			frame = trace.GetFrame(frameIndex);
		}
		int seed = -919439207;
		MethodBase method = (frame != null) ? frame.GetMethod() : null;
		if (frame != null)
		{
			seed ^= 314179584;
		}
		Type declaringType = (method != null) ? method.DeclaringType : null;
		if (declaringType == typeof(RuntimeMethodHandle))
		{
			seed ^= 807;
			flags = ResourceFlags.ReflectionCaller | flags;
		}
		else if (declaringType == null)
		{
			if (IsCalledFromFramework(trace, frameIndex))
			{
				seed ^= 24036;
				flags |= ResourceFlags.VerifiedCaller;
			}
			else
			{
				seed ^= 37046;
				flags = ResourceFlags.UnknownCaller | flags;
			}
		}
		else
		{
			seed ^= 24036;
			flags |= ResourceFlags.VerifiedCaller;
		}
		keyOffset = seed + keyOffset;
	}

	/// <summary>
	/// Cache hits skip the lock entirely; misses go through Decode, which caches its result unless
	/// the entry forbids it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		string text;
		if (cache.TryGetValue(id, out text))
		{
			return text;
		}
		return Decode(id, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decode(int id, bool cacheResult)
	{
		string text = null;
		int key;
		int header = 0;
		int length = 0;
		int currentState = 0;
		int expectedState = 0;
		int checkState = 0;
		byte[] data = null;
		byte[] entryKey = null;
		byte[] token = null;
		bool redirected = false;
		ConcurrentDictionary<int, string> syncRoot = cache;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(syncRoot, ref lockTaken);
			// Runs on the first call, or on the first call after the reader was released, and
			// derives masterKey; later calls reuse masterKey.
			if (reader == null)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				Assembly callingAssembly = Assembly.GetCallingAssembly();
				state |= 1610370;
				// Each int supplies two characters of the resource name, its low and high 16 bits,
				// appended in the order shown.
				StringBuilder nameBuilder = new StringBuilder();
				int part = 537337865;
				nameBuilder.Append((char)part).Append((char)(part >> 16));
				part = 537600002;
				nameBuilder.Append((char)part).Append((char)(part >> 16));
				part = 537337858;
				nameBuilder.Append((char)(part >> 16)).Append((char)part);
				part = 537075714;
				nameBuilder.Append((char)part).Append((char)(part >> 16));
				part = 537600008;
				nameBuilder.Append((char)(part >> 16)).Append((char)part);
				part = 537206785;
				nameBuilder.Append((char)part).Append((char)(part >> 16));
				part = 537600005;
				nameBuilder.Append((char)(part >> 16)).Append((char)part);
				Stream resourceStream = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());
				int skipFrames = 2;
				StackTrace trace = new StackTrace(skipFrames, false);
				state ^= 6470;
				skipFrames -= 2;
				StackFrame frame = trace.GetFrame(skipFrames);
				int frameIndex = skipFrames;
				if (frame == null)
				{
					trace = new StackTrace();
					frameIndex = 1;
					frame = trace.GetFrame(frameIndex);
				}
				MethodBase method = (frame != null) ? frame.GetMethod() : null;
				state ^= 128;
				Type declaringType = (method != null) ? method.DeclaringType : null;
				if (frame == null)
				{
					state ^= 219315;
				}
				bool suspicious = declaringType == typeof(RuntimeMethodHandle);
				state ^= 160;
				if (!suspicious)
				{
					suspicious = declaringType == null;
					if (suspicious)
					{
						if (IsCalledFromFramework(trace, frameIndex))
						{
							suspicious = false;
						}
						else
						{
							state ^= 219283;
						}
					}
				}
				if (suspicious)
				{
					state ^= 32;
				}
				state ^= 6503;
				reader = new ResourceReader(resourceStream);
				// The resource begins with a masked length. A nonzero length means one shared key
				// of that many bytes follows; zero means a masked per-entry key length follows
				// instead.
				short sharedKeyLength = (short)(reader.ReadInt16() ^ 17661);
				if (sharedKeyLength == 0)
				{
					keyLength = (short)(reader.ReadInt16() ^ 14897);
				}
				else
				{
					sharedKey = reader.ReadBytes(sharedKeyLength);
				}
				AssemblyName assemblyName = GetAssemblyName(executingAssembly);
				publicKeyToken = GetPublicKeyToken(assemblyName);
				key = keyOffset;
				keyOffset = 0;
				key ^= 543819706;
				long assemblyKey = AssemblyKeyProvider.ComputeKey();
				key ^= (int)(uint)assemblyKey;
				key ^= 324058299;
				key ^= 418769692;
				int mixed = -1204787140 ^ key;
				int step = 117;
				Iterators.TransformingIterator iterator = new Iterators.TransformingIterator(-2);
				iterator.Seed = mixed;
				IEnumerator<int> values = iterator.GetEnumerator();
				try
				{
					while (values.MoveNext())
					{
						int value = values.Current;
						mixed ^= value - step;
						step -= mixed + 3 >> 8;
					}
				}
				finally
				{
					if (values != null)
					{
						values.Dispose();
					}
				}
				// The iterator's values are folded into mixed, which is then scaled and reduced
				// modulo 27741677 before being added to key.
				int scrambled = mixed * 5293 % 27741677;
				key ^= -2106871163;
				key += scrambled;
				masterKey = key;
				state = (state & 268435314) ^ 6788;
				// Without VerifiedCaller, state is forced to the placeholder value, so this call
				// and every later one return "X0X" without reading an entry.
				if ((flags & ResourceFlags.VerifiedCaller) == 0)
				{
					state = 43962;
				}
			}
			else
			{
				key = masterKey;
			}
			if (state == 43962)
			{
				// This return comes before caching, so on this path nothing is cached and the
				// reader is never released.
				return new string(new char[]
				{
					'X',
					'0',
					'X'
				});
			}
			// The stream position is the id XOR-ed with key and two constants, so an id only
			// locates its entry with the key derived above.
			int entryOffset = id ^ 596370314 ^ key;
			entryOffset ^= 831285595;
			reader.GetStream().Position = (long)entryOffset;
			if (sharedKey != null)
			{
				entryKey = sharedKey;
			}
			else
			{
				short entryKeyLength;
				if (keyLength == -1)
				{
					entryKeyLength = (short)(reader.ReadInt16() ^ 32560 ^ entryOffset);
				}
				else
				{
					entryKeyLength = keyLength;
				}
				if (entryKeyLength == 0)
				{
					entryKey = null;
				}
				else
				{
					entryKey = reader.ReadBytes(entryKeyLength);
					for (int i = 0; i != entryKey.Length; i++)
					{
						// Each stored key byte is unmasked with one byte of masterKey, cycling
						// from the least significant byte; index 5 uses bits 8 to 15.
						entryKey[i] ^= (byte)(masterKey >> ((i & 3) << 3));
					}
				}
			}
			header = reader.ReadInt32() ^ entryOffset ^ 1073976772 ^ key;
			// A header of -2 marks a redirect. The next four bytes, taken in a shuffled order and
			// masked with the key, give another id, which is resolved after the lock is released.
			if (header == -2)
			{
				byte[] target = reader.ReadBytes(4);
				id = 1073976772 ^ key;
				id = ((int)target[2] | (int)target[3] << 16 | (int)target[0] << 8 | (int)target[1] << 24) ^ -id;
				redirected = true;
			}
			else
			{
				expectedState = 1607814;
				currentState = state;
				checkState = currentState - 12;
				// The low 28 bits hold the payload length; the top three bits are flags read after
				// the lock.
				length = header & 268435455;
				data = reader.ReadBytes(length);
				token = publicKeyToken;
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(syncRoot);
			}
		}
		// A redirect recurses with the target id, so the result is cached under the target rather
		// than under the requested id.
		if (redirected)
		{
			if (cache.TryGetValue(id, out text))
			{
				return text;
			}
			return Decode(id, cacheResult);
		}
		// Bit 30 selects one byte per character, bit 31 marks compressed data, and bit 29 keeps
		// the result out of the cache.
		bool isAscii = (header & 1073741824) != 0;
		bool isCompressed = (header & int.MinValue) != 0;
		bool skipCache = (header & 536870912) != 0;
		byte keyByte = entryKey[1];
		int dataLength = data.Length;
		// Each byte is XOR-ed with a key byte, the previous scrambled byte plus 3, and a noise
		// byte. One generator step supplies noise for two bytes, low byte first, and previous
		// keeps the still-scrambled byte.
		byte previous = (byte)((dataLength + 11) ^ (keyByte + 7));
		uint generator = (entryKey[0] | (uint)entryKey[2] << 8) + ((uint)previous << 3);
		ushort noise = 0;
		for (int i = 0; i < dataLength; i++)
		{
			if ((i & 1) == 0)
			{
				generator = generator * 214013 + 2531011;
				noise = (ushort)(generator >> 16);
			}
			byte noiseByte = (byte)noise;
			noise >>= 8;
			byte current = data[i];
			data[i] = (byte)(current ^ keyByte ^ (previous + 3) ^ noiseByte);
			previous = current;
		}
		// A second pass XORs in the public key token, each token byte rotated left by three bits
		// and reused every eight positions. The pass runs when a token exists and the state
		// matches, or when neither holds.
		if ((token != null) == (currentState == expectedState))
		{
			for (int j = 0; j < length; j++)
			{
				byte tokenByte = token[j & 7];
				tokenByte = (byte)((int)tokenByte << 3 | (int)tokenByte >> 5);
				data[j] = (byte)((int)data[j] ^ (int)tokenByte);
			}
		}
		int textLength;
		byte[] plain;
		if (!isCompressed)
		{
			textLength = length;
			plain = data;
		}
		else
		{
			// A compressed payload starts with its expanded length in four shuffled bytes;
			// decompression begins after them.
			textLength = (int)data[2] | (int)data[0] << 16 | (int)data[3] << 8 | (int)data[1] << 24;
			plain = new byte[textLength];
			Decompress(data, 4, plain);
		}
		if (isAscii && checkState == expectedState - 12)
		{
			char[] chars = new char[textLength];
			for (int k = 0; k < textLength; k++)
			{
				chars[k] = (char)plain[k];
			}
			text = new string(chars);
		}
		else
		{
			text = Encoding.Unicode.GetString(plain, 0, plain.Length);
		}
		// The same adjustment is applied to checkState and to its expected value. If state
		// differed from expectedState, the text is replaced by a hex number.
		checkState += (127 + (checkState & 3)) << 5;
		if (checkState != expectedState - 12 + ((127 + ((expectedState - 12) & 3)) << 5))
		{
			int fallback = (id + length) ^ 936568 ^ (checkState & 1293);
			text = fallback.ToString("X");
		}
		// Cached strings are interned. When this insert brings the cache to exactly 579 entries,
		// the reader and key material are released, and a later miss reopens the resource and
		// derives the key again.
		if (!skipCache & cacheResult)
		{
			text = string.Intern(text);
			cache[id] = text;
			if (cache.Count == 579)
			{
				bool released = false;
				ConcurrentDictionary<int, string> releaseRoot = cache;
				try
				{
					Monitor.Enter(releaseRoot, ref released);
					reader.Close();
					reader = null;
					sharedKey = null;
					publicKeyToken = null;
				}
				finally
				{
					if (released)
					{
						Monitor.Exit(releaseRoot);
					}
				}
			}
		}
		return text;
	}

	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		AssemblyName result;
		try
		{
			result = assembly.GetName();
		}
		catch
		{
			result = new AssemblyName(assembly.FullName);
		}
		return result;
	}

	/// <summary>
	/// Maps an empty token to null, so an assembly without a strong name is treated like one with
	/// no token.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] token = assemblyName.GetPublicKeyToken();
		if (token != null && token.Length == 0)
		{
			token = null;
		}
		return token;
	}

	/// <summary>
	/// Returns true when the frame after index comes from an assembly whose eight-byte public key
	/// token starts with 183 and ends with 137, or when any later frame belongs to this class's own
	/// assembly.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsCalledFromFramework(StackTrace trace, int index)
	{
		index = index + 1;
		StackFrame frame = trace.GetFrame(index);
		Assembly assembly = (frame != null) ? frame.GetMethod()?.DeclaringType?.Assembly : null;
		if (assembly != null)
		{
			AssemblyName assemblyName = GetAssemblyName(assembly);
			byte[] token = GetPublicKeyToken(assemblyName);
			if (token != null && token.Length == 8 && token[0] == 183 && token[7] == 137)
			{
				return true;
			}
		}
		while (true)
		{
			frame = trace.GetFrame(index = index + 1);
			if (frame == null)
			{
				break;
			}
			assembly = frame.GetMethod()?.DeclaringType?.Assembly;
			if (assembly != null && assembly == typeof(ResourceStrings).Assembly)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads a control byte before every eight items. A set bit means two bytes holding a length in
	/// the top six bits plus 3 and a distance in the low ten bits; for 0x04 0x05 that copies 4
	/// bytes from 5 back. A clear bit means one literal byte, and byte-by-byte copying lets a copy
	/// overlap its own output. A distance reaching before the start stops decoding and leaves the
	/// rest zero.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int written = 0;
		int count = 0;
		int controlBits = 0;
		int bit = 128;
		int targetLength = target.Length;
		while (written < targetLength)
		{
			bit <<= 1;
			if (bit == 256)
			{
				bit = 1;
				controlBits = (int)source[offset++];
			}
			if ((controlBits & bit) != 0)
			{
				count = (int)(source[offset] >> 2) + 3;
				int distance = ((int)(source[offset] << 8 | source[offset + 1]) & 1023);
				offset += 2;
				int from = written - distance;
				if (from < 0)
				{
					return;
				}
				while ((count -= 1) >= 0 && written < targetLength)
				{
					target[written++] = target[from++];
				}
			}
			else
			{
				target[written++] = source[offset++];
			}
		}
	}
}

/// <summary>
/// Returns an empty list instead of calling the base listing when the directory does not exist.
/// </summary>
public sealed class SafeFileRepositoryManager : DateTimeFileRepositoryManager
{
	public SafeFileRepositoryManager(string directory) : base(directory)
	{
	}

	public override IList<string> GetFiles()
	{
		if (!System.IO.Directory.Exists(base.Directory))
		{
			return new List<string>();
		}
		return base.GetFiles();
	}
}

/// <summary>
/// Each enumeration opens a fresh read-only stream and lazily deserializes objects written back to
/// back until the position reaches the end. The stream closes when enumeration finishes or the
/// enumerator is disposed.
/// </summary>
internal sealed class BinaryFileSequence<T> : IEnumerable<T>, IEnumerable
{
	private string filePath;

	public BinaryFileSequence(string filePath)
	{
		this.filePath = filePath;
	}

	public IEnumerator<T> GetEnumerator()
	{
		using (FileStream stream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			BinaryFormatter formatter = new BinaryFormatter();
			while (stream.Position < stream.Length)
			{
				yield return (T)((object)formatter.Deserialize(stream));
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}
}
