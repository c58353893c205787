using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringResources
{
	public static string LookupString(int id)
	{
		return EmbeddedStringTable.Instance.GetString(id);
	}

	/// <summary>
	/// Each character is XORed with 89 and with the key.
	/// </summary>
	public static string XorDecode(int key)
	{
		char[] chars = ",2#?".ToCharArray();
		int i = chars.Length;
		while ((i = i - 1) >= 0)
		{
			chars[i] = (char)(chars[i] ^ 89 ^ key);
		}
		return new string(chars);
	}

	private sealed class EmbeddedStringTable
	{
		private static readonly StringDecoder Decoder = new StringDecoder(XorDecode);
		public static readonly EmbeddedStringTable Instance = new EmbeddedStringTable();

		private Dictionary<int, string> strings;

		private EmbeddedStringTable()
		{
			// The whole stream is read when the single instance is created, on first lookup.
			Stream stream = ResourceDecoder.Unwrap(Assembly.GetExecutingAssembly().GetManifestResourceStream(Decoder(0)));
			long length = stream.Length;
			BinaryReader reader = new BinaryReader(stream);
			strings = new Dictionary<int, string>();
			while (stream.Position < length)
			{
				// Each string's key comes from its stream offset, so reordering the resource
				// changes every id.
				strings.Add(((int)stream.Position + 63) ^ 36579, reader.ReadString());
			}
		}

		public string GetString(int id)
		{
			// An unknown id throws KeyNotFoundException.
			return strings[id];
		}
	}

	private delegate string StringDecoder(int key);
}
