using System;
using System.Text;

namespace LinkageDesktop.Utilities
{
    public class FunctionUtilities
    {
        // Hex text such as "A000000054480001" into bytes at the start of bin; length is their count.
        public void Str2Bin(string hex, ref byte[] bin, ref int length)
        {
            length = hex.Length / 2;
            for (int i = 0; i < length; i++)
            {
                bin[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
        }

        // The first length characters of data as hex text, two upper-case digits a byte.
        public string Bin2Str(ref string data, int length)
        {
            return BitConverter.ToString(Encoding.Default.GetBytes(data.Substring(0, length))).Replace("-", "");
        }
    }
}
