// Stand-in for the TP library's helpers (outside code, not served): called members only.
using System;
using System.IO;
using System.Xml.Serialization;

namespace TP.Library.Helpers
{
    public static class XmlHelper
    {
        public static object FromString(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static object Read(string filename, Type type)
        {
            using (var stream = File.OpenRead(filename))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public static void Write(string filename, object anObject)
        {
            using (var stream = File.Create(filename))
            {
                new XmlSerializer(anObject.GetType()).Serialize(stream, anObject);
            }
        }
    }
}
