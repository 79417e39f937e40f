/*
 * Converts ICL objects to and from XML. Serialize writes a root element named after the object's
 * signature with name, version and minimum-version attributes, then recursively writes each
 * property value as a short-tagged child element; nested objects become 'o' elements carrying
 * their signature as an attribute. Deserialize parses the whole stream, rebuilds a
 * PropertyValueCollection from the child elements, asks the factory for an empty object by
 * signature and name, checks its version against the sender's minimum, and only then pushes the
 * properties into it. The encoding chosen at construction governs primitive values and must match
 * on both ends.
 */
using IntercomLib.Objects.Factory;
using LogLib;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace IntercomLib.Objects.Serialization.Xml
{
    public class IclObjectXmlSerializer : IIclObjectSerializer
    {
        private const string Tag = "ICL:ObjXmlSer";

        /// <summary>
        /// Element names for each property kind; the reader matches these exact strings, so
        /// changing one breaks reading of XML already written.
        /// </summary>
        private const string PropertyPrimitiveXmlTag = "p";
        private const string PropertyBinaryXmlTag = "b";
        private const string PropertyCollectionXmlTag = "c";
        private const string PropertyIclObjectXmlTag = "o";
        private const string PropertyIclObjectListXmlTag = "ol";
        private const string PropertySingleIclObjectContainerXmlTag = "oc";

        /// <summary>
        /// Attribute names; the root element keeps its signature in its element name, while nested
        /// objects use the 's' attribute.
        /// </summary>
        private const string PropertyNameXmlAttribute = "n";
        private const string IclObjectNameXmlAttribute = "on";
        private const string IclObjectSignatureXmlAttribute = "s";
        private const string IclObjectVersionXmlAttribute = "v";
        private const string IclObjectVersionMinXmlAttribute = "vmin";

        private readonly IclObjectFactory _objectFactory;
        private readonly PropertyValueEncoding _propertyValueEncoding;

        /// <summary>
        /// Factory and encoding are fixed for the serializer's lifetime; a Base64 writer's output
        /// read with NoEncoding would yield the Base64 text itself as the value.
        /// </summary>
        public IclObjectXmlSerializer(IclObjectFactory objectFactory, PropertyValueEncoding encoding)
        {
            _objectFactory = objectFactory;
            _propertyValueEncoding = encoding;
        }

        public void Serialize(IclObject iclObject, Stream outputStream)
        {
            // Signature and name are checked first because they become the root element name and
            // the 'on' attribute.
            if (iclObject.ObjectSignature == null)
            {
                throw new SerializeException("IclObject signature is NULL.");
            }

            if (iclObject.Name == null)
            {
                throw new SerializeException("IclObject name is NULL.");
            }

            // Rejects names that are empty or only whitespace, after the separate null check
            // above.
            if (string.IsNullOrWhiteSpace(iclObject.Name))
            {
                throw new SerializeException("IclObject name is empty string.");
            }

            try
            {
                // No XML declaration is written, so the output starts directly with the root
                // element.
                var writerSettings = new XmlWriterSettings
                {
                    CloseOutput = false,
                    OmitXmlDeclaration = true
                };

                // Building into a StringBuilder first means nothing reaches the output stream if
                // writing the XML fails partway.
                var stringBuilder = new StringBuilder();

                using (var xmlWriter = XmlWriter.Create(stringBuilder, writerSettings))
                {
                    xmlWriter.WriteStartElement(iclObject.ObjectSignature);

                    xmlWriter.WriteAttributeString(IclObjectNameXmlAttribute, iclObject.Name);
                    xmlWriter.WriteAttributeString(IclObjectVersionXmlAttribute, iclObject.Version.ToString());
                    xmlWriter.WriteAttributeString(IclObjectVersionMinXmlAttribute, iclObject.VersionMin.ToString());

                    // Property values are nested directly inside the root element, after its
                    // attributes.
                    SerializePropertyValuesCollection(xmlWriter, iclObject.GetPropertyValues());

                    xmlWriter.WriteEndElement();
                    xmlWriter.Flush();
                }

                // Encoding.UTF8.GetBytes emits no byte-order mark, so the stream receives only the
                // encoded XML text.
                var bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
                outputStream.Write(bytes, 0, bytes.Length);
                outputStream.Flush();
            }
            catch (Exception e)
            {
                Log.E(Tag, e.Message, e);
                // Any failure, including a SerializeException raised inside, is logged and
                // rethrown as a new SerializeException that carries the caught exception's inner
                // exception rather than the caught exception itself.
                throw new SerializeException(e.Message, e.InnerException);
            }
        }

        private void SerializePropertyValuesCollection(XmlWriter xmlWriter,
            PropertyValueCollection propertyValueCollection)
        {
            // Each child becomes one element with the property name in 'n', in the order
            // GetChildElements returns them.
            foreach (var propertyValueElement in propertyValueCollection.GetChildElements())
            {
                switch (propertyValueElement)
                {
                    case PropertyValuePrimitive primitive:
                        xmlWriter.WriteStartElement(PropertyPrimitiveXmlTag);
                        xmlWriter.WriteAttributeString(PropertyNameXmlAttribute, primitive.Name);
                        // NoEncoding writes the text escaped by XmlWriter, Base64 writes the UTF-8
                        // bytes as Base64 (for example 'ab' becomes 'YWI='), and WrapWithCData
                        // writes a CDATA section.
                        switch (_propertyValueEncoding)
                        {
                            case PropertyValueEncoding.NoEncoding:
                                xmlWriter.WriteValue(primitive.GetValueAsString());
                                break;
                            case PropertyValueEncoding.Base64:
                                xmlWriter.WriteValue(
                                    Convert.ToBase64String(
                                        Encoding.UTF8.GetBytes(primitive.GetValueAsString())));
                                break;
                            case PropertyValueEncoding.WrapWithCData:
                                xmlWriter.WriteCData(primitive.GetValueAsString());
                                break;
                            default:
                                throw new SerializeException(String.Format(
                                    "Invalid PropertyValueEncoding ({0}).", _propertyValueEncoding));
                        }
                        xmlWriter.WriteEndElement();
                        break;

                    case PropertyValueBinary binary:
                        xmlWriter.WriteStartElement(PropertyBinaryXmlTag);
                        xmlWriter.WriteAttributeString(PropertyNameXmlAttribute, binary.Name);

                        // Binary values are Base64 whatever encoding was chosen.
                        xmlWriter.WriteValue(Convert.ToBase64String(binary.GetValueAsByteArray()));

                        xmlWriter.WriteEndElement();
                        break;

                    case PropertyValueCollection collection:
                        xmlWriter.WriteStartElement(PropertyCollectionXmlTag);
                        xmlWriter.WriteAttributeString(PropertyNameXmlAttribute, collection.Name);
                        // Nested collections recurse through this same method, one element level
                        // per collection.
                        SerializePropertyValuesCollection(xmlWriter, collection);
                        xmlWriter.WriteEndElement();
                        break;

                    case PropertyValueIclObjectList objectsList:
                        xmlWriter.WriteStartElement(PropertyIclObjectListXmlTag);
                        xmlWriter.WriteAttributeString(PropertyNameXmlAttribute, objectsList.Name);
                        SerializePropertyValueIclObjectList(xmlWriter, objectsList);
                        xmlWriter.WriteEndElement();
                        break;

                    case PropertyValueIclObject singleIclObject:
                        // An empty single-object property is left out entirely, so after a round
                        // trip the property is absent rather than null.
                        if (singleIclObject.IclObject == null)
                        {
                            break;
                        }

                        // The 'oc' container wraps exactly one 'o' element, which the reader finds
                        // as the first 'o' child.
                        xmlWriter.WriteStartElement(PropertySingleIclObjectContainerXmlTag);
                        xmlWriter.WriteAttributeString(PropertyNameXmlAttribute, singleIclObject.Name);
                        SerializePropertyValueIclObject(xmlWriter, singleIclObject);
                        xmlWriter.WriteEndElement();
                        break;

                    default:
                        throw new SerializeException(String.Format("Invalid PropertyValue type: {0} ({1}).",
                            propertyValueElement.GetType(), propertyValueElement.Name));
                }
            }
        }

        private void SerializePropertyValueIclObjectList(XmlWriter xmlWriter,
            PropertyValueIclObjectList propertyValueIclObjectList)
        {
            foreach (var iclObj in propertyValueIclObjectList.GetChildElements())
            {
                // List entries are written as bare 'o' elements; the list name lives only on the
                // enclosing 'ol' element.
                SerializePropertyValueIclObject(xmlWriter, iclObj);
            }
        }

        private void SerializePropertyValueIclObject(XmlWriter xmlWriter,
            PropertyValueIclObject propertyValueIclObject)
        {
            // Entries holding no object produce no element, so a list read back can be shorter
            // than the one written.
            if (propertyValueIclObject.IclObject == null)
            {
                return;
            }

            // Nested objects record their signature in the 's' attribute, unlike the root, which
            // is named by its signature.
            xmlWriter.WriteStartElement(PropertyIclObjectXmlTag);

            xmlWriter.WriteAttributeString(IclObjectSignatureXmlAttribute,
                propertyValueIclObject.IclObject.ObjectSignature);
            xmlWriter.WriteAttributeString(IclObjectNameXmlAttribute,
                propertyValueIclObject.IclObject.Name);
            xmlWriter.WriteAttributeString(IclObjectVersionXmlAttribute,
                propertyValueIclObject.IclObject.Version.ToString());
            xmlWriter.WriteAttributeString(IclObjectVersionMinXmlAttribute,
                propertyValueIclObject.IclObject.VersionMin.ToString());

            SerializePropertyValuesCollection(xmlWriter, propertyValueIclObject.IclObject.GetPropertyValues());

            xmlWriter.WriteEndElement();
        }

        public DeserializedIclObject Deserialize(Stream inputStream)
        {
            try
            {
                // The reader is not disposed, so this method leaves the input stream open; the
                // whole stream is read into memory before parsing.
                var streamReader = new StreamReader(inputStream);

                // Malformed XML makes Parse throw, which reaches the generic catch below and
                // becomes a DeserializeException.
                var xDocument = XDocument.Parse(streamReader.ReadToEnd());
                if (xDocument.Root == null)
                {
                    throw new DeserializeException("Invalid XML, document root is NULL.");
                }

                // A DeserializeException raised while building the object is logged as a warning
                // and turned into a null result, while failures of any other type from that build
                // are wrapped as DeserializeException by the outer catch.
                try
                {
                    return CreateIclObjectFromXmlElement(xDocument.Root);
                }
                catch (DeserializeException e)
                {
                    Log.W(Tag, e.Message ?? "");
                    return null;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                Log.D(Tag, () => "Thread aborted.");
                throw;
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                Log.D(Tag, () => "Thread interrupted.");
                throw;
            }
            catch (OperationCanceledException)
            {
                Log.D(Tag, () => "Operation canceled.");
                throw;
            }
            catch (IOException e)
            {
                Log.D(Tag, () => "IO Exception: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                Log.E(Tag, e.Message);
                // Like Serialize, the new exception takes the caught exception's inner exception,
                // not the caught exception.
                throw new DeserializeException(e.Message, e.InnerException);
            }
        }

        private void DeserializePropertyValueCollection(XElement rootElement, PropertyValueCollection propertyValueCollection)
        {
            // Every child element must have an 'n' attribute; its local tag name then selects the
            // property kind.
            foreach (var propertyValueCollectionElement in rootElement.Elements())
            {
                var elemName = propertyValueCollectionElement.Name.LocalName;
                var name = propertyValueCollectionElement.Attribute(PropertyNameXmlAttribute)?.Value;
                if (name == null)
                {
                    throw new DeserializeException("Property value 'name' attribute not found");
                }

                switch (elemName)
                {
                    case PropertyPrimitiveXmlTag:
                        // NoEncoding and CData read the same way because XElement.Value joins
                        // ordinary text and CDATA content.
                        switch (_propertyValueEncoding)
                        {
                            case PropertyValueEncoding.NoEncoding:
                            case PropertyValueEncoding.WrapWithCData:
                                propertyValueCollection.AddPropertyValue(name, propertyValueCollectionElement.Value);
                                break;
                            case PropertyValueEncoding.Base64:
                                // Malformed Base64 throws FormatException, which Deserialize
                                // reports as a DeserializeException.
                                propertyValueCollection.AddPropertyValue(name,
                                    Encoding.UTF8.GetString(
                                        Convert.FromBase64String(propertyValueCollectionElement.Value)));
                                break;
                            default:
                                throw new DeserializeException(
                                    $"Invalid PropertyValueEncoding ({_propertyValueEncoding})");
                        }

                        break;

                    case PropertyBinaryXmlTag:
                        propertyValueCollection.AddPropertyValue(name,
                            Convert.FromBase64String(propertyValueCollectionElement.Value));
                        break;

                    case PropertyCollectionXmlTag:
                        var valueCollectionMap = new PropertyValueCollection(name);
                        DeserializePropertyValueCollection(propertyValueCollectionElement, valueCollectionMap);
                        propertyValueCollection.AddPropertyValueCollection(valueCollectionMap);
                        break;

                    case PropertyIclObjectListXmlTag:
                        var propertyValueIclObjectList = new PropertyValueIclObjectList(name);
                        DeserializePropertyValueIclObjectList(propertyValueCollectionElement,
                            propertyValueIclObjectList);
                        propertyValueCollection.AddPropertyValueIclObjectList(propertyValueIclObjectList);
                        break;

                    case PropertySingleIclObjectContainerXmlTag:
                        // Only the first 'o' child is used; any further children are ignored.
                        var iclObjectElement =
                            propertyValueCollectionElement.Elements(PropertyIclObjectXmlTag).FirstOrDefault();
                        if (iclObjectElement == null)
                        {
                            throw new DeserializeException("IclObjectContainer object xml element is NULL. Property name: " + name);
                        }
                        var deserializedIclObj = CreateIclObjectFromXmlElement(iclObjectElement);
                        // Only the created object is stored; its received version numbers are not
                        // kept in the property.
                        propertyValueCollection.AddPropertyValue(name, deserializedIclObj.IclObject);
                        break;

                    default:
                        throw new DeserializeException("Invalid PropertyValue type: " + elemName + " (" + name + ")");
                }
            }
        }

        private void DeserializePropertyValueIclObjectList(XElement rootElement,
            PropertyValueIclObjectList propertyValueIclObjectList)
        {
            foreach (var propertyObjectElement in rootElement.Elements())
            {
                // Object lists may hold only 'o' elements; anything else aborts the whole
                // deserialization.
                if (propertyObjectElement.Name.LocalName != PropertyIclObjectXmlTag)
                {
                    throw new DeserializeException(
                        "Invalid object type " + propertyObjectElement.Name.LocalName +
                        " in the object list. Only objects (" + PropertyIclObjectXmlTag +
                        ") are allowed in the object list");
                }

                var deserializedItem = CreateIclObjectFromXmlElement(propertyObjectElement);
                propertyValueIclObjectList.AddIclObject(deserializedItem.IclObject);
            }
        }

        private DeserializedIclObject CreateIclObjectFromXmlElement(XElement element)
        {
            // The name is read first because it also names the property collection built next.
            var name = element.Attribute(IclObjectNameXmlAttribute)?.Value;
            if (name == null)
            {
                throw new DeserializeException(
                    "Property value " + IclObjectNameXmlAttribute + " attribute not found");
            }

            var propertyValues = new PropertyValueCollection(name);
            // Properties are collected before the object is created, so nested objects are built
            // depth-first, child before parent.
            DeserializePropertyValueCollection(element, propertyValues);

            // The 's' attribute takes precedence; without it the element's own name is used, which
            // is how the root's signature is read.
            var signature = element.Attribute(IclObjectSignatureXmlAttribute)?.Value ?? element.Name.LocalName;
            if (signature == null)
            {
                throw new DeserializeException("IclObject data signature is NULL. IclObjectName: " + IclObjectNameXmlAttribute);
            }
            // Both version attributes are required on the root and on every nested object.
            var dataVersionString = element.Attribute(IclObjectVersionXmlAttribute)?.Value;
            if (dataVersionString == null)
            {
                throw new DeserializeException("IclObject data version is NULL. IclObjectName: " + IclObjectNameXmlAttribute);
            }
            var minimumDataVersionString = element.Attribute(IclObjectVersionMinXmlAttribute)?.Value;
            if (minimumDataVersionString == null)
            {
                throw new DeserializeException("IclObject data minimum supported version is NULL. IclObjectName: " + IclObjectNameXmlAttribute);
            }

            int dataVersion;
            if (!int.TryParse(dataVersionString, out dataVersion))
            {
                throw new DeserializeException("Failed to parse IclObject data version. IclObjectName: " + IclObjectNameXmlAttribute + ", value: " + dataVersionString);
            }
            int minimumDataVersion;
            if (!int.TryParse(minimumDataVersionString, out minimumDataVersion))
            {
                throw new DeserializeException("Failed to parse IclObject minimum supported data version. IclObjectName: " + IclObjectNameXmlAttribute + ", value: " + minimumDataVersionString);
            }

            // An unregistered signature throws IclObjectFactoryException here, which Deserialize
            // wraps and rethrows, while an unknown name returns null and leads to the
            // DeserializeException below, so Deserialize returns null.
            var createdObject = _objectFactory.CreateObject(signature, name);
            if (createdObject == null)
            {
                throw new DeserializeException("Failed to create IclObject " + name);
            }

            // The local object's Version must be at least the sender's minimum: local 1 against
            // received vmin 2 is rejected, while local 1 against received v 3 with vmin 1 is
            // accepted and SetPropertyValues receives 3.
            if (createdObject.Version < minimumDataVersion)
            {
                throw new DeserializeException(
                    $"Received IclObject has unsupported version. Current version: {createdObject.Version}, received version: {dataVersion}, received supported: {minimumDataVersion}.");
            }

            // The received version is passed on so the object can read properties written by an
            // older or newer layout.
            createdObject.SetPropertyValues(propertyValues, dataVersion);

            // The result keeps both received version numbers alongside the populated object.
            return new DeserializedIclObject(createdObject, dataVersion, minimumDataVersion);
        }
    }
}
