using System;

namespace Seltalia.Util.Text
{
	/// <summary>
	/// Provides helper methods for handling, formating and converting text.
	/// </summary>
	public class TextUtil30
	{
		public TextUtil30()
		{
		}

		/// <summary>
		/// Compares two filenames using a natural comparison order such that something_2_ * .png comes before 
		/// something_15_* .png if a and b are of this form. If a and b do not start with such a formatted 
		/// numbering, a standard string comparison is returned.
		/// </summary>
		/// <param name="a">The left side parameter</param>
		/// <param name="b">The right side parameter</param>
		/// <returns></returns>
		public static int NaturalFilenameComparison(string a, string b)
		{
			// Digit runs compare by numeric value and other characters compare one by one by code.
			// For example, "img_2.png" sorts before "img_15.png" because 2 < 15 at the first
			// digit. A null argument throws at Length.
			int i = 0, j = 0;
			int aLength = a.Length;
			int bLength = b.Length;

			// Skip spaces
			while (i < aLength && a[i] == ' ') ++i;
			while (j < bLength && b[j] == ' ') ++j;

			while (i < aLength && j < bLength)
			{
				char aChar = a[i];
				char bChar = b[j];

				bool isNumberA = char.IsDigit(aChar) || aChar == ' ';
				bool isNumberB = char.IsDigit(bChar) || bChar == ' ';

				if (isNumberA && isNumberB)
				{
					int iEnd = i + 1;
					int jEnd = j + 1;

					while (iEnd < aLength && char.IsDigit(a[iEnd])) ++iEnd;
					while (jEnd < bLength && char.IsDigit(b[jEnd])) ++jEnd;

					int aNum;
					int bNum;

					// A digit run too long for Int32 fails to parse and counts as 0.
					if (!Int32.TryParse(a.Substring(i, iEnd - i), out aNum))
						aNum = 0;
					if (!Int32.TryParse(b.Substring(j, jEnd - j), out bNum))
						bNum = 0;

					int diff = aNum.CompareTo(bNum);
					if (diff != 0)
						return diff;

					i = iEnd;
					j = jEnd;
				}
				else
				{
					int diff = aChar.CompareTo(bChar);
					if (diff != 0)
						return diff;

					i++;
					j++;
				}
			}

			// If both strings match to the end, CompareTo on the whole strings decides, which is
			// culture-sensitive. Otherwise the string that ran out first sorts first.
			if (i >= aLength && j >= bLength)
				return a.CompareTo(b);
			else if (i >= aLength)
				return -1;

			return 1;
		}

		/// <summary>
		/// Breaks a specified text into its lines, which's end is indicated by CR, LF
		/// or even CR/LF combinations (see note).
		/// </summary>
		/// <param name="self">Specified text, that should be broken into lines</param>
		/// <returns>String Array, where each element represents one line of text.
		/// Note: When text is <c>null</c> zero length array is returned.
		/// Whenever there is CR and LF on the same place, it is as if all these characters (for given place)
		/// were displayed as one new-line character. 
		/// Examples: "First line\nSecond line" => 0: "First line"; 1: "Second line".
		///           "First line\n\rSecond line" => 0: "First line"; 1: ""; 2: "Second line".
		/// </returns>
		public static string[] SplitAtLineBreaks( string self )
		{
			if ( self == null ) return new string[] {};

			int length = self.Length;

			// worst case size: every char is a line break
			int[] starts = new int[length + 1];
			int[] ends = new int[length + 1];

			int count = 0;
			starts[0] = 0;

			bool wasCr = false;

			for ( int i = 0; i < length; i++ )
			{
				char currentChar = self[i];

				if ( wasCr )
				{
					wasCr = false;
					// "\r\n" counts as one break and the next line starts after the "\n". "\n\r"
					// counts as two breaks and gives an empty line.
					if ( currentChar == '\n' )
					{
						starts[count] = i + 1;
						continue; // this is just the second part of \r\n
					}
				}

				if ( currentChar == '\n' || currentChar == '\r' )
				{
					wasCr = (currentChar == '\r');
					ends[count] = i;
					starts[++count] = i + 1;
				}
			}

			// The empty string also returns here, as one empty line. A trailing break gives a
			// trailing empty line, so "a\n" becomes "a" and "".
			if ( count == 0 ) return new string[] { self }; // optimization - no CR or LF found

			// Finish off the last string
			ends[count] = length;

			// final array sizes
			string[] result = new string[count + 1];
			for ( int i = 0; i <= count; ++i )
			{
				result[i] = self.Substring( starts[i], ends[i] - starts[i] );
			}

			return result;
		}
	}
}
