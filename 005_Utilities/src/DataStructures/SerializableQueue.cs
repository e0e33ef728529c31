/*
 * Stores a Queue as XML, with each element wrapped in an item tag and written with its own
 * XmlSerializer output; reading enqueues the elements in document order, so writing and then
 * reading keeps the queue order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities.DataStructures
{
    [XmlRoot("queue")]
    public class SerializableQueue<T> : Queue<T>, IXmlSerializable
    {
        private const string DEFAULT_ITEM_TAG = "Item";

        #region Non public properties
        /// <summary>
        /// Overriding this changes the tag used both when writing and when reading, so data must be
        /// read back with the same tag it was written with.
        /// </summary>
        protected virtual String ItemTagName
        {
            get { return DEFAULT_ITEM_TAG; }
        }
        #endregion

        #region IXmlSerializable members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var serializer = new XmlSerializer(typeof(T));
            // An empty element such as <queue/> has no end tag, so reading stops after moving past
            // it.
            var wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Each child must be exactly the item tag, with one serialized T inside it.
                reader.ReadStartElement(ItemTagName);
                var val = (T)serializer.Deserialize(reader);
                Enqueue(val);
                reader.ReadEndElement();
                // Skips whitespace between items, so the loop condition sees the next item or the
                // closing tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var serializer = new XmlSerializer(typeof(T));
            // Enumerates from the front to the back of the queue; the outer element is written by
            // the caller, as IXmlSerializable expects.
            foreach (var value in this)
            {
                writer.WriteStartElement(ItemTagName);
                serializer.Serialize(writer, value);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
