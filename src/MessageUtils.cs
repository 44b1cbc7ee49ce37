/*
 * Flattens an exception chain into one string of messages for display.
 */
namespace SharedUtils
{
    using System;

    public class MessageUtils : BaseUtils
    {
        public MessageUtils()
        {
        }

        /// <summary>
        /// Joins the outermost message and each inner exception's message with HTML line breaks.
        /// Only Message text is gathered.
        /// </summary>
        public static string ExtractMessageAndStackTrace(Exception ex)
        {
            var msg = ex.Message;
            while (ex.InnerException != null)
            {
                msg = msg + "<br />" + ex.InnerException.Message;
                ex = ex.InnerException;
            }

            return msg;
        }
    }
}
