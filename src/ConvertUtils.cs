/*
 * Both methods return the UTF-8 bytes of a string, each inside a log4net NDC scope named after the
 * method; the using block pops that scope when it ends, even if GetBytes throws.
 */
namespace SharedUtils
{
    using System.Text;

    public class ConvertUtils : BaseUtils
    {
        public static byte[] StringToUTF8ByteArray(string texto)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("StringToUTF8ByteArray"))
            {
                return new UTF8Encoding().GetBytes(texto);
            }
        }

        public static byte[] ConvertStringToByte(string texto)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("ConvertStringToByte"))
            {
                return Encoding.UTF8.GetBytes(texto);
            }
        }
    }
}
