using System.Xml.Linq;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// One part of a content record, written as one element of the record's XML.
    /// </summary>
    public abstract class DocumentData
    {
        /// <summary>
        /// Creates the element that holds this part.
        /// </summary>
        /// <param name="ns">The namespace of the content record.</param>
        public abstract XElement GetXElement(XNamespace ns);
    }
}
