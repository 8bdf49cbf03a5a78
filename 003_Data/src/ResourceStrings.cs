/*
 * Resolves an integer id to a string kept in an embedded, encoded resource, and caches each
 * result. The static constructor and the first ResolveString call inspect the calling stack frame
 * and the assembly's public key token, and mix the results into the key that maps ids to resource
 * positions and decodes entries. Each entry is read by BinaryStreamReader. It is then unscrambled
 * and optionally decompressed, and it is turned into text either as one byte per char or as
 * UTF-16. StringCache holds the results. All static state is read and changed only while the
 * cache's monitor is held.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static partial class ResourceStrings
{
	/// <summary>
	/// Accumulates the caller and integrity checks; some values of it change how the lookup ends or
	/// return a fixed marker string.
	/// </summary>
	private static int state;

	private static byte[] publicKeyToken;

	private static StringCache cache;

	/// <summary>
	/// Resource key kept after the first load, so later lookups skip the stack and assembly checks.
	/// </summary>
	private static int streamKey;

	private static BinaryStreamReader reader;

	/// <summary>
	/// Records which kind of caller triggered the static constructor; ResolveString tests it while
	/// building the key.
	/// </summary>
	private static CallerFlags callerFlags;

	private static byte[] sharedKey;

	private static short keyLength;

	private static int callerSeed;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStrings()
	{
		int seed = -621181205;
		int offset = 79578843 - seed;
		cache = new StringCache(seed + 1321941560 - offset);
		int frameIndex = 1;
		// Skips one frame (this constructor), so frame 0 of the trace is the caller.
		StackTrace stackTrace = new StackTrace(frameIndex, false);
		frameIndex--;
		StackFrame frame = stackTrace.GetFrame(frameIndex);
		int hash = ~-(-~~-~-~(146368617 - seed + offset)) ^ ~-(-~~-~-~((seed ^ -839654174) - offset));
		MethodBase method = (frame == null) ? null : frame.GetMethod();
		if (frame != null)
		{
			hash ^= -~~-~-~-~(-393758430 + seed + offset);
		}
		Type declaringType = (method == null) ? null : method.DeclaringType;
		if (declaringType == typeof(RuntimeMethodHandle))
		{
			callerFlags = CallerFlags.MethodCall | callerFlags;
			hash ^= (79578050 - seed ^ offset) + frameIndex;
		}
		else if (declaringType == null)
		{
			hash ^= -~-~~-(-~~(seed + -79615888 + offset));
			callerFlags = CallerFlags.IsStaticMethod | callerFlags;
		}
		else if (declaringType.Assembly != typeof(ResourceStrings).Assembly)
		{
			hash ^= 803781060 - seed - offset;
			callerFlags = CallerFlags.IsExternalMethod | callerFlags;
		}
		else
		{
			callerFlags = CallerFlags.IsInternalMethod | callerFlags;
			hash ^= ~-~-~-(-~~-~(seed + -79587587 ^ offset)) - frameIndex;
		}
		callerSeed = hash + callerSeed;
	}

	/// <summary>
	/// Back-reference decoder: before each group of eight items, a control byte is read; a clear
	/// bit copies one literal byte, a set bit reads two bytes as a copy. Example: bytes 0x0C 0x05
	/// give count (12 &gt;&gt; 2) + 3 = 6 and distance 0x0C05 &amp; 1023 = 5, so six bytes are
	/// copied starting five back, and overlap repeats them. Decoding stops early when the distance
	/// reaches before the start of target.
	/// </summary>
	private static void Decompress(byte[] source, int position, byte[] target)
	{
		int written = 0;
		int control = 0;
		// Starting at 128 makes the first shift reach 256, so a control byte is read before the
		// first item.
		int bit = 128;
		int length = target.Length;
		while (written < length)
		{
			if ((bit <<= 1) == 256)
			{
				bit = 1;
				control = source[position++];
			}
			if ((control & bit) != 0)
			{
				int count = (source[position] >> 2) + 3;
				int distance = (source[position] << 8 | source[position + 1]) & 1023;
				position += 2;
				int from = written - distance;
				if (from < 0)
				{
					return;
				}
				while ((count -= 1) >= 0 && written < length)
				{
					target[written++] = target[from++];
				}
			}
			else
			{
				target[written++] = source[position++];
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string ResolveString(int id)
	{
		int baseKey = 1423966785;
		int mixKey = 224218306 + baseKey;
		string result;
		StringCache lockObject;
		Monitor.Enter(lockObject = cache);
		try
		{
			int charCode;
			int resourceKey;
			byte[] key;
			int flags;
			while (true)
			{
				string cached = cache.Find(id);
				if (cached != null)
				{
					return cached;
				}
				// Runs on the first miss: opens the embedded resource, reads the key header and
				// the public key token, and fixes streamKey for all later calls.
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					state |= -1221205050 - baseKey - mixKey;
					StringBuilder nameBuilder = new StringBuilder();
					charCode = 1759694525 + baseKey + mixKey;
					nameBuilder.Append((char)(charCode >> 16)).Append((char)charCode);
					charCode = -685412021 - baseKey - mixKey;
					nameBuilder.Append((char)(charCode >> 16)).Append((char)charCode);
					charCode = baseKey + -313103169 ^ mixKey;
					nameBuilder.Append((char)(charCode >> 16)).Append((char)charCode);
					charCode = 313316167 - baseKey + mixKey;
					nameBuilder.Append((char)charCode).Append((char)(charCode >> 16));
					charCode = baseKey + 761097414 - mixKey;
					nameBuilder.Append((char)(charCode >> 16)).Append((char)charCode);
					charCode = 383216965 ^ baseKey ^ mixKey;
					nameBuilder.Append((char)charCode).Append((char)(charCode >> 16));
					charCode = -1222807220 - baseKey - mixKey;
					nameBuilder.Append((char)charCode);
					Stream resourceStream = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());
					int frameIndex = 1;
					StackTrace stackTrace = new StackTrace(frameIndex, false);
					state ^= baseKey ^ 920474628 ^ mixKey | frameIndex;
					frameIndex--;
					StackFrame frame = stackTrace.GetFrame(frameIndex);
					MethodBase method = (frame == null) ? null : frame.GetMethod();
					state ^= frameIndex + (-224218178 - baseKey + mixKey);
					Type declaringType = (method == null) ? null : method.DeclaringType;
					if (frame == null)
					{
						state ^= (baseKey ^ 916497911) - mixKey;
					}
					bool untrustedCaller = declaringType == typeof(RuntimeMethodHandle);
					state ^= -1222815260 - baseKey ^ mixKey;
					if (!untrustedCaller)
					{
						untrustedCaller = declaringType == null;
						if (untrustedCaller)
						{
							state ^= 1223034703 + baseKey + mixKey;
						}
					}
					if (untrustedCaller == (stackTrace != null))
					{
						state = 32 ^ state;
					}
					state ^= (920480296 ^ baseKey) - mixKey | 1 + frameIndex;
					reader = new BinaryStreamReader(resourceStream);
					// A nonzero header gives a key shared by all entries; a zero header instead
					// gives a key length, where -1 means each entry stores its own length.
					short keyHeader = (short)(reader.ReadInt16() ^ (short)~-(-~-~~-(-~~(-224234397 - baseKey + mixKey))));
					if (keyHeader == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)~-(-~~-(-~-~~((920447507 ^ baseKey) - mixKey))));
					}
					else
					{
						sharedKey = reader.ReadBytes(keyHeader);
					}
					AssemblyName assemblyName;
					try
					{
						assemblyName = executingAssembly.GetName();
					}
					catch
					{
						assemblyName = new AssemblyName(executingAssembly.FullName);
					}
					publicKeyToken = assemblyName.GetPublicKeyToken();
					// An empty token is treated like no token, so the token XOR step below depends
					// only on presence.
					if (publicKeyToken != null && publicKeyToken.Length == 0)
					{
						publicKeyToken = null;
					}
					// callerSeed is consumed and zeroed, so the static constructor's contribution
					// counts once.
					resourceKey = callerSeed;
					callerSeed = 0;
					long assemblyToken = IntegrityCheck.ComputeAssemblyToken();
					resourceKey ^= (int)(uint)assemblyToken;
					resourceKey ^= -1818850261 + baseKey + mixKey;
					resourceKey ^= (-1223186318 - baseKey ^ mixKey) + ~-~-(-~~-~((-920474231 ^ baseKey) + mixKey));
					resourceKey ^= -~~-~-~-~(392167727 - baseKey ^ mixKey);
					state = state & (baseKey ^ 652037172) - mixKey ^ -224211518 - baseKey + mixKey;
					streamKey = resourceKey;
					if (((int)callerFlags & -~-~-~-~~-~(baseKey + 1222815408 ^ mixKey)) == 0)
					{
						state = -1222771458 - baseKey - mixKey;
					}
				}
				else
				{
					resourceKey = streamKey;
				}
				// When the checks leave state at one particular value, a fixed three-character
				// string is returned in place of the lookup, and it is not cached.
				if (state == 1222859382 + baseKey + mixKey)
				{
					char[] marker = new char[3];
					marker[0] = (char)((920472858 ^ baseKey) - mixKey);
					marker[1] = '0';
					marker[2] = (char)(224218394 + baseKey ^ mixKey);
					return new string(marker);
				}
				// The id, mixed with constants and the resource key, is the absolute byte position
				// of the entry in the stream.
				int position = id ^ 1573228110 - baseKey + mixKey ^ resourceKey;
				position ^= (738681453 ^ baseKey) - mixKey;
				reader.GetStream().Position = position;
				if (sharedKey != null)
				{
					key = sharedKey;
				}
				else
				{
					short entryKeyLength;
					if (keyLength == -1)
					{
						entryKeyLength = (short)(reader.ReadInt16() ^ (baseKey + 1222818715 ^ mixKey) ^ position);
					}
					else
					{
						entryKeyLength = keyLength;
					}
					if (entryKeyLength == 0)
					{
						key = null;
					}
					else
					{
						key = reader.ReadBytes(entryKeyLength);
						for (int i = 0; i != key.Length; i++)
						{
							// Each key byte is XORed with one byte of streamKey in turn: i & 3
							// selects the byte, so i = 5 uses bits 8 to 15.
							key[i] ^= (byte)(streamKey >> ((3 & i) << 3));
						}
					}
				}
				flags = reader.ReadInt32() ^ position ^ -~~-(-~-~~((baseKey ^ 835092569) + mixKey)) ^ resourceKey;
				// One special flags value marks a redirect: four more bytes, reordered and mixed
				// with the key, give the id to look up instead.
				if (flags != -1222815422 - baseKey - mixKey)
				{
					break;
				}
				byte[] redirect = reader.ReadBytes(4);
				id = baseKey + -2122392158 + mixKey ^ resourceKey;
				id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
			}
			// The high bits of flags are options (skip caching, compressed, one byte per char);
			// the masked low bits are the encoded byte count.
			bool skipCache = (flags & (1998410052 - baseKey ^ mixKey)) != 0;
			bool compressed = (flags & baseKey + 761089218 - mixKey) != 0;
			bool narrow = (flags & (-1227010750 ^ baseKey ^ mixKey)) != 0;
			flags &= (baseKey ^ -115166531) + mixKey;
			byte[] decoded = ByteScrambler.Scramble(key, reader.ReadBytes(flags));
			if ((publicKeyToken != null) != (state != -1221207606 - baseKey - mixKey))
			{
				// Each byte is XORed with a token byte chosen by j & 7 and rotated left by 3, so
				// 0x81 becomes 0x0C.
				for (int j = 0; j < flags; j++)
				{
					byte tokenByte = publicKeyToken[7 & j];
					tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
					decoded[j] = (byte)(decoded[j] ^ tokenByte);
				}
			}
			int mode = state - 12;
			int length;
			byte[] payload;
			if (!compressed)
			{
				length = flags;
				payload = decoded;
			}
			else
			{
				// A compressed entry starts with its decoded length in four bytes, in the order 1,
				// 0, 3, 2 from high to low, followed by the data Decompress reads.
				length = decoded[2] | decoded[0] << 16 | decoded[3] << 8 | decoded[1] << 24;
				payload = new byte[length];
				Decompress(decoded, 4, payload);
			}
			string text;
			// Narrow text widens each byte to a char only when mode also matches; otherwise the
			// payload is read as UTF-16 little-endian.
			if (narrow && mode == (baseKey + 222676280 ^ mixKey))
			{
				char[] chars = new char[length];
				for (int k = 0; k < length; k++)
				{
					chars[k] = (char)payload[k];
				}
				text = new string(chars);
			}
			else
			{
				text = Encoding.Unicode.GetString(payload, 0, payload.Length);
			}
			mode += (920473027 ^ baseKey) - mixKey + (3 & mode) << 5;
			// When the derived mode does not match, the decoded text is replaced by a number
			// computed from id, flags and mode, formatted with a one-character format string.
			if (mode != (-1224353318 - baseKey ^ mixKey))
			{
				int number = id + flags ^ (baseKey ^ 917216058) - mixKey ^ mode & baseKey + 1222816713 + mixKey;
				StringBuilder formatBuilder = new StringBuilder();
				charCode = -1222815332 - baseKey - mixKey;
				formatBuilder.Append((char)(byte)charCode);
				text = number.ToString(formatBuilder.ToString());
			}
			// Cached strings are interned. Once the cache holds a set number of entries, the
			// reader is closed and the key material dropped, because later ids are expected to hit
			// the cache.
			if (!skipCache)
			{
				text = string.Intern(text);
				cache.Insert(id, text);
				if (cache.GetEntryCount() == (baseKey + 224218095 ^ mixKey))
				{
					reader.Close();
					reader = null;
					publicKeyToken = null;
					sharedKey = null;
				}
			}
			result = text;
		}
		finally
		{
			Monitor.Exit(lockObject);
		}
		return result;
	}

	/// <summary>
	/// Open-addressing table with linear probing and a power-of-two size, so key &amp; (length - 1)
	/// picks the start slot. A null Value marks an empty slot.
	/// </summary>
	internal sealed class StringCache
	{
		private CacheEntry[] entries;

		private int count;

		public StringCache()
		{
			entries = new CacheEntry[16];
		}

		/// <summary>
		/// Rounds twice the capacity up to a power of two of at least 16: 20 becomes 40, then 16
		/// grows to 32 and then 64. If the doubling overflows, the size falls back to 16.
		/// </summary>
		public StringCache(int capacity)
		{
			int size = 16;
			capacity <<= 1;
			while (size < capacity && size > 0)
			{
				size <<= 1;
			}
			if (size < 0)
			{
				size = 16;
			}
			entries = new CacheEntry[size];
		}

		public int GetEntryCount()
		{
			return count;
		}

		/// <summary>
		/// Doubles the table and reinserts every stored entry; if doubling overflows, the table
		/// keeps its size.
		/// </summary>
		private void Grow()
		{
			CacheEntry[] oldEntries = entries;
			int oldLength = oldEntries.Length;
			int newLength = oldLength * 2;
			if (newLength <= 0)
			{
				return;
			}
			CacheEntry[] newEntries = new CacheEntry[newLength];
			int newCount = 0;
			for (int i = 0; i < oldLength; i++)
			{
				string value = oldEntries[i].Value;
				if (value != null)
				{
					int key = oldEntries[i].Key;
					int index = key & newLength - 1;
					while (true)
					{
						if (newEntries[index].Value == null)
						{
							newEntries[index].Value = value;
							newEntries[index].Key = key;
							newCount++;
							break;
						}
						index++;
						if (index >= newLength)
						{
							index = 0;
						}
					}
				}
			}
			entries = newEntries;
			count = newCount;
		}

		/// <summary>
		/// Probes forward, wrapping at the end, until it finds the key or an empty slot; a miss
		/// returns null.
		/// </summary>
		public string Find(int key)
		{
			CacheEntry[] table = entries;
			int length = table.Length;
			int index = key & length - 1;
			string result = null;
			while (true)
			{
				if (table[index].Key == key)
				{
					result = table[index].Value;
					break;
				}
				if (table[index].Value == null)
				{
					break;
				}
				index++;
				if (index >= length)
				{
					index = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// An existing key has its value replaced without changing count. A new key fills the first
		/// empty slot, and the table grows once count exceeds half its length.
		/// </summary>
		public void Insert(int key, string value)
		{
			CacheEntry[] table = entries;
			int length = table.Length;
			int threshold = length >> 1;
			int index = key & length - 1;
			while (true)
			{
				int existingKey = table[index].Key;
				bool isEmpty = table[index].Value == null;
				if (existingKey == key || isEmpty)
				{
					table[index].Value = value;
					if (isEmpty)
					{
						table[index].Key = key;
						count++;
						if (count > threshold)
						{
							Grow();
						}
					}
					return;
				}
				index++;
				if (index >= length)
				{
					index = 0;
				}
			}
		}

		internal struct CacheEntry
		{
			public int Key;

			public string Value;
		}
	}

	/// <summary>
	/// Little-endian reader over the resource stream, with a four-byte scratch buffer for the
	/// integer reads.
	/// </summary>
	private sealed class BinaryStreamReader
	{
		private Stream stream;

		private byte[] buffer;

		public BinaryStreamReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			FillBuffer(2);
			return (short)(buffer[0] | buffer[1] << 8);
		}

		public int ReadInt32()
		{
			FillBuffer(4);
			return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
		}

		private void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// Loops until exactly count bytes are read, throwing EndOfStreamException if the stream
		/// ends first.
		/// </summary>
		private void FillBuffer(int count)
		{
			int offset = 0;
			int read = 0;
			if (count == 1)
			{
				read = stream.ReadByte();
				if (read == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
				return;
			}
			do
			{
				read = stream.Read(buffer, offset, count - offset);
				if (read == 0)
				{
					ThrowEndOfStream();
				}
				offset += read;
			}
			while (offset < count);
		}

		public void Close()
		{
			Stream current = stream;
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}

		/// <summary>
		/// Unlike FillBuffer, this does not throw at end of stream; it returns a shorter array
		/// holding only the bytes read.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] bytes = new byte[count];
			int total = 0;
			do
			{
				int read = stream.Read(bytes, total, count);
				if (read == 0)
				{
					break;
				}
				total += read;
				count -= read;
			}
			while (count > 0);
			if (total != bytes.Length)
			{
				byte[] trimmed = new byte[total];
				Buffer.BlockCopy(bytes, 0, trimmed, 0, total);
				bytes = trimmed;
			}
			return bytes;
		}
	}
}
