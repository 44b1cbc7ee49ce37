/*
 * Builds a readable dump of a settings object. ToString reflects over the runtime type's public
 * properties and writes one "Name: value" line per property.
 */
using System.Reflection;
using System.Text;


namespace SharedUtils
{
    public class ClassBaseSettings : BaseUtils
    {
        /// <summary>
        /// Cached on the first ToString call for this instance.
        /// </summary>
        PropertyInfo[] properties = null;
        public ClassBaseSettings() { }

        public override string ToString()
        {
            using (log4net.ThreadContext.Stacks["MISCELANEOUS"].Push("ToString"))
            {
                if (properties == null)
                    properties = GetType().GetProperties();

                StringBuilder sb = new StringBuilder();
                foreach (PropertyInfo property in properties)
                {
                    // Null property values print as "NULL".
                    object val = property.GetValue(this, null) ?? "NULL";
                    sb.AppendLine(string.Format("{0}: {1}", property.Name, val.ToString()));
                }
                return sb.ToString();
            }
        }
    }
}
