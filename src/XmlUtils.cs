namespace SharedUtils
{
    using System.Collections;
    using System.Xml;

    public class XmlUtils : BaseUtils
    {
        /// <summary>
        /// Retorna o primeiro elemento com o nome dado, ou null quando o documento não o tem.
        /// </summary>
        public static XmlNode FindXmlNode(XmlDocument doc, string nome)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("FindXmlNode"))
            {
                return doc.GetElementsByTagName(nome)[0];
            }
        }

        /// <summary>
        /// Retorna todos os elementos com o nome dado, na ordem do documento.
        /// </summary>
        public static ArrayList GetAllXmlNodes(XmlDocument doc, string nome)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("GetAllXmlNodes"))
            {
                var nodes = new ArrayList();
                foreach (XmlNode node in doc.GetElementsByTagName(nome))
                    nodes.Add(node);
                return nodes;
            }
        }
    }
}
