/// <summary>
/// Hashes a string starting from 36, XORing in each char and then multiplying by 37, so "a" gives
/// 2553; null gives 0.
/// </summary>
internal sealed class HashHelper
{
	internal static uint Hash(string name)
	{
		uint hash = 0u;
		if (name != null)
		{
			hash = 36u;
			for (int i = 0; i < name.Length; i++)
			{
				hash = (name[i] ^ hash) * 37u;
			}
		}
		return hash;
	}
}
