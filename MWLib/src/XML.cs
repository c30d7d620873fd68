using System.IO;
using System.Xml.Serialization;

namespace MWLib
{
    /// <summary>
    /// XML helpers.
    /// </summary>
    public class XML
    {
        /// <summary>
        /// Reads objects of type T from XML files (XmlSerializer).
        /// </summary>
        public static class ObjectXMLSerializer<T>
        {
            public static T Load(string path)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return (T)serializer.Deserialize(fs);
                }
            }
        }
    }
}
