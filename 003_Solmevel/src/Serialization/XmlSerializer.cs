/*
 * Turns objects into XML and back by reflecting over mapping attributes on their types and
 * properties. Each public Serialize or Deserialize call gets a TypeProfile for the root type from
 * a lock-guarded static cache. The profile then recurses through the object graph, creating or
 * reusing profiles for nested property, array and list item types. Attribute-mapped properties
 * become XML attributes, element-mapped properties become child elements sorted by Order, a
 * content-mapped property becomes the element's text, and IList types repeat one item element per
 * entry. While recursing, each profile records per thread the profile that led to it, so formatter
 * and parser lookups can climb to enclosing types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using Solmevel;
using Solmevel.Formatting;


namespace Solmevel.Serialization
{
    /// <summary>
    /// Public entry point; it holds no instance state, so every instance shares the same static
    /// profile cache and the same reflection results per type.
    /// </summary>
    public class XmlSerializer
    {
        /// <summary>
        /// Cache from CLR type to its profile, shared across all serializer instances and threads;
        /// every read and insert goes through the lock in TypeProfile.Create. The 50 is only the
        /// initial capacity.
        /// </summary>
        private static readonly Dictionary<Type, TypeProfile> Profiles = new Dictionary<Type, TypeProfile>(50);

        /// <summary>
        /// The profile comes from the runtime type of graph, not a declared type, so the root
        /// element name is that of the concrete class. Disposing the XmlWriter at the end of the
        /// using block flushes what was written.
        /// </summary>
        public void Serialize(TextWriter textWriter, object graph)
        {
            if (textWriter == null) throw new ArgumentNullException("stream");
            if (graph == null) throw new ArgumentNullException("graph");
            Type type = graph.GetType();
            var profile = TypeProfile.Create(type);
            using (var writer = XmlWriter.Create(textWriter))
            {
                // The declaration is emitted as a processing instruction named xml, which must
                // come before the root element the profile writes next.
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                profile.WriteXml(writer, graph);
            }
        }

        /// <summary>
        /// Same sequence as the TextWriter overload, but checks first that the stream accepts
        /// writes.
        /// </summary>
        public void Serialize(Stream stream, object graph)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (!stream.CanWrite) throw new InvalidOperationException("Stream is not writable");
            if (graph == null) throw new ArgumentNullException("graph");
            Type type = graph.GetType();
            var profile = TypeProfile.Create(type);
            using (var writer = XmlWriter.Create(stream))
            {
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                profile.WriteXml(writer, graph);
            }
        }

        /// <summary>
        /// Wraps the string and delegates to the TextReader overload, so schema validation and root
        /// lookup are identical.
        /// </summary>
        public T Deserialize<T>(string xml) where T : class
        {
            using (var textReader = new StringReader(xml))
                return this.Deserialize<T>(textReader);
        }


        /// <summary>
        /// The profile is built from typeof(T), not from the document, so T must be the root's
        /// mapped type or an abstract base that lists the root's concrete type as a derived type.
        /// </summary>
        public T Deserialize<T>(TextReader textReader) where T : class
        {
            if (textReader == null) throw new ArgumentNullException("stream");
            Type type = typeof(T);
            var profile = TypeProfile.Create(type);
            // Skipping whitespace and comments matters: the reading code expects each Read to land
            // on the next element, text or end tag, with no whitespace nodes in between.
            var settings = new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                ValidationType = ValidationType.Schema
            };
            // The schema array is filled only for non-abstract types, so for an abstract T the
            // property is null and the empty array lets the loop do nothing.
            var schemas = profile.XmlSchemaRefrences ?? new XmlSchemaReferenceAttribute[0];
            // Each attribute's SchemaContent is parsed as schema text and added to the reader
            // settings. With a null validation handler, a malformed schema surfaces as an
            // exception from XmlSchema.Read.
            foreach (var item in schemas.Cast<XmlSchemaReferenceAttribute>())
            {
                using (var textReaderSchema = new StringReader(item.SchemaContent))
                {
                    settings.Schemas.Add(XmlSchema.Read(textReaderSchema, null));
                }
            }
            object instance = null;
            using (var reader = XmlReader.Create(textReader, settings))
            {
                // Moves to the first element at this level whose name equals the root name; if
                // none is found, the call fails with the expected name in the message.
                if (reader.ReadToNextSibling(profile.ElementName))
                    instance = profile.GetObject(reader);
                else
                    throw new InvalidOperationException(string.Concat("Node '", profile.ElementName, "' not found."));
            }
            // The as cast yields null rather than throwing if the built object is not a T.
            return instance as T;
        }

        /// <summary>
        /// Mirrors the TextReader overload line for line, except that it checks CanRead and hands
        /// the stream straight to XmlReader.Create.
        /// </summary>
        public T Deserialize<T>(Stream stream) where T : class
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (!stream.CanRead) throw new InvalidOperationException("Stream is not writable");
            Type type = typeof(T);
            var profile = TypeProfile.Create(type);
            var settings = new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                ValidationType = ValidationType.Schema
            };
            var schemas = profile.XmlSchemaRefrences ?? new XmlSchemaReferenceAttribute[0];
            foreach (var item in schemas.Cast<XmlSchemaReferenceAttribute>())
            {
                using (var textReader = new StringReader(item.SchemaContent))
                {
                    settings.Schemas.Add(XmlSchema.Read(textReader, null));
                }
            }
            object instance = null;
            using (var reader = XmlReader.Create(stream, settings))
            {
                if (reader.ReadToNextSibling(profile.ElementName))
                    instance = profile.GetObject(reader);
                else
                    throw new InvalidOperationException(string.Concat("Node '", profile.ElementName, "' not found."));
            }
            return instance as T;
        }
        /// <summary>
        /// Cached reflection snapshot for one type: its element name, mapped properties,
        /// constructor, list item type and formatter registrations. It also holds the recursive
        /// writer and reader. One instance serves every thread, so apart from the per-thread parent
        /// map its fields are set once in the constructor.
        /// </summary>
        private class TypeProfile
        {
            /// <summary>
            /// Used both when writing and when parsing DateTime values, so both sides must agree on
            /// it. Seven f digits keep full tick precision. In a custom format, slash and colon are
            /// the culture's date and time separators.
            /// </summary>
            private const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss.fffffff";

            /// <summary>
            /// Construction happens inside the lock, so a type is profiled at most once. If the
            /// constructor throws, nothing is added and a later call tries again. The constructor
            /// never calls Create, so no lock is taken twice on this path.
            /// </summary>
            public static TypeProfile Create(Type type)
            {
                TypeProfile profile = null;
                lock (Profiles)
                {
                    if (Profiles.ContainsKey(type))
                    {
                        profile = Profiles[type];
                    }
                    else
                    {
                        profile = new TypeProfile(type);
                        Profiles.Add(type, profile);
                    }
                }
                return profile;
            }
            readonly Type prvType;
            /// <summary>
            /// Element type of an array, or T of IList&lt;T&gt; for list types; left null for other
            /// types.
            /// </summary>
            readonly Type prvItemType;
            /// <summary>
            /// True only when the type implements both IList&lt;T&gt; and the non-generic IList.
            /// Arrays set prvItemType but leave this false.
            /// </summary>
            readonly bool prvIsList;
            /// <summary>
            /// Parameterless constructor, public or not. It stays null when there is none, which
            /// only matters when an instance must actually be built while reading.
            /// </summary>
            readonly ConstructorInfo prvConstructor;
            readonly XmlSerializableAttribute prvSerilizableAttribute;
            readonly XmlSchemaReferenceAttribute[] prvXmlSchemaReferences;
            readonly XmlNamespaceAttribute[] prvXmlNamespaces;
            /// <summary>
            /// Keyed by the exact target type from each TypeFormatterParserAttribute on the class.
            /// It is consulted for property types when the property has no formatter of its own.
            /// </summary>
            readonly Dictionary<Type, ICustomFormatterParser> prvCustomFormatterParsers;
            /// <summary>
            /// For each mapped attribute or element property: Item1 is true when there is no public
            /// setter, and Item2 is the mapping attribute with its name, Order and formatter.
            /// </summary>
            readonly Dictionary<PropertyInfo, Multi<bool, XmlEntityAttribute>> prvProperties;
            /// <summary>
            /// Filled only for abstract types; maps each concrete class to the xsi:type value used
            /// for it.
            /// </summary>
            readonly XmlDerivedTypeAttribute[] prvDerivedTypes;
            /// <summary>
            /// At most one property per type may be content-mapped; the constructor throws on a
            /// second.
            /// </summary>
            readonly PropertyInfo prvContentProperty;
            readonly XmlElementContentAttribute prvContentAttribute;
            /// <summary>
            /// Reads all mapping attributes once and enforces the mapping rules, throwing
            /// InvalidOperationException on any violation. Abstract types record only their derived
            /// types; properties, constructor, schemas and namespaces are left unset for them.
            /// </summary>
            private TypeProfile(Type type)
            {
                // Rejects object, interfaces and value types before any attribute is read, with
                // NotSupportedException.
                if (type == typeof(object) || type.IsInterface || type.IsValueType) throw new NotSupportedException();
                prvType = type;
                var attributes = type.GetCustomAttributes(true);
                // ToDictionary throws ArgumentException if two TypeFormatterParserAttribute
                // entries name the same TargetType.
                prvCustomFormatterParsers = attributes.Where(n => n is TypeFormatterParserAttribute).Cast<TypeFormatterParserAttribute>().ToDictionary(n => n.TargetType, m => m.FormatterParser);
                prvSerilizableAttribute = attributes.FirstOrDefault(n => n is XmlSerializableAttribute) as XmlSerializableAttribute;
                if (prvSerilizableAttribute == null) throw new InvalidOperationException(string.Concat("The type '", type.FullName, "' must be marked with XmlSerializableAttribute."));
                // Fills in a default name on the attribute instance. EncodeLocalName escapes
                // characters not allowed in XML names; for example, the backtick in List`1 becomes
                // _x0060_, giving List_x0060_1.
                if (prvSerilizableAttribute.Name == null) prvSerilizableAttribute.Name = XmlConvert.EncodeLocalName(type.Name);
                if (type.IsAbstract)
                {
                    prvDerivedTypes = attributes.Where(n => n is XmlDerivedTypeAttribute).Cast<XmlDerivedTypeAttribute>().ToArray();
                }
                else
                {
                    // Arrays only record their element type here; list detection applies to other
                    // types.
                    if (type.IsArray)
                        prvItemType = type.GetElementType();
                    else
                    {
                        // Example: List<int> implements IList<int> and IList, so it becomes a list
                        // with item type int. A type implementing only IList<T> is not treated as
                        // a list.
                        var iface = type.GetInterfaces().FirstOrDefault(n => n.IsGenericType && n.GetGenericTypeDefinition() == typeof(IList<>));
                        if (iface != null && typeof(IList).IsAssignableFrom(type))
                        {
                            prvItemType = iface.GetGenericArguments()[0];
                            prvIsList = true;
                        }
                    }
                    // NonPublic is included, so a private or protected parameterless constructor
                    // is accepted as well.
                    prvConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.DefaultBinder, Type.EmptyTypes, null);
                    prvXmlSchemaReferences = attributes.Where(n => n is XmlSchemaReferenceAttribute).Cast<XmlSchemaReferenceAttribute>().ToArray();
                    prvXmlNamespaces = attributes.Where(n => n is XmlNamespaceAttribute).Cast<XmlNamespaceAttribute>().ToArray();
                    prvProperties = new Dictionary<PropertyInfo, Multi<bool, XmlEntityAttribute>>();
                    // GetProperties without flags returns public properties; non-public ones are
                    // never mapped, whatever attributes they carry.
                    var ps = type.GetProperties();
                    foreach (var property in ps)
                    {
                        attributes = property.GetCustomAttributes(true);
                        // A property may carry at most one of the three mapping attributes.
                        // Properties with none are ignored both when writing and when reading.
                        int count = attributes.Count(n => n is XmlElementAttribute || n is XmlAttributeAttribute || n is XmlElementContentAttribute);
                        if (count > 1)
                        {
                            throw new InvalidOperationException("You must mark the propety with either XmlElementAttribute or XmlAttributeAttribute or XmlElementContentAttribute");
                        }
                        if (count > 0)
                        {
                            // Element and attribute mappings share the XmlEntityAttribute base. A
                            // null result here means the single marker is the content attribute.
                            var entryType = attributes.FirstOrDefault(n => n is XmlElementAttribute || n is XmlAttributeAttribute) as XmlEntityAttribute;
                            if (entryType == null)
                            {
                                if (prvContentProperty == null)
                                {
                                    prvContentAttribute = attributes.First(n => n is XmlElementContentAttribute) as XmlElementContentAttribute;
                                    prvContentProperty = property;
                                }
                                else
                                    throw new InvalidOperationException("Only one property with XmlElementContentAttribute is allowed.");
                            }
                            else
                            {
                                // The default name is the property name, written back into the
                                // attribute instance so later FullName lookups see it.
                                if (entryType.Name == null)
                                    entryType.Name = property.Name;
                                // A property counts as read-only if it has no setter or its setter
                                // is not public, since GetSetMethod() returns only public setters.
                                // While reading, such a property's current value is filled in
                                // place instead of being replaced.
                                var readOnly = false;
                                if (property.CanWrite)
                                {
                                    if (property.GetSetMethod() == null)
                                    {
                                        readOnly = true;
                                    }
                                }
                                else
                                {
                                    readOnly = true;
                                }
                                prvProperties.Add(property, Multi.Create(readOnly, entryType));
                            }
                        }
                    }
                    // A list type writes its items as child elements, which would clash with text
                    // content.
                    if (prvIsList && prvContentAttribute != null)
                        throw new InvalidOperationException("An IList implemented object can not have content property.");
                    // Attribute properties may sit beside the content property, but element
                    // properties may not, since the element's only child is text.
                    if (prvContentAttribute != null && prvProperties.Any(n => n.Value.Item2.IsElement))
                        throw new InvalidOperationException("A content oriented type can not have element property.");
                    // Names must be unique across attribute and element properties together. For
                    // example, an attribute and an element that both resolve to FullName Id are
                    // rejected here.
                    var duplicate = prvProperties.GroupBy(n => n.Value.Item2.FullName).Select(n => new { Name = n.Key, Count = n.Count() }).FirstOrDefault(n => n.Count > 1);
                    if (duplicate != null)
                        throw new InvalidOperationException(string.Concat("Duplicate element name '", duplicate.Name, "'"));
                }
            }

            /// <summary>
            /// Looks up the exact property type in this profile's registrations first, then asks
            /// the parent recorded for the current thread, and so on up the chain. It returns null
            /// once the root, whose parent is null, has no entry either.
            /// </summary>
            private ICustomFormatterParser GetCustomFormatterParser(Type type)
            {
                if (prvCustomFormatterParsers.ContainsKey(type))
                {
                    return prvCustomFormatterParsers[type];
                }
                else
                {
                    // Parent must already be set for this thread, which WriteXml and GetObject do
                    // on entry. When a profile recurses into itself, it keeps the earlier parent,
                    // so the chain never points at itself.
                    var p = Parent;
                    return p == null ? null : p.GetCustomFormatterParser(type);
                }
            }

            /// <summary>
            /// Name of the element that represents this type, taken from its
            /// XmlSerializableAttribute after the constructor filled in any default.
            /// </summary>
            public string ElementName
            {
                get
                {
                    return prvSerilizableAttribute.FullName;
                }
            }
            /// <summary>
            /// Keyed by managed thread id so that concurrent calls sharing one cached profile keep
            /// separate parent links. Entries are overwritten on later calls and never removed.
            /// </summary>
            private readonly Dictionary<int, TypeProfile> prvParents = new Dictionary<int, TypeProfile>();
            private TypeProfile Parent
            {
                get
                {
                    // The getter takes no lock and throws KeyNotFoundException if this thread has
                    // never set a parent on this profile.
                    return prvParents[Thread.CurrentThread.ManagedThreadId];
                }
                set
                {
                    lock (prvParents)
                    {
                        if (prvParents.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                        {
                            prvParents[Thread.CurrentThread.ManagedThreadId] = value;
                        }
                        else
                        {
                            prvParents.Add(Thread.CurrentThread.ManagedThreadId, value);
                        }
                    }
                }
            }
            /// <summary>
            /// Writes the root element with namespace declarations from XmlNamespaceAttribute, then
            /// the object's body inside it.
            /// </summary>
            public void WriteXml(XmlWriter writer, object obj)
            {
                writer.WriteStartElement(ElementName);
                foreach (var item in prvXmlNamespaces)
                {
                    // With a prefix, the declaration is written as xmlns:prefix in the reserved
                    // xmlns namespace; without one, it declares the default namespace.
                    if (item.Prefix != null)
                        writer.WriteAttributeString("xmlns", item.Prefix, "http://www.w3.org/2000/xmlns/", item.Namespace);
                    else
                        writer.WriteAttributeString("xmlns", item.Namespace);
                }
                // The root element is already open, so true stops a second start tag. elementName
                // is not used when startElementAdded is true.
                WriteXml(writer, obj, ElementName, true, prvSerilizableAttribute, null);
                writer.WriteEndElement();
            }
            /// <summary>
            /// Recursive writer. elementName is used only when startElementAdded is false;
            /// propertyElement supplies the list container and item names; parent is the profile
            /// whose property led here. A null obj writes nothing, not even an empty element, so
            /// null array entries vanish from the output.
            /// </summary>
            private void WriteXml(XmlWriter writer, object obj, string elementName, bool startElementAdded, IListSpecific propertyElement, TypeProfile parent)
            {
                // The parent is recorded before the null check, so formatter lookups in this call
                // see the enclosing profile.
                if (parent != this)
                    Parent = parent;
                if (obj == null)
                    return;

                if (!startElementAdded)
                    writer.WriteStartElement(elementName);
                // The concrete class must itself be listed: First throws when no
                // XmlDerivedTypeAttribute names the exact runtime type, even if a listed base
                // class matches.
                if (prvType.IsAbstract)
                {
                    var t = obj.GetType();
                    var att = prvDerivedTypes.First(n => n.DerivedClassType == t);
                    // Binds the xsi prefix to the XML Schema instance namespace so the reader can
                    // find the concrete type through the qualified name xsi:type.
                    writer.WriteAttributeString("xsi", "type", XmlSchema.InstanceNamespace, att.XmlSchemaType);
                    var profile = Create(t);
                    // The derived profile gets null as its element name and true for
                    // startElementAdded, so its properties are written inside the element this
                    // call has already opened.
                    profile.WriteXml(writer, obj, null, true, propertyElement, this);
                }
                else
                {
                    // Attributes are written first because the writer accepts attributes only
                    // before any child content. Null values are skipped, so the attribute is
                    // absent. Formatters are tried in order: the property's own, then a type-level
                    // one found through the parent chain, then plain ToString for simple types;
                    // anything else throws.
                    foreach (var item in prvProperties.Where(n => !n.Value.Item2.IsElement).OrderBy(n => n.Value.Item2.Order))
                    {
                        string value = null;
                        var v = item.Key.GetValue(obj, null);
                        if (v == null)
                            continue;

                        var cfp = item.Value.Item2.FormatterParserInstance;
                        if (cfp != null)
                        {
                            value = cfp.Format(item.Value.Item2.Formatting, v, null);
                        }
                        else
                        {
                            cfp = GetCustomFormatterParser(item.Key.PropertyType);
                            if (cfp != null)
                            {
                                value = cfp.Format(item.Value.Item2.Formatting, v, null);
                            }
                            else
                            {
                                if (IsSimpleType(item.Key.PropertyType))
                                {
                                    if (v is DateTime)
                                        value = ((DateTime)v).ToString(DateTimeFormat);
                                    else
                                        value = v.ToString();
                                }
                                else
                                {
                                    throw new InvalidOperationException("Invalid Type.");
                                }
                            }
                        }
                        writer.WriteAttributeString(item.Value.Item2.FullName, value);
                    }
                    // Element properties are written in Order; the reader rejects elements whose
                    // Order goes down, so this sort keeps the output readable.
                    foreach (var item in prvProperties.Where(n => n.Value.Item2.IsElement).OrderBy(n => n.Value.Item2.Order))
                    {
                        var element = item.Value.Item2 as XmlElementAttribute;
                        var v = item.Key.GetValue(obj, null);
                        if (v == null)
                            continue;

                        var cfp = element.FormatterParserInstance;
                        if (cfp != null)
                        {
                            writer.WriteStartElement(element.FullName);
                            writer.WriteString(cfp.Format(element.Formatting, v, null));
                            writer.WriteEndElement();
                        }
                        else
                        {
                            cfp = GetCustomFormatterParser(item.Key.PropertyType);
                            if (cfp != null)
                            {
                                writer.WriteStartElement(element.FullName);
                                writer.WriteString(cfp.Format(element.Formatting, v, null));
                                writer.WriteEndElement();
                            }
                            else
                            {
                                if (IsSimpleType(item.Key.PropertyType))
                                {
                                    writer.WriteStartElement(element.FullName);
                                    if (v is DateTime)
                                        writer.WriteString(((DateTime)v).ToString(DateTimeFormat));
                                    else
                                        writer.WriteString(v.ToString());
                                    writer.WriteEndElement();
                                }
                                else
                                    if (item.Key.PropertyType.IsArray)
                                    {
                                        writer.WriteStartElement(element.FullName);
                                        var itemType = item.Key.PropertyType.GetElementType();
                                        var array = (Array)v;
                                        if (IsSimpleType(itemType))
                                        {
                                            for (int i = 0; i < array.Length; i++)
                                            {
                                                writer.WriteStartElement(element.ItemFullName);
                                                if (array.GetValue(i) is DateTime)
                                                    writer.WriteString(((DateTime)array.GetValue(i)).ToString(DateTimeFormat));
                                                else
                                                    writer.WriteString(array.GetValue(i).ToString());
                                                writer.WriteEndElement();
                                            }
                                        }
                                        else
                                        {
                                            // Arrays of object or of nested arrays are rejected
                                            // before any item is written.
                                            if (itemType == typeof(object) || itemType.IsArray) throw new NotSupportedException();
                                            // Complex items are written through the item type's
                                            // profile, each under its own start element named
                                            // ItemFullName. For an abstract item type, the derived
                                            // profile adds xsi:type.
                                            var profileItem = Create(itemType);
                                            for (int i = 0; i < array.Length; i++)
                                            {
                                                profileItem.WriteXml(writer, array.GetValue(i), element.ItemFullName, false, element, this);
                                            }
                                        }
                                        writer.WriteEndElement();
                                    }
                                    else
                                    {
                                        // Any other property type is written as a nested element
                                        // named FullName by its own profile, which handles
                                        // abstract types through xsi:type.
                                        var profile = Create(item.Key.PropertyType);
                                        profile.WriteXml(writer, v, element.FullName, false, element, this);
                                    }
                            }
                        }
                    }
                    // Content text is written after the attributes; the constructor ensures such a
                    // type has no element properties, so the text is the element's only child.
                    if (prvContentAttribute != null)
                    {
                        string value = null;
                        var v = prvContentProperty.GetValue(obj, null);
                        if (v != null)
                        {

                            var cfp = prvContentAttribute.FormatterParserInstance;
                            if (cfp != null)
                            {
                                value = cfp.Format(prvContentAttribute.Formatting, v, null);
                            }
                            else
                            {
                                cfp = GetCustomFormatterParser(prvContentProperty.PropertyType);
                                if (cfp != null)
                                {
                                    value = cfp.Format(prvContentAttribute.Formatting, v, null);
                                }
                                else
                                {
                                    if (IsSimpleType(prvContentProperty.PropertyType))
                                    {
                                        if (v is DateTime)
                                            value = ((DateTime)v).ToString(DateTimeFormat);
                                        else
                                            value = v.ToString();
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Invalid Type.");
                                    }
                                }
                            }
                            writer.WriteString(value);
                        }
                    }
                    // When the list type also has element properties, its items are wrapped in a
                    // container element named by propertyElement, keeping them apart from those
                    // elements; otherwise they sit directly under this element. Null entries are
                    // skipped.
                    if (prvIsList)
                    {
                        var hasElement = prvProperties.Any(n => n.Value.Item2 is XmlElementAttribute); //is root collection
                        if (hasElement)
                            writer.WriteStartElement(propertyElement.ListContainerFullName);
                        var list = (IList)obj;
                        if (IsSimpleType(prvItemType))
                        {
                            foreach (var item in list)
                            {
                                if (item != null)
                                {
                                    writer.WriteStartElement(propertyElement.ItemFullName);
                                    if (item is DateTime)
                                        writer.WriteString(((DateTime)item).ToString(DateTimeFormat));
                                    else
                                        writer.WriteString(item.ToString());
                                    writer.WriteEndElement();
                                }
                            }
                        }
                        else
                        {
                            if (prvItemType == typeof(object) || prvItemType.IsArray) throw new NotSupportedException();
                            var profile = Create(prvItemType);
                            foreach (var item in list)
                            {
                                if (item != null)
                                    profile.WriteXml(writer, item, propertyElement.ItemFullName, false, profile.prvSerilizableAttribute, this);
                            }
                        }
                        if (hasElement)
                            writer.WriteEndElement();
                    }
                }
                if (!startElementAdded)
                    writer.WriteEndElement();
            }


            /// <summary>
            /// Expects the reader on the root's start tag. There is no instance to fill and no
            /// creator, the root attribute supplies list names, and there is no parent.
            /// </summary>
            public object GetObject(XmlReader reader)
            {
                return GetObject(reader, null, null, this.ElementName, this.prvSerilizableAttribute, null);
            }
            /// <summary>
            /// Recursive reader. instance may be an existing object to fill in place, for read-only
            /// properties. instanceCreator, the owning object if it implements IInstanceCreateor,
            /// is asked first to construct the object. It expects the reader on the element's start
            /// tag and leaves it just past the matching end tag.
            /// </summary>
            private object GetObject(XmlReader reader, object instance, IInstanceCreateor instanceCreator, string elementName, IListSpecific propertyElement, TypeProfile parent)
            {
                if (parent != this)
                    Parent = parent;
                if (prvType.IsAbstract)
                {
                    // GetAttribute with a string name matches the qualified name, so the document
                    // must use the xsi prefix. First throws when no listed derived type has that
                    // value.
                    var t = reader.GetAttribute("xsi:type");

                    var derived = prvDerivedTypes.First(n => n.XmlSchemaType == t);
                    var profile = Create(derived.DerivedClassType);
                    // The derived profile reads the same element and is given null for the
                    // instance, so it builds a fresh object.
                    instance = profile.GetObject(reader, null, instanceCreator, elementName, propertyElement, this);

                }
                else
                {
                    // IsEmptyElement is captured before the attribute loop, because the reader
                    // then sits on attribute nodes, where the property no longer describes the
                    // element.
                    var isempty = reader.IsEmptyElement;
                    if (instance == null && instanceCreator != null)
                        instance = instanceCreator.CreateInstance(prvType);
                    if (instance == null)
                    {
                        if (prvConstructor == null) throw new InvalidOperationException("The type '" + prvType.FullName + "' has not public default constructor");
                        try
                        {
                            instance = prvConstructor.Invoke(null);
                        }
                        catch (Exception ex)
                        {
                            throw new InvalidOperationException("Can not create an instance of type: '" + prvType.AssemblyQualifiedName + "'", ex);
                        }
                    }
                    var xatts = new Dictionary<string, string>();
                    // Collects every attribute by qualified name, including namespace declarations
                    // and xsi:type; only names equal to a property's FullName are used later.
                    while (reader.MoveToNextAttribute())
                    {
                        xatts.Add(reader.Name, reader.Value);
                    }
                    // An empty element has no children, so every attribute is applied at once,
                    // uint.MaxValue covering any Order. Read then moves past the element.
                    if (isempty)
                    {
                        try
                        {
                            UpdateAttributes(uint.MaxValue, xatts, instance);
                        }
                        catch (Exception ex)
                        {
                            throw new FormatException("Can not formet or parse. Element: '" + elementName + "'", ex);
                        }
                        reader.Read();
                    }
                    else
                    {
                        // Confirms the element name, then moves to its first child node.
                        reader.ReadStartElement(elementName);
                        // Types without element properties, and content types, get all attributes
                        // applied up front, before their text or list items are read.
                        if (!prvProperties.Any(n => n.Value.Item2.IsElement) || prvContentProperty != null)
                        {
                            try
                            {
                                UpdateAttributes(uint.MaxValue, xatts, instance);
                            }
                            catch (Exception ex)
                            {
                                throw new FormatException("Can not formet or parse. Element: '" + elementName + "'", ex);
                            }
                        }
                        else
                        {
                            // order is raised to each element's Order as it is read, so each pass
                            // applies the attributes up to that Order. The rest are set after the
                            // last child element.
                            uint order = 0;
                            // Reads child elements until this element's end tag; each must match
                            // an element property by qualified name.
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // An unknown child name makes First throw
                                // InvalidOperationException.
                                var entry = prvProperties.First(n => n.Value.Item2.FullName == reader.Name);
                                // Equal Order values pass, so elements sharing an Order may come
                                // in any sequence. A decrease throws; for example, an Order 2
                                // element after an Order 3 one.
                                if (order > entry.Value.Item2.Order)
                                    throw new InvalidOperationException(string.Concat("Invalid element order: '", reader.Name, "'"));
                                order = (uint)entry.Value.Item2.Order;
                                try
                                {
                                    // Attribute properties are set in step with the element
                                    // sequence, so those with Order up to the current value are
                                    // applied before each child element. With attributes of order
                                    // 0 and 5 and an element of order 1, only the first is set on this
                                    // pass.
                                    UpdateAttributes(order, xatts, instance);
                                }
                                catch (Exception ex)
                                {
                                    throw new FormatException("Can not formet or parse. Element: '" + elementName + "'", ex);
                                }
                                var element = entry.Value.Item2 as XmlElementAttribute;
                                if (element.FormatterParser != null)
                                {
                                    reader.ReadStartElement(element.FullName);
                                    // An EndElement here means empty content, as in <a></a>.
                                    // reader.Value is then an empty string, which is what the
                                    // parser receives.
                                    if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        var val = element.FormatterParserInstance.Parse(element.Formatting, reader.Value, null);
                                        SetValue(entry.Key, instance, val);
                                        // Read runs only on a Text node, so an element with no
                                        // text keeps ReadEndElement aligned.
                                        if (reader.NodeType == XmlNodeType.Text)
                                            reader.Read();
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Text node expected but received: '" + reader.Name + "'");
                                    }
                                    reader.ReadEndElement();
                                }
                                else
                                {
                                    var cfp = GetCustomFormatterParser(entry.Key.PropertyType);
                                    if (cfp != null)
                                    {
                                        reader.ReadStartElement(element.FullName);
                                        if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.EndElement)
                                        {
                                            var val = cfp.Parse(element.Formatting, reader.Value, null);
                                            SetValue(entry.Key, instance, val);
                                            if (reader.NodeType == XmlNodeType.Text)
                                                reader.Read();
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException("Text node expected but received: '" + reader.Name + "'");
                                        }
                                        reader.ReadEndElement();
                                    }
                                    else
                                    {
                                        if (IsSimpleType(entry.Key.PropertyType))
                                        {
                                            reader.ReadStartElement(element.FullName);
                                            if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.EndElement)
                                            {
                                                object val;
                                                // GetValue reports failure rather than throwing, so
                                                // the message here can name the text and the target
                                                // type.
                                                if (!GetValue(entry.Key.PropertyType, reader.Value, out val))
                                                    throw new InvalidOperationException("Can not convert '" + reader.Value + "' to type '" + entry.Key.PropertyType.AssemblyQualifiedName + "'");
                                                SetValue(entry.Key, instance, val);
                                                if (reader.NodeType == XmlNodeType.Text)
                                                    reader.Read();
                                            }
                                            else
                                            {
                                                throw new InvalidOperationException("Text node expected but received: '" + reader.Name + "'");
                                            }
                                            reader.ReadEndElement();
                                        }
                                        else
                                            if (entry.Key.PropertyType.IsArray)
                                            {
                                                // Only single-dimension arrays can be rebuilt,
                                                // because items are read into one flat list.
                                                if (entry.Key.PropertyType.GetArrayRank() > 1) throw new NotSupportedException();
                                                reader.ReadStartElement(element.FullName);
                                                var itemType = entry.Key.PropertyType.GetElementType();
                                                var list = new List<object>();
                                                if (IsSimpleType(itemType))
                                                {
                                                    while (reader.NodeType != XmlNodeType.EndElement)
                                                    {
                                                        // Each simple item element must hold a Text node; an
                                                        // item element with no text throws below.
                                                        reader.ReadStartElement(element.ItemFullName);
                                                        if (reader.NodeType == XmlNodeType.Text)
                                                        {
                                                            object val = null;
                                                            if (GetValue(itemType, reader.Value, out val))
                                                            {
                                                                list.Add(val);
                                                                reader.Read();
                                                            }
                                                            else
                                                                throw new InvalidOperationException("Can not convert '" + reader.Value + "' to type '" + itemType.AssemblyQualifiedName + "'");

                                                        }
                                                        else
                                                        {
                                                            throw new InvalidOperationException("Text node expected but received: '" + reader.Name + "'");
                                                        }

                                                        reader.ReadEndElement();
                                                    }
                                                }
                                                else
                                                {
                                                    if (itemType == typeof(object) || itemType.IsArray) throw new NotSupportedException();
                                                    var profile = Create(itemType);
                                                    while (reader.NodeType != XmlNodeType.EndElement)
                                                    {
                                                        // The owning object is offered as creator for each
                                                        // item, and ItemFullName is the name each item
                                                        // element must have.
                                                        var item = profile.GetObject(reader, null, instance as IInstanceCreateor, element.ItemFullName, element, this);
                                                        try
                                                        {
                                                            list.Add(item);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            var s = "NULL";
                                                            if (item != null)
                                                                s = item.GetType().AssemblyQualifiedName;

                                                            throw new InvalidOperationException("Can not add value of type '" + s + "' to collection of type '" + prvType.AssemblyQualifiedName + "'.", ex);
                                                        }
                                                    }

                                                }
                                                reader.ReadEndElement();
                                                // Items are gathered untyped, then copied into an
                                                // array of the exact element type and count.
                                                // Array.SetValue throws InvalidCastException for an
                                                // item of the wrong type.
                                                var array = Array.CreateInstance(itemType, list.Count);
                                                int i = 0;
                                                foreach (var item in list)
                                                {
                                                    array.SetValue(item, i++);
                                                }
                                                SetValue(entry.Key, instance, array);
                                            }
                                            else
                                            {
                                                var profile = Create(entry.Key.PropertyType);
                                                object obj = null;
                                                // A read-only property is filled in place: its
                                                // current value is passed down as the instance to
                                                // populate.
                                                if (entry.Value.Item1)
                                                    obj = entry.Key.GetValue(instance, null);
                                                var o = profile.GetObject(reader, obj, instance as IInstanceCreateor, element.FullName, element, this);
                                                // The value is assigned back only when a new
                                                // instance was created. Without a public setter, SetValue
                                                // reports this as InvalidOperationException.
                                                if (!ReferenceEquals(o, obj))
                                                    SetValue(entry.Key, instance, o);
                                            }
                                    }
                                }
                            }
                            // Applies attributes whose Order is above the last element's, and
                            // re-applies the earlier ones. With one attribute at Order 0 and
                            // elements at Orders 1 and 2, that attribute's setter runs three
                            // times.
                            try
                            {
                                UpdateAttributes(uint.MaxValue, xatts, instance);
                            }
                            catch (Exception ex)
                            {
                                throw new FormatException("Can not formet or parse. Element: '" + elementName + "'", ex);
                            }
                        }
                        // By now the attributes are applied, and the reader is on the text node or
                        // on this element's end tag.
                        if (prvContentAttribute != null)
                        {
                            if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (prvContentAttribute.FormatterParser != null)
                                {
                                    // Empty content reaches the parser as an empty string. Through
                                    // GetValue that gives an empty string for string and null for
                                    // a nullable type, while for int it fails and throws.
                                    var val = prvContentAttribute.FormatterParserInstance.Parse(prvContentAttribute.Formatting, reader.Value, null);
                                    SetValue(prvContentProperty, instance, val);
                                }
                                else
                                {
                                    var cfp = GetCustomFormatterParser(prvContentProperty.PropertyType);
                                    if (cfp != null)
                                    {
                                        var val = cfp.Parse(prvContentAttribute.Formatting, reader.Value, null);
                                        SetValue(prvContentProperty, instance, val);
                                    }
                                    else
                                    {
                                        object val;
                                        if (GetValue(prvContentProperty.PropertyType, reader.Value, out val))
                                        {
                                            SetValue(prvContentProperty, instance, val);
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException("Invalid content property type.");
                                        }
                                    }
                                }
                                // Steps off the text node so the final ReadEndElement lands on the
                                // end tag.
                                if (reader.NodeType == XmlNodeType.Text)
                                    reader.Read();
                            }
                            else
                            {
                                // Any other node, such as a child element, is rejected inside a
                                // content type.
                                throw new InvalidOperationException("A content oriented type can not have element properties.");
                            }
                        }
                        // Mirrors the write side: if the list type has element properties, its
                        // items are expected inside a container element named by propertyElement.
                        if (prvIsList)
                        {
                            var hasElement = prvProperties.Any(n => n.Value.Item2 is XmlElementAttribute);//is root collection
                            if (hasElement)
                                reader.ReadStartElement(propertyElement.ListContainerFullName);
                            var list = (IList)instance;
                            if (IsSimpleType(prvItemType))
                            {
                                // Items are read until the enclosing end tag; each must be an
                                // element named ItemFullName containing text.
                                while (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    reader.ReadStartElement(propertyElement.ItemFullName);
                                    if (reader.NodeType == XmlNodeType.Text)
                                    {
                                        object val = null;
                                        if (GetValue(prvItemType, reader.Value, out val))
                                        {
                                            list.Add(val);
                                            reader.Read();
                                        }
                                        else
                                            throw new InvalidOperationException("Can not convert '" + reader.Value + "' to type '" + prvItemType.AssemblyQualifiedName + "'");
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Text node expected.");
                                    }
                                    reader.ReadEndElement();
                                }
                            }
                            else
                            {
                                if (prvItemType == typeof(object) || prvItemType.IsArray) throw new NotSupportedException();
                                var profile = Create(prvItemType);
                                while (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    // Items of a complex list are read under
                                    // propertyElement.ItemFullName, the name WriteXml writes them
                                    // under.
                                    var item = profile.GetObject(reader, null, instance as IInstanceCreateor, propertyElement.ItemFullName, profile.prvSerilizableAttribute, this);
                                    try
                                    {
                                        list.Add(item);
                                    }
                                    catch (Exception ex)
                                    {
                                        var s = "NULL";
                                        if (item != null)
                                            s = item.GetType().AssemblyQualifiedName;

                                        throw new InvalidOperationException("Can not add value of type '" + s + "' to collection of type '" + prvType.AssemblyQualifiedName + "'.", ex);
                                    }
                                }

                            }
                            if (hasElement)
                                reader.ReadEndElement();
                        }
                        // Consumes this element's end tag, leaving the reader on whatever follows
                        // it.
                        reader.ReadEndElement();
                    }
                }
                return instance;
            }

            /// <summary>
            /// Sets attribute properties with Order up to the given value, in Order sequence.
            /// Missing attributes leave the property unchanged rather than resetting it. Formatters
            /// are tried in the same order as when writing. Parser failures are rethrown as
            /// FormatException naming the attribute and value, and a failed conversion throws
            /// InvalidOperationException.
            /// </summary>
            private void UpdateAttributes(uint order, Dictionary<string, string> xatts, object instance)
            {
                foreach (var item in prvProperties.Where(n => !n.Value.Item2.IsElement && n.Value.Item2.Order <= order).OrderBy(n => n.Value.Item2.Order))
                {
                    object obj = null;
                    if (xatts.ContainsKey(item.Value.Item2.FullName))
                    {
                        var value = xatts[item.Value.Item2.FullName];
                        if (item.Value.Item2.FormatterParser != null)
                        {
                            try
                            {
                                obj = item.Value.Item2.FormatterParserInstance.Parse(item.Value.Item2.Formatting, value, null);
                            }
                            catch (Exception ex)
                            {
                                throw new FormatException(string.Concat("Can not format or parse. Attribute:'", item.Value.Item2.FullName, "', Value:'", value, "'"), ex);
                            }
                        }
                        else
                        {
                            var cfp = GetCustomFormatterParser(item.Key.PropertyType);
                            if (cfp != null)
                            {
                                try
                                {
                                    obj = cfp.Parse(item.Value.Item2.Formatting, value, null);
                                }
                                catch (Exception ex)
                                {
                                    throw new FormatException(string.Concat("Can not format or parse. Attribute:'", item.Value.Item2.FullName, "', Value:'", value, "'"), ex);
                                }
                            }
                            else
                                if (!GetValue(item.Key.PropertyType, value, out obj))
                                    throw new InvalidOperationException(string.Concat("Can not convert '", value, "' to type '", item.Key.PropertyType, "'."));
                        }
                        SetValue(item.Key, instance, obj);
                    }
                }
            }

            /// <summary>
            /// Rewraps any failure from PropertyInfo.SetValue with the value's type, the property
            /// name and the profile's type. This covers a property with no setter, a value of the
            /// wrong type, or an exception from the setter itself.
            /// </summary>
            private void SetValue(PropertyInfo property, object instance, object value)
            {
                try
                {
                    property.SetValue(instance, value, null);
                }
                catch (Exception ex)
                {
                    var s = "NULL";
                    if (value != null)
                        s = value.GetType().AssemblyQualifiedName;
                    throw new InvalidOperationException("Can not set value of type '" + s + "' to proeprty '" + property.Name + "' of type '" + prvType.AssemblyQualifiedName + "'.", ex);
                }

            }

            /// <summary>
            /// Nullable types count as simple when their argument does. DateTime is simple as
            /// well; it is written and read in DateTimeFormat, also through a
            /// Nullable&lt;DateTime&gt; property.
            /// </summary>
            private static bool IsSimpleType(Type type)
            {
                // Nullable<T> is peeled off and T is tested, so int? is simple because int is
                // primitive.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var argument = type.GetGenericArguments()[0];
                    return IsSimpleType(argument);
                }
                else if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type == typeof(DateTime))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Converts text to a simple type and returns false instead of throwing on bad input.
            /// Empty text for a nullable type gives null and true; for example, int? from an empty
            /// string is null, while int? from 7 is 7.
            /// </summary>
            private static bool GetValue(Type type, string value, out object obj)
            {
                bool ret = true;
                obj = null;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var argument = type.GetGenericArguments()[0];
                    if (value != string.Empty)
                    {
                        ret = GetValue(argument, value, out obj);
                    }
                }
                else if (type.IsPrimitive)
                {
                    try
                    {
                        // With a null provider, ChangeType uses the current culture, matching the
                        // culture-dependent ToString used when writing. Bad text such as an empty
                        // string for int is caught and reported as false.
                        obj = Convert.ChangeType(value, type, null);
                    }
                    catch
                    {
                        ret = false;
                    }
                }
                else if (type == typeof(string))
                {
                    obj = value;
                }
                else if (type == typeof(DateTime))
                {
                    // Read in the current culture, as ToString(DateTimeFormat) writes it.
                    DateTime dateTime;
                    ret = DateTime.TryParseExact(value, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out dateTime);
                    // On a failed parse, obj still holds the default DateTime, but ret is false so
                    // callers throw instead of using it.
                    obj = dateTime;
                }
                else if (type.IsEnum)
                {
                    try
                    {
                        // Case-insensitive parsing accepts the names ToString writes, including
                        // comma-separated flag combinations, and also numeric text.
                        obj = Enum.Parse(type, value, true);
                    }
                    catch
                    {
                        ret = false;
                    }
                }
                else
                    ret = false;
                return ret;
            }
            /// <summary>
            /// Schema references from the class attributes; null for abstract types, which is why
            /// callers substitute an empty array.
            /// </summary>
            public XmlSchemaReferenceAttribute[] XmlSchemaRefrences
            {
                get
                {
                    return prvXmlSchemaReferences;
                }
            }
        }
    }
}
