// Keyless scrambling of bytes: each byte is XOR-ed with the next byte of a fixed
// pseudo-random stream (a linear congruential generator), so crypting twice gives the data back.
public static class IgEncryptSimple
{
	const uint seed = 0x1F3A5C77;

	public static byte[] SimpleCrypt(byte[] data)
	{
		if (data == null)
			return null;

		byte[] result = new byte[data.Length];
		uint state = seed;
		for (int i = 0; i < data.Length; i++)
		{
			state = state * 1664525u + 1013904223u;
			result[i] = (byte)(data[i] ^ (state >> 24));
		}
		return result;
	}

	public static byte[] SimpleDecrypt(byte[] data)
	{
		return SimpleCrypt(data);
	}
}
