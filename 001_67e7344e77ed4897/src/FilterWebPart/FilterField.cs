/*
 * Holds one filter-field entry (source web part title and ID, field title and internal name, and a
 * drop-down flag) and converts lists of entries to and from XML with XmlSerializer. The editor
 * part keeps the whole list as this XML text and sends it through these two methods each time the
 * list changes.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using Microsoft.SharePoint;

namespace FilterWebPart
{
    public class FilterField
    {
        string sourceWebPartTitle;
        public string SourceWebPartTitle
        {
            get { return sourceWebPartTitle; }
            set { sourceWebPartTitle = value; }
        }
        
        string sourceWebPartId;
        public string SourceWebPartId
        {
            get { return sourceWebPartId; }
            set { sourceWebPartId = value; }
        }

        string titleField;
        public string TitleField
        {
            get { return titleField; }
            set { titleField = value; }
        }

        string internalNameField;
        public string InternalNameField
        {
            get { return internalNameField; }
            set { internalNameField = value; }
        }

        bool useDropDownList;
        public bool UseDropDownList
        {
            get { return useDropDownList; }
            set { useDropDownList = value; }
        }

        /// <summary>
        /// Null or empty text gives a new empty list, so a part with no saved XML starts with no
        /// entries. Any other text must be XML in the form this serializer writes, and malformed
        /// text makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static List<FilterField> GetListFromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return new List<FilterField>();
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<FilterField>));
                StringReader reader = new StringReader(xml);
                List<FilterField> list = (List<FilterField>)serializer.Deserialize(reader);
                return list;
            }
        }

        /// <summary>
        /// Writes through a StringWriter, whose encoding is UTF-16, so the XML declaration names
        /// utf-16. GetListFromXml reads this string back without any conversion.
        /// </summary>
        public static string ListToXml(List<FilterField> list)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<FilterField>));
            StringBuilder builder = new StringBuilder();
            StringWriter writer = new StringWriter(builder);
            serializer.Serialize(writer, list);
            return builder.ToString();
        }
    }
}
