/*
 * Reads a table of strings once from an embedded resource, whose name DecodeString produces, and
 * serves them by integer key through GetString.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringLookup
{
	private sealed class ResourceStringTable
	{
		private static readonly StringGetter nameGetter = DecodeString;

		public static readonly ResourceStringTable Instance = new ResourceStringTable();

		private Dictionary<int, string> strings;

		private ResourceStringTable()
		{
			Stream stream = ResourceDecoder.Unwrap(Assembly.GetExecutingAssembly().GetManifestResourceStream(nameGetter(0)));
			long length = stream.Length;
			BinaryReader reader = new BinaryReader(stream);
			strings = new Dictionary<int, string>();
			while (stream.Position < length)
			{
				// Each key is the string's starting byte offset plus 28, XORed with 29795. For
				// example, the string at offset 0 gets key 29823.
				strings.Add(((int)stream.Position + 28) ^ 29795, reader.ReadString());
			}
		}

		public string Lookup(int key)
		{
			// A key that was not produced at load time throws KeyNotFoundException.
			return strings[key];
		}
	}

	private delegate string StringGetter(int key);

	public static string GetString(int key)
	{
		return ResourceStringTable.Instance.Lookup(key);
	}

	public static string DecodeString(int key)
	{
		char[] chars = "äÊåÜ".ToCharArray();
		int index = chars.Length;
		while ((index = index - 1) >= 0)
		{
			// Each character is XORed with 136 and with the key, working from the last character
			// to the first.
			chars[index] = (char)(chars[index] ^ 136 ^ key);
		}
		return new string(chars);
	}
}
