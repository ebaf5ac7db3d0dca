// Stand-in for Spring.NET's application context, which NuGet does not serve here. It reads the
// Spring-style objects file Config/Objects.xml under the working directory: <object id type> with
// <property name value|ref>. Each object is made on its first GetObject and kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Spring.Context
{
    public interface IApplicationContext
    {
        object GetObject(string name);
    }
}

namespace Spring.Context.Support
{
    public static class ContextRegistry
    {
        private static readonly Lazy<IApplicationContext> Context = new Lazy<IApplicationContext>(
            () => new XmlApplicationContext(Path.Combine(Environment.CurrentDirectory, "Config", "Objects.xml")));

        /// <summary>
        /// Builds the context once, on the first call from any thread.
        /// </summary>
        public static IApplicationContext GetContext()
        {
            return Context.Value;
        }
    }

    public class XmlApplicationContext : IApplicationContext
    {
        private readonly Dictionary<string, XmlElement> Definitions = new Dictionary<string, XmlElement>();
        private readonly Dictionary<string, object> Objects = new Dictionary<string, object>();

        public XmlApplicationContext(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement definition in doc.DocumentElement.GetElementsByTagName("object"))
            {
                Definitions.Add(definition.GetAttribute("id"), definition);
            }
        }

        /// <summary>
        /// A property's value is converted to the property's type; a ref names another object.
        /// </summary>
        public object GetObject(string name)
        {
            lock (Objects)
            {
                object obj;
                if (Objects.TryGetValue(name, out obj)) return obj;
                XmlElement definition = Definitions[name];
                obj = Activator.CreateInstance(Type.GetType(definition.GetAttribute("type"), true));
                foreach (XmlElement property in definition.GetElementsByTagName("property"))
                {
                    PropertyInfo info = obj.GetType().GetProperty(property.GetAttribute("name"));
                    info.SetValue(obj, property.HasAttribute("ref")
                        ? GetObject(property.GetAttribute("ref"))
                        : Convert.ChangeType(property.GetAttribute("value"), info.PropertyType));
                }
                Objects.Add(name, obj);
                return obj;
            }
        }
    }
}
