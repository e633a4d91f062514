/*
 * Saves a settings object's public properties to a file or stream and restores them. A class
 * attribute picks the format: key=value text in UTF-16, a BinaryFormatter dictionary, that
 * dictionary DES-encrypted after its IV and key, XML as elements or attributes, or indented JSON.
 * FileSettings works out its file path, defaults and skipped properties once in the constructor,
 * saves values as a name-to-value dictionary, and on load rebuilds that dictionary, fills gaps
 * with defaults and assigns it back through the indexer. SettingsBinder limits the types the
 * BinaryFormatter may bind while reading. ApplicationInitialization is a string-only variant that
 * allows one instance per file path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solmevel
{
    /// <summary>
    /// Derived classes declare settings as properties; which members exist is taken from
    /// GetProperties, and values are read and written through the DataEntity indexer.
    /// </summary>
    public abstract class FileSettings : DataEntity
    {
        /// <summary>
        /// Writes one "key=value" line per entry, with values turned to text by
        /// StringBuilder.Append; e.g. {A=1, B=x} gives "A=1", a newline, then "B=x" with no
        /// trailing newline. An empty dictionary gives an empty string.
        /// </summary>
        public static string Serialize(Dictionary<string, object> dic)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (dic.Count > 0)
            {
                // Keys are unique, so only the final entry matches this key and is written without
                // a line break.
                string empty = dic.Last().Key;
                foreach (KeyValuePair<string, object> item in dic)
                    if (item.Key == empty) stringBuilder.Append(item.Key).Append("=").Append(item.Value);
                    else stringBuilder.Append(item.Key).Append("=").Append(item.Value).AppendLine();
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Reverses Serialize, but every value comes back as a string. Lines without '=' are
        /// skipped, and a repeated key makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, object> Deserialize(string s)
        {
            StringReader stringReader = new StringReader(s);
            string record = stringReader.ReadLine();
            Dictionary<string, object> dic = new Dictionary<string, object>();
            while (record != null)
            {
                // Splitting into at most two parts keeps later '=' signs in the value: "Path=a=b"
                // gives key "Path" and value "a=b".
                string[] valuePairs = record.Split(new[] { '=' }, 2);
                if (valuePairs.Length == 2)
                    dic.Add(valuePairs[0], valuePairs[1]);
                record = stringReader.ReadLine();
            }
            return dic;
        }


        /// <summary>
        /// Full path of the settings file, fixed in the constructor and used by the parameterless
        /// SaveData and LoadData.
        /// </summary>
        private string prvFile;
        /// <summary>
        /// Without a SerializationAttribute on the class this keeps the enum's default value.
        /// </summary>
        private SerializationType prvSerializationType;
        private BinaryFormatter prvBinaryFormatter;
        /// <summary>
        /// Defaults by property name, each already prepared for its property type, so LoadData only
        /// calls GetValue.
        /// </summary>
        private Dictionary<string, DefaultAttribute> prvDefaultValues;
        /// <summary>
        /// Names of properties marked IgnoreSaving; SaveData leaves them out and LoadData does not
        /// reset them when they are absent.
        /// </summary>
        private List<string> prvIgnoredProperties;

        /// <summary>
        /// All reflection runs here once per instance, so the attributes of a class cannot change
        /// what later saves and loads do.
        /// </summary>
        public FileSettings()
        {
            prvBinaryFormatter = new BinaryFormatter { Binder = new SettingsBinder() };
            prvIgnoredProperties = new List<string>();
            prvDefaultValues = new Dictionary<string, DefaultAttribute>();

            String prnIniFile;
            Dictionary<string, PropertyInfo> properties = GetProperties();
            foreach (PropertyInfo prop in properties.Values)
            {
                // Only the first custom attribute of each property is examined, so an IgnoreSaving
                // or Default attribute counts only when it comes first.
                object[] attrs = prop.GetCustomAttributes(true);
                if (attrs.Length > 0)
                    if (attrs[0] is IgnoreSavingAttribute)
                        prvIgnoredProperties.Add(prop.Name);
                    else
                        if (attrs[0] is DefaultAttribute)
                        {
                            DefaultAttribute dAttr = (DefaultAttribute)attrs[0];
                            dAttr.Prepare(prop.PropertyType);
                            prvDefaultValues.Add(prop.Name, dAttr);
                        }
            }
            Type type = GetType();
            object[] atr = type.GetCustomAttributes(typeof(IniFileAttribute), true);
            // With no IniFile attribute the file is named after the application domain, usually
            // the executable name.
            if (atr.Length == 0)
                prnIniFile = AppDomain.CurrentDomain.FriendlyName;
            else
                prnIniFile = ((IniFileAttribute)atr[0]).FileName;

            atr = type.GetCustomAttributes(typeof(UserDependentAttribute), true);
            // Without UserDependent the file sits in the application base folder; e.g. base
            // "C:\App\" and name "Tool.exe" give "C:\App\Tool.exe.ini". With it, the attribute
            // builds the full path.
            if (atr.Length == 0)
                prnIniFile = AppDomain.CurrentDomain.BaseDirectory + prnIniFile + ".ini";
            else
                prnIniFile = ((UserDependentAttribute)atr[0]).GetFullPath(prnIniFile);
            prvFile = prnIniFile;

            atr = type.GetCustomAttributes(typeof(SerializationAttribute), true);
            if (atr.Length > 0)
                prvSerializationType = ((SerializationAttribute)atr[0]).SerializationType;
        }

        /// <summary>
        /// True only while LoadData assigns loaded values, so derived setters can tell loading from
        /// ordinary changes.
        /// </summary>
        protected bool IsLoading { get; private set; }

        /// <summary>
        /// Creates the folder part of the path, up to the last backslash, before opening the file.
        /// FileMode.Create truncates any existing file.
        /// </summary>
        virtual public void SaveData()
        {
            if (prvFile.Contains(@"\"))
                Directory.CreateDirectory(prvFile.Substring(0, prvFile.LastIndexOf(@"\")));
            using (FileStream fs = new FileStream(prvFile, FileMode.Create, FileAccess.Write, FileShare.None))
                SaveData(fs);
        }
        /// <summary>
        /// Collects the name of every entry the entity enumerates, minus ignored ones, and takes
        /// each value through the indexer.
        /// </summary>
        virtual public void SaveData(Stream stream)
        {
            Dictionary<string, object> dic = (from n in this
                                              where !prvIgnoredProperties.Any(m => m == n)
                                              select n).ToDictionary(n => n, n => this[n]);
            switch (prvSerializationType)
            {
                case SerializationType.Text:
                    // Encoding.Unicode writes UTF-16 with no byte order mark; the Text case of
                    // LoadData decodes with the same encoding.
                    byte[] b = Encoding.Unicode.GetBytes(Serialize(dic));
                    stream.Write(b, 0, b.Length);
                    break;
                case SerializationType.Binary:
                    prvBinaryFormatter.Serialize(stream, dic);
                    break;
                // A fresh IV and key are made for each save and written in clear as the first 16
                // bytes, IV then key. LoadData reads them back in that order, so the order of
                // these two writes must not change.
                case SerializationType.Encrypted:
                    DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                    desCrypto.KeySize = 64;
                    desCrypto.GenerateIV();
                    desCrypto.GenerateKey();
                    stream.Write(desCrypto.IV, 0, 8);
                    stream.Write(desCrypto.Key, 0, 8);
                    // Disposing the CryptoStream writes the final padded block; without it the
                    // encrypted data would be incomplete.
                    using (CryptoStream cs = new CryptoStream(stream, desCrypto.CreateEncryptor(), CryptoStreamMode.Write))
                        prvBinaryFormatter.Serialize(cs, dic);
                    break;
                case SerializationType.Xml:
                case SerializationType.Attribute:
                    // Every value goes under one "Settings" element; in Attribute mode values that
                    // convert to text become attributes of that element and the rest become child
                    // elements.
                    XElement root = new XElement("Settings");
                    foreach (KeyValuePair<string, object> item in dic)
                        WriteXmlMember(root, item.Key, item.Value, prvSerializationType == SerializationType.Attribute);
                    root.Save(stream);
                    break;
                case SerializationType.JsonType:
                    b = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dic, Newtonsoft.Json.Formatting.Indented));
                    stream.Write(b, 0, b.Length);
                    break;
            }
        }
        /// <summary>
        /// Hook called with each default value that LoadData uses, before any value is assigned
        /// through the indexer.
        /// </summary>
        virtual protected void Initialize(string propertyName, object value) { }
        /// <summary>
        /// A missing file is passed on as a null stream, which makes LoadData apply defaults.
        /// </summary>
        virtual public void LoadData()
        {
            if (File.Exists(prvFile))
                using (FileStream fs = new FileStream(prvFile, FileMode.Open, FileAccess.Read, FileShare.None))
                    LoadData(fs);
            else
                LoadData(null);

        }
        /// <summary>
        /// Builds a name-to-value dictionary from the stream, or uses defaults, then assigns every
        /// entry through the indexer with IsLoading set.
        /// </summary>
        virtual public void LoadData(Stream stream)
        {
            Dictionary<string, object> dic = null;
            if (stream != null)
                switch (prvSerializationType)
                {
                    case SerializationType.Text:
                        // Reads the whole stream into one buffer, so the stream must report its
                        // Length.
                        byte[] buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);
                        dic = Deserialize(Encoding.Unicode.GetString(buffer));
                        break;
                    case SerializationType.Binary:
                        dic = (Dictionary<string, object>)prvBinaryFormatter.Deserialize(stream);
                        break;
                    case SerializationType.Encrypted:
                        // Mirrors the Encrypted case of SaveData: the first eight bytes are the
                        // IV, the next eight the key, and the rest is decrypted and deserialized.
                        DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                        desCrypto.KeySize = 64;
                        buffer = new byte[8];
                        stream.Read(buffer, 0, 8);
                        desCrypto.IV = buffer;
                        buffer = new byte[8];
                        stream.Read(buffer, 0, 8);
                        desCrypto.Key = buffer;
                        using (CryptoStream cs = new CryptoStream(stream, desCrypto.CreateDecryptor(), CryptoStreamMode.Read))
                            dic = (Dictionary<string, object>)prvBinaryFormatter.Deserialize(cs);
                        break;
                    case SerializationType.Xml:
                    case SerializationType.Attribute:
                        // Unlike the other formats, XML is read per property, so each value is
                        // converted to its property's type; unknown elements are ignored.
                        XElement root = XElement.Load(stream);
                        dic = new Dictionary<string, object>();
                        foreach (PropertyInfo prop in GetProperties().Values)
                        {
                            bool found;
                            // The found flag separates an absent member from one stored as null,
                            // so absent members fall through to the defaults below.
                            object value = ReadXmlMember(root, prop.Name, prop.PropertyType, prvSerializationType == SerializationType.Attribute, out found);
                            if (found)
                                dic.Add(prop.Name, value);
                        }
                        break;
                    case SerializationType.JsonType:
                        // The JObject indexer returns null only for a missing name; a JSON null is
                        // a token, is kept, and converts to null or the type's default.
                        JObject json = JObject.Parse(new StreamReader(stream, Encoding.UTF8).ReadToEnd());
                        dic = new Dictionary<string, object>();
                        foreach (PropertyInfo prop in GetProperties().Values)
                            if (json[prop.Name] != null)
                                dic.Add(prop.Name, json[prop.Name].ToObject(prop.PropertyType));
                        break;
                }
            // Reached with no stream, or when the serialization type has no case above. Only
            // properties with a Default attribute are set here, each passed to Initialize first;
            // the others keep their current values.
            if (dic == null)
                dic = (from n in prvDefaultValues
                       select new
                       {
                           n.Key,
                           Value = n.Value.GetValue()
                       }).ToDictionary(n => n.Key, m => { Initialize(m.Key, m.Value); return m.Value; });
            else
            {
                Dictionary<string, PropertyInfo> properties = GetProperties();

                // Stored names that no longer match a property are dropped so the indexer is never
                // called with them.
                List<string> tmp = (from n in dic.Keys
                                    where !properties.ContainsKey(n)
                                    select n).ToList();
                foreach (string i in tmp)
                    dic.Remove(i);

                // Each property missing from the file gets its Default value, passed to
                // Initialize, or otherwise the type's default: zero-like for value types, null for
                // reference types. Ignored properties with no default are left untouched.
                foreach (PropertyInfo prop in properties.Values)
                    if (!dic.ContainsKey(prop.Name))
                        if (prvDefaultValues.ContainsKey(prop.Name))
                        {
                            DefaultAttribute def = prvDefaultValues[prop.Name];
                            object value = def.GetValue();
                            Initialize(prop.Name, value);
                            dic.Add(prop.Name, value);
                        }
                        else
                            if (!prvIgnoredProperties.Any(n => n == prop.Name))
                            {
                                object defaultValue = null;
                                if (prop.PropertyType.IsValueType)
                                    defaultValue = Activator.CreateInstance(prop.PropertyType);
                                dic.Add(prop.Name, defaultValue);
                            }

            }
            // IsLoading stays true only for the assignments; an exception from the indexer leaves
            // it set.
            IsLoading = true;
            foreach (string key in dic.Keys)
                this[key] = dic[key];
            IsLoading = false;
        }

        /// <summary>
        /// Sealed so derived settings classes cannot supply an instance this way; calling it always
        /// throws.
        /// </summary>
        protected sealed override DataEntity CreateInstance()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Values that a type converter writes to and reads from text, and the flags of a
        /// BitManager, are written as text; entities, collections and other objects are nested.
        /// </summary>
        private static bool IsXmlText(Type type)
        {
            // Unwrapping Nullable<T> makes int? follow the same rule as int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(string) || type == typeof(BitManager) || TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string));
        }

        private static string ToXmlText(object value)
        {
            // Bits are written in enumeration order as '1' or '0'; e.g. true, false, true gives
            // "101".
            if (value is BitManager)
                return new string(((BitManager)value).Select(n => n.Value ? '1' : '0').ToArray());
            // The invariant culture keeps numbers and dates readable whatever the machine's
            // culture.
            return TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
        }

        private static object FromXmlText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Builds a BitManager from the text length, and each bit's value comes from the
            // character at its Index: '1' is true, anything else false.
            if (type == typeof(BitManager))
            {
                BitManager bits = new BitManager((byte)text.Length, false);
                foreach (var bit in bits)
                    bit.Value = text[bit.Index] == '1';
                return bits;
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        /// <summary>
        /// In Attribute mode a non-null value that converts to text becomes an attribute of the
        /// parent; null and structured values always become a child element.
        /// </summary>
        private static void WriteXmlMember(XElement parent, string name, object value, bool attributes)
        {
            if (attributes && value != null && IsXmlText(value.GetType()))
                parent.SetAttributeValue(name, ToXmlText(value));
            else
            {
                XElement element = new XElement(name);
                WriteXmlContent(element, value, attributes);
                parent.Add(element);
            }
        }

        /// <summary>
        /// The order of the tests matters: string is enumerable and so are dictionaries and
        /// entities, so the text, entity and dictionary checks must come before the IEnumerable
        /// check.
        /// </summary>
        private static void WriteXmlContent(XElement element, object value, bool attributes)
        {
            // Null is written as null="true" so ReadXmlContent can return null before trying to
            // build an instance.
            if (value == null)
                element.SetAttributeValue("null", true);
            else if (IsXmlText(value.GetType()))
            {
                if (attributes)
                    element.SetAttributeValue("Value", ToXmlText(value));
                else
                    element.Value = ToXmlText(value);
            }
            else if (value is DataEntity)
            {
                DataEntity entity = (DataEntity)value;
                // Entity members are written by the keys the entity lists, and each value is read
                // through its indexer.
                foreach (string key in entity.ToList())
                    WriteXmlMember(element, key, entity[key], attributes);
            }
            else if (value is IDictionary)
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    // Each pair becomes an Item element with Key and Value members, which
                    // ReadXmlContent reads back in the same shape.
                    XElement item = new XElement("Item");
                    WriteXmlMember(item, "Key", entry.Key, attributes);
                    WriteXmlMember(item, "Value", entry.Value, attributes);
                    element.Add(item);
                }
            else if (value is IEnumerable)
                foreach (object n in (IEnumerable)value)
                {
                    // Items are written as content of the Item element, so in Attribute mode a
                    // text item becomes an Item with a Value attribute.
                    XElement item = new XElement("Item");
                    WriteXmlContent(item, n, attributes);
                    element.Add(item);
                }
            else
                foreach (PropertyInfo prop in value.GetType().GetProperties().Where(n => n.CanRead && n.CanWrite && n.GetIndexParameters().Length == 0))
                    WriteXmlMember(element, prop.Name, prop.GetValue(value, null), attributes);
        }

        /// <summary>
        /// An attribute wins over a child element of the same name; found is true when either
        /// exists, even if the element holds null.
        /// </summary>
        private static object ReadXmlMember(XElement parent, string name, Type type, bool attributes, out bool found)
        {
            XAttribute attribute = parent.Attribute(name);
            XElement element = parent.Element(name);
            found = attribute != null || element != null;
            if (attribute != null)
                return FromXmlText(attribute.Value, type);
            return element == null ? null : ReadXmlContent(element, type, attributes);
        }

        private static object ReadXmlContent(XElement element, Type type, bool attributes)
        {
            bool found;
            // Casting a missing XAttribute to bool? gives null, so only an explicit null="true"
            // returns null.
            if ((bool?)element.Attribute("null") == true)
                return null;
            // In Attribute mode text is taken from the Value attribute; a missing attribute gives
            // a null string to the converter.
            if (IsXmlText(type))
                return FromXmlText(attributes ? (string)element.Attribute("Value") : element.Value, type);
            // Every structured type must be creatable with a public parameterless constructor, or
            // Activator throws.
            object result = Activator.CreateInstance(type);
            if (result is DataEntity)
            {
                DataEntity entity = (DataEntity)result;
                // Only writable properties are read back, and absent members leave the new
                // entity's own values as they are.
                foreach (PropertyInfo prop in entity.GetProperties().Values.Where(n => n.CanWrite))
                {
                    object value = ReadXmlMember(element, prop.Name, prop.PropertyType, attributes, out found);
                    if (found)
                        entity[prop.Name] = value;
                }
            }
            else if (result is IDictionary)
            {
                // Key and value types come from the type's IDictionary<,> interface; First throws
                // when the dictionary type does not implement it.
                Type[] arguments = type.GetInterfaces().First(n => n.IsGenericType && n.GetGenericTypeDefinition() == typeof(IDictionary<,>)).GetGenericArguments();
                foreach (XElement item in element.Elements("Item"))
                    ((IDictionary)result).Add(ReadXmlMember(item, "Key", arguments[0], attributes, out found),
                                              ReadXmlMember(item, "Value", arguments[1], attributes, out found));
            }
            else if (result is IEnumerable)
            {
                // Collections are filled through ICollection<T>.Add found by reflection, so the
                // type must implement ICollection<T>; items are converted to T one at a time.
                Type itemType = type.GetInterfaces().First(n => n.IsGenericType && n.GetGenericTypeDefinition() == typeof(ICollection<>)).GetGenericArguments()[0];
                MethodInfo add = typeof(ICollection<>).MakeGenericType(itemType).GetMethod("Add");
                foreach (XElement item in element.Elements("Item"))
                    add.Invoke(result, new[] { ReadXmlContent(item, itemType, attributes) });
            }
            else
                foreach (PropertyInfo prop in type.GetProperties().Where(n => n.CanRead && n.CanWrite && n.GetIndexParameters().Length == 0))
                {
                    object value = ReadXmlMember(element, prop.Name, prop.PropertyType, attributes, out found);
                    if (found)
                        prop.SetValue(result, value, null);
                }
            return result;
        }
    }

    /// <summary>
    /// Lets the settings' BinaryFormatter read only what settings are made of: enums, the
    /// framework's primitives, strings, dates, times, nullables and collections, and the types of
    /// the program's own assemblies. Any other type in a settings file is refused.
    /// </summary>
    internal sealed class SettingsBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Passing true makes Type.GetType throw when the type cannot be found, so an
            // unresolved name fails the read.
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            if (!IsAllowed(type))
                throw new SerializationException("The type '" + type.FullName + "' is not allowed in settings.");
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            // An array is judged by its element type, e.g. string[] is allowed because string is.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            // Every generic argument must pass too: Dictionary<string, object> passes, while
            // List<Process> fails because Process is in System.dll but outside the listed types
            // and namespaces.
            if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
                return false;
            // Enums pass before the assembly check, so framework enums are allowed as well.
            if (type.IsEnum)
                return true;
            if (type.Assembly == typeof(object).Assembly || type.Assembly == typeof(Uri).Assembly)
                return type.IsPrimitive || type == typeof(object) || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan)
                    || type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections.ObjectModel"
                    || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>));
            // Types from any other assembly are allowed unless it was loaded from the global
            // assembly cache.
            return !type.Assembly.GlobalAssemblyCache;
        }
    }

    /// <summary>
    /// String-only settings store: every property value is kept as text in prvList, and derived
    /// properties reach it through GetValue and SetValue.
    /// </summary>
    [Obsolete("Use FileSettings Instead")]
    public class ApplicationInitialization
    {
        /// <summary>
        /// Guards SyncObjects, the process-wide list of file paths in use, so at most one instance
        /// exists per settings file.
        /// </summary>
        private static object SyncObject = new object();
        private static List<String> SyncObjects = new List<string>();

        private Dictionary<string, string> prvList;
        private string prvFile;
        /// <summary>
        /// With prvOnline set each change is saved at once; otherwise prvHasChanged records that
        /// SaveData has something to write.
        /// </summary>
        private bool prvOnline, prvHasChanged;

        private BinaryFormatter prvBinaryFormatter;
        private SerializationType prvSerializationType;
        private Type prvType;
        /// <summary>
        /// Same key=value line format as FileSettings.Serialize, for string values.
        /// </summary>
        public static string Serialize(Dictionary<string, string> dic)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (dic.Count > 0)
            {
                string empty = dic.Last().Key;
                foreach (KeyValuePair<string, string> item in dic)
                    if (item.Key == empty) stringBuilder.Append(item.Key).Append("=").Append(item.Value);
                    else stringBuilder.Append(item.Key).Append("=").Append(item.Value).AppendLine();
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Same parsing as FileSettings.Deserialize: split on the first '=', skip lines without
        /// one, throw on repeated keys.
        /// </summary>
        public static Dictionary<string, string> Deserialize(string s)
        {
            StringReader stringReader = new StringReader(s);
            string record = stringReader.ReadLine();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            while (record != null)
            {
                string[] valuePairs = record.Split(new[] { '=' }, 2);
                if (valuePairs.Length == 2)
                    dic.Add(valuePairs[0], valuePairs[1]);
                record = stringReader.ReadLine();
            }
            return dic;
        }
        protected ApplicationInitialization() : this(false) { }

        /// <summary>
        /// Builds the file path, claims it in SyncObjects under the lock, then loads; a second
        /// instance for the same path throws after the lock is released.
        /// </summary>
        protected ApplicationInitialization(bool online)
        {
            bool exists = false;
            string prnIniFile;
            lock (SyncObject)
            {
                Type type = GetType();
                prvType = type;
                object[] atr = type.GetCustomAttributes(typeof(IniFileAttribute), true);
                if (atr.Length == 0)
                    prnIniFile = AppDomain.CurrentDomain.FriendlyName;
                else
                    prnIniFile = ((IniFileAttribute)atr[0]).FileName;

                atr = type.GetCustomAttributes(typeof(UserDependentAttribute), true);
                // Without UserDependent the path is only the file name plus ".ini", so it is
                // resolved against the current directory.
                if (atr.Length == 0)
                    prnIniFile += ".ini";
                else
                    prnIniFile = ((UserDependentAttribute)atr[0]).GetFullPath(prnIniFile);
                this.prvFile = prnIniFile;

                atr = type.GetCustomAttributes(typeof(SerializationAttribute), true);
                if (atr.Length > 0)
                    prvSerializationType = ((SerializationAttribute)atr[0]).SerializationType;

                if (SyncObjects.Contains(prvFile))
                    exists = true;
                else
                    SyncObjects.Add(prvFile);
            }
            if (exists)
                throw new Exception("Another instance of this class already exists.");

            prvBinaryFormatter = new BinaryFormatter { Binder = new SettingsBinder() };
            this.prvOnline = online;
            LoadData();
        }

        /// <summary>
        /// Writes only when online or when something changed. Xml, Attribute and JsonType have no
        /// case here, so with them the file is created empty.
        /// </summary>
        public void SaveData()
        {
            if (prvOnline || prvHasChanged)
            {
                if (prvFile.Contains(@"\"))
                    Directory.CreateDirectory(prvFile.Substring(0, prvFile.LastIndexOf(@"\")));
                using (FileStream fs = new FileStream(prvFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    switch (prvSerializationType)
                    {
                        case SerializationType.Text:
                            byte[] b = Encoding.Unicode.GetBytes(Serialize(prvList));
                            fs.Write(b, 0, b.Length);
                            break;
                        case SerializationType.Binary:
                            prvBinaryFormatter.Serialize(fs, prvList);
                            break;
                        case SerializationType.Encrypted:
                            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                            desCrypto.KeySize = 64;
                            desCrypto.GenerateIV();
                            desCrypto.GenerateKey();
                            // Same layout as FileSettings: IV, then key, then the encrypted
                            // dictionary.
                            fs.Write(desCrypto.IV, 0, 8);
                            fs.Write(desCrypto.Key, 0, 8);
                            using (CryptoStream cs = new CryptoStream(fs, desCrypto.CreateEncryptor(), CryptoStreamMode.Write))
                                prvBinaryFormatter.Serialize(cs, prvList);
                            break;
                    }
            }
        }

        /// <summary>
        /// A missing file, or a format without a case, leaves prvList null, and it is then rebuilt
        /// from defaults.
        /// </summary>
        public void LoadData()
        {
            prvList = null;
            if (File.Exists(prvFile))
                using (FileStream fs = new FileStream(prvFile, FileMode.Open, FileAccess.Read, FileShare.None))
                    switch (prvSerializationType)
                    {
                        case SerializationType.Text:
                            byte[] buffer = new byte[fs.Length];
                            fs.Read(buffer, 0, buffer.Length);
                            prvList = Deserialize(Encoding.Unicode.GetString(buffer));
                            break;
                        case SerializationType.Binary:
                            prvList = (Dictionary<string, string>)prvBinaryFormatter.Deserialize(fs);
                            break;
                        case SerializationType.Encrypted:
                            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                            desCrypto.KeySize = 64;
                            buffer = new byte[8];
                            fs.Read(buffer, 0, 8);
                            desCrypto.IV = buffer;
                            buffer = new byte[8];
                            fs.Read(buffer, 0, 8);
                            desCrypto.Key = buffer;
                            using (CryptoStream cs = new CryptoStream(fs, desCrypto.CreateDecryptor(), CryptoStreamMode.Read))
                                prvList = (Dictionary<string, string>)prvBinaryFormatter.Deserialize(cs);
                            break;
                    }
            // GetProperties with no flags returns public instance properties only; each gets an
            // entry below.
            PropertyInfo[] properties = prvType.GetProperties();

            if (prvList == null)
                prvList = new Dictionary<string, string>();

            // Removing stored names with no matching property marks the data as changed, so the
            // next SaveData writes the smaller set.
            List<string> tmp = (from n in prvList
                                where !properties.Any(m => m.Name == n.Key)
                                select n.Key).ToList();
            foreach (string i in tmp)
            {
                prvList.Remove(i);
                prvHasChanged = true;
            }

            foreach (PropertyInfo prop in properties)
                if (!prvList.ContainsKey(prop.Name))
                {
                    // A missing property gets its Default value as text, or an empty string when
                    // it has none.
                    object[] atrDef = prop.GetCustomAttributes(typeof(DefaultAttribute), true);
                    if (atrDef.Length == 0)
                        prvList.Add(prop.Name, "");
                    else
                    {
                        DefaultAttribute d = (DefaultAttribute)atrDef[0];
                        d.Prepare(prop.PropertyType);
                        prvList.Add(prop.Name, d.GetValue().ToString());
                    }
                    prvHasChanged = true;
                }
        }
        /// <summary>
        /// The indexer throws when the key is absent; after LoadData every public property has a
        /// key, so accessors always find theirs.
        /// </summary>
        private void SetValue(string key, string value)
        {
            if (prvList[key] != value)
            {
                prvList[key] = value;
                if (prvOnline)
                    SaveData();
                else
                    prvHasChanged = true;
            }
        }
        private string GetValue(string key)
        {
            string result = null;
            if (prvList.ContainsKey(key))
                result = prvList[key];
            return result;
        }

        /// <summary>
        /// NoInlining keeps this method's own stack frame, so frame 1 is the property accessor that
        /// called it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetValue(string value)
        {
            StackFrame frame = new StackFrame(1);
            System.Reflection.MethodBase method = frame.GetMethod();
            // The text after the first underscore is the property name: "set_Width" gives "Width".
            // A name without '_' gives IndexOf -1, so the whole name is used.
            string name = method.Name.Substring(method.Name.IndexOf('_') + 1);
            SetValue(name, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetValue()
        {
            StackFrame frame = new StackFrame(1);
            System.Reflection.MethodBase method = frame.GetMethod();
            string name = method.Name.Substring(method.Name.IndexOf('_') + 1);
            // Returns null when no entry has that name.
            return GetValue(name);
        }
        /// <summary>
        /// Resets every property to its Default text or an empty string and marks the data as
        /// changed; nothing is written until SaveData runs.
        /// </summary>
        public void Rebuild()
        {
            lock (this)
            {
                prvList.Clear();
                PropertyInfo[] properties = prvType.GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    object[] atrDef = prop.GetCustomAttributes(typeof(DefaultAttribute), true);
                    if (atrDef.Length == 0)
                        prvList.Add(prop.Name, "");
                    else
                    {
                        DefaultAttribute d = (DefaultAttribute)atrDef[0];
                        d.Prepare(prop.PropertyType);
                        prvList.Add(prop.Name, d.GetValue().ToString());
                    }
                    prvHasChanged = true;
                }
            }
        }
    }
}
