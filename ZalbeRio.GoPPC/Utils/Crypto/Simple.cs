/*
 * Reversible text encoding. encrypt writes the characters in reverse order, each as four uppercase
 * hex digits, and decrypt reads four-digit groups from the end; for example, "AB" becomes
 * "00420041" and back.
 */
using System;
using System.Text;


namespace ZalbeRio.GoPPC.Utils.Crypto
{
	public class Simple
	{

		public static string encrypt(string data)
		{
			if (data.Length == 0)
			{
				return String.Empty;
			}

			string s = String.Empty;
			StringBuilder sb = new StringBuilder();
			
			try
			{

				for (int i = data.Length - 1; i >= 0; i--)  
				{
					char ch0 = data[i];
					int cint = Convert.ToInt32(ch0);

					string s0 = cint.ToString("X").PadLeft(4, '0'); 
					
					sb.Append(s0.Substring(0,4));            
					
					s = sb.ToString();   
				}
			}
			catch {}

			return s;  
		}

  
		public static string decrypt(string data)
		{
      
			if (data.Length == 0)
			{
				return String.Empty;
			}

			string s = String.Empty;
			StringBuilder sb = new StringBuilder();
        
			try
			{               
				// If the length is not a multiple of four, the leftover leading characters are
				// skipped.
				for (int i = data.Length - 4; i >= 0; i -= 4)
				{
					string s0 = data.Substring(i, 4);
					// Non-hex input throws here, so only the characters decoded before that group
					// are returned.
					int x = Int32.Parse(s0, System.Globalization.NumberStyles.HexNumber);                    
					sb.Append((char) x);			
		
					s = sb.ToString();	
				}
			}
			catch {}

			return s;      
		}

	}
}
