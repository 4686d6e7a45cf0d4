/*
 * Base class for objects read from and written to XML, with a static two-way registry between XML
 * type names and .NET class names. The static readObject takes the element name as the type and
 * looks up the class. It creates the class by reflection, then reads attributes and dispatches
 * child elements through virtual hooks that subclasses override. writeNode mirrors this by writing
 * an element with its attributes and content. A type must be registered before it is created or
 * written, or the lookups throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;

namespace ModIni
{
    public class Object
    {
        /// <summary>
        /// The two maps are kept as exact inverses. RegisterType rejects a duplicate on either side
        /// and UnregisterType removes both directions, so the mapping stays one-to-one.
        /// </summary>
        private static Dictionary<string, string> m_typeMap = new Dictionary<string, string>();
        private static Dictionary<string, string> m_classMap = new Dictionary<string, string>();

        public static string GetClassName(string type)
        {
            if (!m_typeMap.ContainsKey(type))
            {
                throw new ArgumentException(string.Format("type '{0}' is not registered", type));
            }
            return m_typeMap[type];
        }

        public static string GetTypeName(string className)
        {
            if (!m_classMap.ContainsKey(className))
            {
                throw new ArgumentException(string.Format("class name '{0}' is not registered", className));
            }
            return m_classMap[className];
        }

        public static void RegisterType(string type, string className)
        {
            if (m_typeMap.ContainsKey(type))
            {
                throw new ArgumentException(string.Format("type '{0}' already registered", type));
            }
            if (m_classMap.ContainsKey(className))
            {
                throw new ArgumentException(string.Format("class name '{0}' already registered", className));
            }

            m_typeMap.Add(type, className);
            m_classMap.Add(className, type);
        }

        public static void UnregisterType(string type)
        {
            if (!m_typeMap.ContainsKey(type))
            {
                throw new ArgumentException(string.Format("type '{0}' is not registered", type));
            }

            string className = m_typeMap[type];
            if (!m_classMap.ContainsKey(className))
            {
                throw new ArgumentException(string.Format("class name '{0}' is not registered", className));
            }

            m_typeMap.Remove(type);
            m_classMap.Remove(className);
        }

        /// <summary>
        /// Expects the reader to be positioned on the start element named nodeName. Attributes are
        /// read first, while the reader is still on that element. For an empty element nothing more
        /// is read. Otherwise, MoveToContent skips whitespace and comments, each child start
        /// element goes to xmlRead, and the loop stops at the matching end tag.
        /// </summary>
        public void readObject(string nodeName, XmlContext context, XmlReader xmlFiler)
        {
            xmlReadAttributes(context, xmlFiler);
            if (!xmlFiler.IsEmptyElement)
            {
                while (xmlFiler.Read())
                {
                    xmlFiler.MoveToContent();
                    if (xmlFiler.NodeType == XmlNodeType.EndElement && xmlFiler.Name == nodeName)
                    {
                        break;
                    }
                    else if (xmlFiler.IsStartElement())
                    {
                        xmlRead(xmlFiler.Name, context, xmlFiler);
                        // leaves the reader on the child's last node for the loop's Read
                        xmlFiler.ReadSubtree().Close();
                    }
                }
            }
        }

        public void writeNode(string nodeName, XmlContext context, XmlWriter xmlFiler)
        {
            xmlFiler.WriteStartElement(nodeName);
            xmlWriteAttributes(context, xmlFiler);
            xmlWrite(context, xmlFiler);
            xmlFiler.WriteEndElement();
        }

        /// <summary>
        /// The element name is the registered type. The name attribute, or null when absent, is
        /// passed to a constructor that takes a string.
        /// </summary>
        public static Object readObject(XmlContext context, XmlReader xmlFiler)
        {
            string type = xmlFiler.Name;
            string name = xmlFiler.GetAttribute("name");
            Object result = createInstance(type, name);
            if (result != null)
            {
                result.readObject(xmlFiler.Name, context, xmlFiler);
            }
            return result;
        }

        /// <summary>
        /// Prefers a constructor taking one string; otherwise it falls back to the parameterless
        /// one. An unregistered type throws from GetClassName. The resulting instance must derive
        /// from Object or the cast throws InvalidCastException.
        /// </summary>
        public static Object createInstance(string typeName, string name)
        {
            Object result = null;
            string className = GetClassName(typeName);

            Type classType = Type.GetType(className);
            Type[] arTypes = { Type.GetType("System.String") };
            ConstructorInfo constructInfo = classType.GetConstructor(arTypes);
            object obj = null;
            if (constructInfo != null)
            {
                object[] arParams = { name };
                obj = constructInfo.Invoke(arParams);
            }
            else
            {
                arTypes = new Type[0];
                constructInfo = classType.GetConstructor(arTypes);
                obj = constructInfo.Invoke(null);
            }
            result = (Object)obj;
            return result;
        }

        protected virtual void xmlReadAttributes(XmlContext context, System.Xml.XmlReader xmlFiler)
        {
        }

        protected virtual void xmlRead(string nodeTag, XmlContext context, System.Xml.XmlReader xmlFiler)
        {
        }

        protected virtual void xmlWriteAttributes(XmlContext context, System.Xml.XmlWriter xmlFiler)
        {
            // Reverse lookup by the runtime type's full name, so a class must be registered under
            // its full name to be written.
            string type = GetTypeName(GetType().FullName);
            xmlFiler.WriteAttributeString("type", type);
        }

        protected virtual void xmlWrite(XmlContext context, System.Xml.XmlWriter xmlFiler)
        {
        }

        /// <summary>
        /// If the attribute is absent, value is left unchanged and the method returns false.
        /// </summary>
        protected static bool getAttribute(string name, XmlReader xmlFiler, ref string value)
        {
            bool result = false;
            string text = xmlFiler.GetAttribute(name);
            if (text != null)
            {
                value = text;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Text that Convert.ToInt32 cannot parse or that overflows is caught. In that case value
        /// is left unchanged and the method returns false.
        /// </summary>
        protected static bool getAttribute(string name, XmlReader xmlFiler, ref int value)
        {
            bool result = false;
            string text = xmlFiler.GetAttribute(name);
            if (text != null)
            {
                try
                {
                    value = System.Convert.ToInt32(text);
                    result = true;
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Any text other than "true" (case-insensitive) sets value to false, yet the method still
        /// returns true.
        /// </summary>
        protected static bool getAttribute(string name, XmlReader xmlFiler, ref bool value)
        {
            bool result = false;
            string text = xmlFiler.GetAttribute(name);
            if (text != null)
            {
                try
                {
                    value = text.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                    result = true;
                }
                catch (Exception)
                {
                }
            }
            return result;
        }
    }
}
