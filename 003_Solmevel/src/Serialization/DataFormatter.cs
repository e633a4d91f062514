/*
 * Writes a DataTable as XML and reads that XML back into a list of objects whose type is built at
 * run time. Serialize writes a datatable root that holds one column element per column (name,
 * ordinal id, type name) and one row element per row, with each value in a col element keyed by
 * that id. Deserialize reads the column list first and resolves each type name with Type.GetType.
 * It then gets a row type from CreateEntity and fills an ObservableCollection of that type with
 * one instance per row element. The cache of emitted types is static, so every instance and thread
 * shares it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

using Solmevel.Emit;


namespace Solmevel.Serialization
{
    /// <summary>
    /// Converts data tables to XML and back.
    /// </summary>
    public class DataFormatter
    {

        /// <summary>
        /// Gets the deserialized rows.
        /// </summary>
        public IList Data { get; private set; }

        /// <summary>
        /// Gets the properties of the generated row type.
        /// </summary>
        public PropertyInfo[] Schema { get; private set; }


        /// <summary>
        /// Keyed by type name plus the "name type" pairs of the columns, with the emitted row type
        /// as the value.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> Types;

        static DataFormatter()
        {
            Types = new ConcurrentDictionary<string, Type>();
        }

        /// <summary>
        /// Returns the row type emitted for name and its columns, building it only on the first
        /// request; a table with the same name but other columns gets a type of its own.
        /// </summary>
        private static Type CreateEntity(string name, Dictionary<string, Type> properties)
        {

            Type entityType;
            // Example: type name "Log_type" with columns Id Int32 and Msg String gives
            // "Log_type(Id System.Int32,Msg System.String)"; the dictionary's enumeration order is
            // part of the key, so the same columns listed in another order get another type.
            string key = name + "(" + string.Join(",", properties.Select(n => n.Key + " " + n.Value)) + ")";

            if (!Types.TryGetValue(key, out entityType))
            {

                // Numbered, so column sets that share a table name get types of distinct names.
                entityType = EmitExtension.CreateEntity(name + Types.Count, properties);

                Types.TryAdd(key, entityType);
            }

            return entityType;
        }

        public static string Serialize(DataTable table)
        {

            XmlDocument doc = new XmlDocument();
            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);

            doc.AppendChild(declaration);

            XmlElement ds = doc.CreateElement("datatable");
            XmlAttribute nameAttr = doc.CreateAttribute("name");
            // The root's name attribute is always "Log", whatever table.TableName is, so
            // Deserialize names the emitted type "Log_type".
            nameAttr.InnerText = "Log";
            ds.Attributes.Append(nameAttr);
            doc.AppendChild(ds);

            XmlElement columns = doc.CreateElement("columns");
            ds.AppendChild(columns);

            foreach (DataColumn col in table.Columns.Cast<DataColumn>())
            {

                XmlElement column = doc.CreateElement("column");

                XmlAttribute colNameAttr = doc.CreateAttribute("name");
                colNameAttr.InnerText = col.ColumnName;
                column.Attributes.Append(colNameAttr);

                XmlAttribute colIdAttr = doc.CreateAttribute("id");
                // Deserialize matches each value to its column by this ordinal id, not by where
                // the col element sits in the row.
                colIdAttr.InnerText = col.Ordinal.ToString();
                column.Attributes.Append(colIdAttr);

                XmlAttribute colTypeAttr = doc.CreateAttribute("type");

                Type colType;

                // A value-type column that allows DBNull is written as Nullable<T>, so the emitted
                // property can hold null; reference types such as String can already hold null.
                if (col.AllowDBNull && col.DataType.IsValueType)
                {
                    colType = typeof(Nullable<>).MakeGenericType(col.DataType);
                }
                else
                {
                    colType = col.DataType;
                }

                // Deserialize turns this text back into a type with Type.GetType.
                colTypeAttr.InnerText = colType.FullName;
                column.Attributes.Append(colTypeAttr);

                columns.AppendChild(column);


            }

            XmlElement rows = doc.CreateElement("rows");

            ds.AppendChild(rows);

            // A table with no rows still gets an empty rows element.
            if (table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows.Cast<DataRow>())
                {
                    XmlElement rowElem = doc.CreateElement("row");
                    rows.AppendChild(rowElem);

                    // Walks the column elements just written rather than table.Columns, giving one
                    // col per column in ordinal order; the value is fetched by column name.
                    foreach (XmlElement col in columns.Cast<XmlElement>())
                    {

                        XmlElement colElem = doc.CreateElement("col");

                        XmlAttribute colIdAttr2 = doc.CreateAttribute("id");
                        colIdAttr2.InnerText = col.Attributes["id"].InnerText;
                        colElem.Attributes.Append(colIdAttr2);

                        object value = row[col.Attributes["name"].InnerText];

                        // DataRow gives DBNull.Value rather than null for an empty cell, so
                        // GetType does not meet a null reference here.
                        Type vType = value.GetType();

                        if (vType.IsArray && vType.GetElementType() == typeof(byte))
                        {
                            colElem.InnerText = Convert.ToBase64String((byte[])value);
                        }
                        else if (vType == typeof(DateTime))
                        {
                            // In a custom DateTime format, "/" becomes the current culture's date
                            // separator.
                            colElem.InnerText = ((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss");
                        }
                        else if (vType.IsPrimitive
                            || vType == typeof(string)
                            || vType == typeof(TimeSpan)
                            )
                        {
                            // ToString formats numbers with the current culture.
                            colElem.InnerText = value.ToString();
                        }
                        else if (value is DBNull)
                        {
                            XmlAttribute isNull = doc.CreateAttribute("null");
                            isNull.InnerText = "true";
                            colElem.Attributes.Append(isNull);
                        }
                        else
                        {
                            // Types such as Decimal or Guid are not primitive and end here, so any
                            // such column with a value stops the whole serialization.
                            throw new NotSupportedException();
                        }

                        rowElem.AppendChild(colElem);
                    }
                }
            }

            // The returned text includes the XML declaration.
            return doc.InnerXml;
        }

        public static string Serialize<T>(IList<T> data)
        {
            return "";
        }

        public static DataTable GetDataTable(string data)
        {
            return null;
        }

        /// <summary>
        /// Expects the layout that Serialize writes, and fills Schema and Data from it.
        /// </summary>
        public void Deserialize(string xml)
        {

            IList outputArray = null;

            using (StringReader sr = new StringReader(xml))
            {

                string typeName = null;

                XmlReaderSettings settings = new XmlReaderSettings() { IgnoreWhitespace = true };

                using (XmlReader reader = XmlReader.Create(sr, settings))
                {

                    if (reader.ReadToNextSibling("datatable"))
                    {

                        Dictionary<int, Multi<string, string>> colConfigs = new Dictionary
                            <int, Multi<string, string>>();

                        // The emitted type name comes from the table's name attribute; tables
                        // share a cached type only when their columns match too.
                        typeName = reader.GetAttribute("name") + "_type";

                        if (reader.ReadToDescendant("columns"))
                        {

                            // Steps inside columns onto its first child; the do-while reads that
                            // child before looking for the next one.
                            reader.ReadStartElement();

                            do
                            {
                                // Column ids must be unique, since Dictionary.Add throws on a
                                // repeated key.
                                colConfigs.Add(int.Parse(reader.GetAttribute("id"))
                                    , Multi.Create(reader.GetAttribute("name")
                                    , reader.GetAttribute("type")));

                            }
                            while (reader.ReadToNextSibling("column"));

                            reader.ReadEndElement();
                        }
                        else
                        {
                            throw new InvalidOperationException("'columns' element not found");
                        }

                        // Column names become the property names of the row type, and each type
                        // name is resolved with Type.GetType; a repeated column name makes
                        // ToDictionary throw.
                        Type dbTypeType = CreateEntity(typeName, colConfigs.ToDictionary(n => n.Value.Item1, m => System.Type.GetType(m.Value.Item2)));

                        Type listType = typeof(ObservableCollection<>);

                        listType = listType.MakeGenericType(dbTypeType);

                        // ObservableCollection<T> also implements the non-generic IList, which is
                        // what lets Data hold any emitted row type.
                        outputArray = (IList)listType.GetConstructor(System.Type.EmptyTypes).Invoke(null);

                        // Schema is replaced here, before any row is read, so a later failure
                        // still leaves the new schema in place.
                        Schema = dbTypeType.GetProperties();

                        // Maps each col id to the property whose name equals that column's name;
                        // First throws if the emitted type has no such property.
                        Dictionary<int, PropertyInfo> colMap = colConfigs.ToDictionary(n => n.Key
                            , m => Schema.First(n => n.Name == m.Value.Item1));

                        var ctorInfo = dbTypeType.GetConstructor(Type.EmptyTypes);

                        // Consumes the rows start tag and moves onto the first row.
                        reader.ReadStartElement();

                        do
                        {
                            object rowItem = ctorInfo.Invoke(null);

                            // Consumes the row start tag and moves onto its first col.
                            reader.ReadStartElement();

                            do
                            {

                                int colId = int.Parse(reader.GetAttribute("id"));

                                string isDBNull = reader.GetAttribute("null");

                                // For a col that holds text, Read moves onto the text node so that
                                // reader.Value below is the cell value; a col marked null, or an
                                // empty element, stays where it is.
                                if (string.IsNullOrEmpty(isDBNull) && !reader.IsEmptyElement)
                                {
                                    reader.Read();
                                }

                                Type pType = colMap[colId].PropertyType;

                                // A Nullable<T> property is filled as T: for example a
                                // Nullable<Int32> column is parsed as Int32, and the boxed Int32
                                // is accepted by the Nullable property setter.
                                if (pType.IsGenericType && pType.GetGenericTypeDefinition() == typeof(Nullable<>))
                                {
                                    pType = pType.GetGenericArguments()[0];
                                }

                                if (pType.IsArray && pType.GetElementType() == typeof(byte))
                                {
                                    if (!string.IsNullOrEmpty(isDBNull))
                                    {
                                        colMap[colId].SetValue(rowItem, null, null);
                                    }
                                    else
                                    {
                                        colMap[colId].SetValue(rowItem, Convert.FromBase64String(reader.Value), null);
                                    }
                                }
                                else if (pType == typeof(TimeSpan))
                                {
                                    if (!string.IsNullOrEmpty(isDBNull))
                                    {
                                        colMap[colId].SetValue(rowItem, null, null);
                                    }
                                    else
                                    {
                                        colMap[colId].SetValue(rowItem, TimeSpan.Parse(reader.Value), null);
                                    }
                                }
                                else if (pType.IsPrimitive
                                    || pType == typeof(string)
                                    || pType == typeof(DateTime)
                                    )
                                {
                                    if (!string.IsNullOrEmpty(isDBNull))
                                    {
                                        colMap[colId].SetValue(rowItem, null, null);
                                    }
                                    else
                                    {
                                        // With a null provider, ChangeType parses with the current
                                        // culture; DateTime values go this way and are not read
                                        // with the fixed pattern Serialize writes.
                                        colMap[colId].SetValue(rowItem, Convert.ChangeType(reader.Value, pType, null), null);
                                    }
                                }
                                else
                                {
                                    // Only the kinds of value that Serialize can write are
                                    // handled; any other property type stops the read.
                                    throw new NotSupportedException();
                                }

                                // This leaves the text node, if there is one, so that
                                // ReadToNextSibling can find the next col.
                                if (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
                                {
                                    reader.Read();
                                }
                            }
                            while (reader.ReadToNextSibling("col"));

                            // A row is added only after every one of its col elements has been
                            // set.
                            outputArray.Add(rowItem);
                        }
                        while (reader.ReadToNextSibling("row"));

                        reader.ReadEndElement();
                    }
                    else
                    {
                        throw new InvalidOperationException("'datatable' element not found.");
                    }
                }
            }

            // Data is assigned only after the whole document is read, so an exception leaves the
            // previous Data unchanged.
            Data = outputArray;
        }
    }
}
