/*
 * Dictionary that XmlSerializer can read and write, with each pair stored as an entry element
 * holding a key element and a value element, whose contents come from per-type XmlSerializer
 * instances.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

public class XmlSerializableDictionary<KeyType,ValueType> :  Dictionary<KeyType,ValueType>, IXmlSerializable
{
    #region IXmlSerializable Members

    public XmlSchema GetSchema() 
    {
        return null;
    }

    // XML does not support Dictionaries, so we write it out ourselves
    public void ReadXml(XmlReader reader)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(KeyType));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(ValueType));

        // Read moves past the wrapper's start tag; a self-closing wrapper has no end tag to
        // consume, so the method returns at that point.
        bool isEmptyElement = reader.IsEmptyElement;
        reader.Read();

        // If the dictionary is empty, there's nothing to deserialize.
        // If we don't test for this, then it will cause an exception later on.
        if (isEmptyElement) return;  
    
        // Read each key,value pair
        while (!reader.EOF && reader.NodeType != XmlNodeType.EndElement)
        {
            reader.ReadStartElement("entry");

            reader.ReadStartElement("key");
            KeyType key = (KeyType)keySerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("value");
            ValueType value = (ValueType)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();

            // Entries are added to any already present, and a key that repeats throws
            // ArgumentException.
            this.Add(key, value);
            reader.ReadEndElement();
            reader.MoveToContent();
        }

        // This consumes the wrapper's end tag so that the caller's reader continues after the
        // dictionary.
        if (!reader.EOF)
        {
            reader.ReadEndElement();
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(KeyType));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(ValueType));

        // Only entry elements are written; the surrounding element is written by the caller's
        // serializer.
        foreach (KeyType key in this.Keys)
        {
            writer.WriteStartElement("entry");

            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, key);
            writer.WriteEndElement();

            writer.WriteStartElement("value");
            ValueType value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
    #endregion
}
