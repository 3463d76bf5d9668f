// Stands in for System.Text.ZBase32Encoder, an outside z-base-32 encoder the MIF temp-folder naming
// uses (Encode; Decode is only named, never called). The NuGet package that does z-base-32 (SimpleBase)
// serves no build usable from net48, so this is a small encoder of the published z-base-32 alphabet.
namespace System.Text
{
	public class ZBase32Encoder
	{
		const string Alphabet = "ybndrfg8ejkmcpqxot1uwisza345h769";

		public string Encode(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			StringBuilder sb = new StringBuilder((data.Length * 8 + 4) / 5);
			int buffer = 0, bits = 0;
			foreach (byte b in data)
			{
				buffer = (buffer << 8) | b;
				bits += 8;
				while (bits >= 5)
				{
					bits -= 5;
					sb.Append(Alphabet[(buffer >> bits) & 31]);
				}
			}
			if (bits > 0)
				sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
			return sb.ToString();
		}

		// Named only by MifManipulator's private GetDecodedName, which nothing calls.
		public byte[] Decode(string data) { throw new NotSupportedException(); }
	}
}
