/*
 * Reversibly scrambles text. AXml wraps the input in four random filler characters, XORs each
 * character with a mask chosen by index parity and with the previous plain character, then
 * Base64-encodes the bytes. DecodeText runs the same chain back through AuxInverteXml and strips
 * the filler. Any failure in either direction returns an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using log4net;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;


namespace SharedUtils
{
    public class ABXmlUtils : BaseUtils
    {
        static char mascaraPar = Convert.ToChar(0xDC); // charcter 220 para verificar se for par
        static char mascaraImpar = Convert.ToChar(0x46); // charcter 070 para verificar se for impar
        public static string AXml(string info)
        {
            using (log4net.ThreadContext.Stacks["XMLATRIBUTOS"].Push("AXml"))
            {
                try
                {
                    if (info == String.Empty)
                        return String.Empty;

                    // Two filler characters plus two fixed letters go on each side, so aencode is
                    // exactly info.Length + 8 long and fills ret completely.
                    byte[] ret = new byte[info.Length + 8];

                    // compõe a string para codificar encriptando os dados e acrescentando caracteres aleatórios
                    Random randomNumbers = new Random((Int32)DateTime.Now.Ticks);
                    String aencode = (Convert.ToChar((randomNumbers.Next(25) + 65)) + "C" + 
                        Convert.ToChar((randomNumbers.Next(25) + 97)) + "J" + 
                        info + 
                        Convert.ToChar((randomNumbers.Next(25) + 65)) + "Q" + 
                        Convert.ToChar((randomNumbers.Next(25) + 97)) + "G");

                    // Each output byte is chained to the previous plain character, so changing one
                    // input character also changes the next byte. Example: 'A' (0x41) at index 0
                    // gives 0x41^0xDC^0 = 0x9D, and 'C' (0x43) at index 1 gives 0x43^0x46^0x41 =
                    // 0x44.
                    for (int i = 0; i < aencode.Length; i++)
                        ret[i] = Convert.ToByte(AuxInverteXml(i, (byte)aencode[i], (i > 0 ? (byte)aencode[i - 1] : (byte)0)));

                    return Convert.ToBase64String(ret);
                }
                catch (Exception)
                {
                    // Any exception returns an empty string instead of propagating, including a
                    // null info, which fails on info.Length.
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// XOR is its own inverse, so one routine both encodes and decodes, provided anterior is
        /// the plain previous character in both directions.
        /// </summary>
        private static Char AuxInverteXml(int indice, byte valor, byte anterior)
        {
            return Convert.ToChar(valor ^ (indice % 2 == 0 ? mascaraPar : mascaraImpar) ^ anterior);
        }

        public static string DecodeText(string info)
        {
            using (log4net.ThreadContext.Stacks["XMLATRIBUTOS"].Push("BXml"))
            {
                try
                {

                    if (info == String.Empty)
                        return String.Empty;

                    byte[] decodeMe = Convert.FromBase64String(info);
                    StringBuilder result = new StringBuilder();

                    for (int i = 0; i < decodeMe.Length; i++)
                        result.Append(AuxInverteXml(i, decodeMe[i], (i > 0 ? (byte)result[i - 1] : (byte)0)));

                    // The second Remove reads result.Length after the first Remove has already
                    // shortened it, so four filler characters are cut from each end. Fewer than
                    // eight decoded characters throw and end in the catch.
                    return result.Remove(0, 4).Remove(result.Length - 4, 4).ToString();
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }
        }
    }
}
