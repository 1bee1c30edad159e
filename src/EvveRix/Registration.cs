/*
 * Turns a string into hex text and back, one character at a time against the cycling key, and
 * UnHash reverses each step of Hash.
 */
using System;
using System.Text;

namespace EvveRix.Registration
{
	/// <summary>
	/// Reversible scramble for the values kept in the registry (trial date, registration code).
	/// </summary>
	public class Registration
	{
		private const string stKey = "EvveRix";

		public string Hash(string stPlain)
		{
			StringBuilder sbOut = new StringBuilder();
			for (int i = 0; i < stPlain.Length; i++)
			{
				// For example, 'A' (0x41) at index 0 XOR 'E' (0x45) gives 4, written "0004";
				// UnHash subtracts 7*i before XORing again.
				sbOut.Append(((stPlain[i] ^ stKey[i % stKey.Length]) + 7 * i).ToString("X4"));
			}
			return sbOut.ToString();
		}

		public string UnHash(string stScrambled)
		{
			StringBuilder sbOut = new StringBuilder();
			for (int i = 0; i < stScrambled.Length / 4; i++)
			{
				int inCode = Convert.ToInt32(stScrambled.Substring(i * 4, 4), 16) - 7 * i;
				sbOut.Append((char) (inCode ^ stKey[i % stKey.Length]));
			}
			return sbOut.ToString();
		}
	}
}
