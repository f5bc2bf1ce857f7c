// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): the reader of SMLX
// files, the XML form of the exchange model.
//   <GREXModel ProjectName=".." Number=".." BuildingLocation=".." ConstructionDate=".." ProjectStatus=".." Seed="..">
//     one element per model object, named after its class (GREXBeam or GREXBeamClass, GREXPlate, GREXSection ...)
//   </GREXModel>
// An object's attributes set its properties by name; an attribute ID keeps that id, an object without one gets the
// model's next id. Values: numbers with a decimal point, enum members by name, points and vectors as "x,y,z";
// a property that holds another object takes that object's ID (given in the file; it may come later).
// An object's child elements are named after a property (SectionStart, ReleaseStart, ...), an Add method without
// its "Add" (Point, Bulge, CutOut, Hole, Location, Link, Fold ...) or a put_ method without its "put_"
// (DoubleParameter, IntParameter, StringParameter, Volume: its arguments as attributes, by parameter name). Such
// an element holds its value as text, refers to another object by a ref="ID" attribute, holds one object element,
// or holds the attributes and children of a new object of the kind the property or method takes.
// Only the model's direct children are added to the model's object list. Lengths are in metres, angles in radians.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace ADVANCEEXCHANGEMODELLib16
{
    internal class SmlxReader
    {
        private readonly GREXModel _model;
        private readonly string _fileName;
        private readonly Dictionary<int, object> _byId = new Dictionary<int, object>();
        private readonly List<IGREXObject> _withoutId = new List<IGREXObject>();
        private readonly List<Action> _references = new List<Action>();
        private readonly List<IGREXObject> _modelObjects = new List<IGREXObject>();

        public SmlxReader(GREXModel model, string fileName)
        {
            _model = model;
            _fileName = fileName;
        }

        public void Read()
        {
            if (_model == null)
                throw new GREXReadException("No exchange model to read into.");
            if (string.IsNullOrEmpty(_fileName) || !File.Exists(_fileName))
                throw new GREXReadException("The SMLX file does not exist: " + _fileName);
            XDocument document;
            try
            {
                document = XDocument.Load(_fileName, LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                throw new GREXReadException("The SMLX file is not well-formed XML: " + ex.Message, ex);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new GREXReadException("The SMLX file cannot be read: " + ex.Message, ex);
            }

            XElement root = document.Root;
            if (root == null || root.Name.LocalName != "GREXModel")
                throw Error(root, "the root element must be <GREXModel>");

            // The model is changed only once the whole file has been read.
            var modelValues = new List<Action>();
            foreach (XAttribute attribute in Attributes(root))
            {
                PropertyInfo property = typeof(GREXModel).GetProperties().Concat(typeof(IGREXModel).GetProperties())
                    .FirstOrDefault(p => p.CanWrite && p.Name.Equals(attribute.Name.LocalName, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                    throw Error(root, "the model has no property " + attribute.Name.LocalName);
                Convert(root, attribute.Value, property.PropertyType, value => modelValues.Add(() => property.SetValue(_model, value, null)));
            }

            foreach (XElement element in root.Elements())
            {
                object obj = CreateObject(element, typeof(IGREXObject));
                _modelObjects.Add((IGREXObject)obj);
            }
            // References name the ids the file gives.
            foreach (Action resolve in _references)
                resolve();

            foreach (Action setValue in modelValues)
                setValue();
            // Generated ids come after every id the file gives.
            if (_byId.Count > 0)
                _model.Seed = Math.Max(_model.Seed, _byId.Keys.Max() / 16);
            foreach (IGREXObject obj in _withoutId)
                obj.ID = _model.GenerateNextID();
            foreach (IGREXObject obj in _modelObjects)
                _model.AddObject(obj);
        }

        /// <summary>An object element: its class from the element name, filled from its attributes and children.</summary>
        private object CreateObject(XElement element, Type expected)
        {
            Type type = ClassNamed(element.Name.LocalName);
            if (type == null)
                throw Error(element, "<" + element.Name.LocalName + "> is not a kind of exchange object");
            if (expected != null && !expected.IsAssignableFrom(type))
                throw Error(element, "a " + element.Name.LocalName + " cannot stand where a " + expected.Name + " is wanted");
            return Fill(Activator.CreateInstance(type), element);
        }

        private object Fill(object obj, XElement element)
        {
            XAttribute idAttribute = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "ID");
            if (obj is IGREXObject grexObject)
            {
                int id = 0;
                if (idAttribute != null && !int.TryParse(idAttribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    throw Error(element, "the ID \"" + idAttribute.Value + "\" is not a whole number");
                if (id > 0)
                {
                    if (_byId.ContainsKey(id))
                        throw Error(element, "the ID " + id + " is given twice");
                    grexObject.ID = id;
                    _byId[id] = obj;
                }
                else
                {
                    _withoutId.Add(grexObject);
                }
            }
            else if (idAttribute != null)
            {
                throw Error(element, "a " + obj.GetType().Name + " has no ID");
            }

            foreach (XAttribute attribute in Attributes(element).Where(a => a.Name.LocalName != "ID"))
            {
                PropertyInfo property = Property(obj.GetType(), attribute.Name.LocalName);
                if (property == null)
                    throw Error(element, obj.GetType().Name + " has no property " + attribute.Name.LocalName);
                Convert(element, attribute.Value, property.PropertyType, value => property.SetValue(obj, value, null));
            }
            foreach (XElement child in element.Elements())
                ApplyChild(obj, child);
            return obj;
        }

        /// <summary>A child element of an object: a property value, an item to add, or a put_ call.</summary>
        private void ApplyChild(object obj, XElement child)
        {
            string name = child.Name.LocalName;
            Type type = obj.GetType();
            PropertyInfo property = Property(type, name);
            if (property != null)
            {
                Value(child, property.PropertyType, value => property.SetValue(obj, value, null));
                return;
            }
            MethodInfo add = type.GetMethods().FirstOrDefault(m => m.Name.Equals("Add" + name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == 1);
            if (add != null)
            {
                Value(child, add.GetParameters()[0].ParameterType, value => add.Invoke(obj, new[] { value }));
                return;
            }
            MethodInfo put = type.GetMethods().FirstOrDefault(m => m.Name.Equals("put_" + name, StringComparison.OrdinalIgnoreCase)
                                                                   || (m.Name.Equals("Add" + name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length > 1));
            if (put != null)
            {
                ParameterInfo[] parameters = put.GetParameters();
                var arguments = new object[parameters.Length];
                foreach (XAttribute attribute in Attributes(child))
                {
                    int index = Array.FindIndex(parameters, p => p.Name.Equals(attribute.Name.LocalName, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                        throw Error(child, put.Name + " takes no " + attribute.Name.LocalName);
                    Convert(child, attribute.Value, parameters[index].ParameterType, value => arguments[index] = value);
                }
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (arguments[i] == null && parameters[i].ParameterType.IsValueType)
                        throw Error(child, put.Name + " needs " + parameters[i].Name);
                }
                put.Invoke(obj, arguments);
                return;
            }
            throw Error(child, type.Name + " has no property or list " + name);
        }

        /// <summary>The value an element holds: a reference, one object element, text, or a new object of the type.</summary>
        private void Value(XElement element, Type type, Action<object> assign)
        {
            XAttribute reference = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "ref");
            List<XElement> children = element.Elements().ToList();
            if (reference != null)
            {
                if (Attributes(element).Any(a => a.Name.LocalName != "ref") || children.Count > 0)
                    throw Error(element, "an element with ref holds nothing else");
                Reference(element, reference.Value, type, assign);
            }
            else if (!Attributes(element).Any() && children.Count == 1 && ClassNamed(children[0].Name.LocalName) != null)
            {
                assign(CreateObject(children[0], type));
            }
            else if (!Attributes(element).Any() && children.Count == 0 && (element.Value.Trim().Length > 0 || type == typeof(string)))
            {
                Convert(element, element.Value, type, assign);
            }
            else
            {
                Type implied = ClassFor(type);
                if (implied == null)
                    throw Error(element, "<" + element.Name.LocalName + "> must hold an object element saying which kind of " + type.Name + " it is");
                assign(Fill(Activator.CreateInstance(implied), element));
            }
        }

        /// <summary>Text to a value of the type; for an object type the text is the ID of an object of the file.</summary>
        private void Convert(XElement element, string text, Type type, Action<object> assign)
        {
            text = text.Trim();
            try
            {
                if (type == typeof(string))
                    assign(text);
                else if (type == typeof(int))
                    assign(int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture));
                else if (type == typeof(double))
                    assign(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
                else if (type == typeof(bool))
                    assign(text == "1" || (text != "0" && bool.Parse(text)));
                else if (type.IsEnum)
                    assign(EnumValue(element, text, type));
                else if (type == typeof(GREXGeometryPoint))
                {
                    double[] v = Triple(element, text);
                    assign(new GREXGeometryPointClass { x = v[0], y = v[1], z = v[2] });
                }
                else if (type == typeof(GREXGeometryVector) || type == typeof(GREXDirection))
                {
                    double[] v = Triple(element, text);
                    assign(new GREXGeometryVectorClass { x = v[0], y = v[1], z = v[2] });
                }
                else
                    Reference(element, text, type, assign);
            }
            catch (FormatException)
            {
                throw Error(element, "\"" + text + "\" is not a " + type.Name);
            }
            catch (OverflowException)
            {
                throw Error(element, "\"" + text + "\" is out of range for a " + type.Name);
            }
        }

        /// <summary>Resolved once every object of the file has its id.</summary>
        private void Reference(XElement element, string text, Type type, Action<object> assign)
        {
            if (!int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
                throw Error(element, "\"" + text + "\" is not the ID of an object");
            _references.Add(() =>
            {
                if (!_byId.TryGetValue(id, out object target))
                    throw Error(element, "no object has the ID " + id);
                if (!type.IsInstanceOfType(target))
                    throw Error(element, "the object " + id + " is not a " + type.Name);
                assign(target);
            });
        }

        private static object EnumValue(XElement element, string text, Type type)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                return Enum.ToObject(type, number);
            string name = Enum.GetNames(type).FirstOrDefault(n => n.Equals(text, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                throw Error(element, "\"" + text + "\" is not one of " + type.Name + " (" + string.Join(", ", Enum.GetNames(type)) + ")");
            return Enum.Parse(type, name);
        }

        private static double[] Triple(XElement element, string text)
        {
            string[] parts = text.Split(new[] { ',', ' ', ';', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                throw Error(element, "\"" + text + "\" is not three coordinates x,y,z");
            return parts.Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        private static PropertyInfo Property(Type type, string name)
        {
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
            return properties.FirstOrDefault(p => p.Name == name) ?? properties.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The exchange object class an element names: "GREXBeam" or "GREXBeamClass".</summary>
        private static Type ClassNamed(string name)
        {
            Type type = ExchangeTypes.FirstOrDefault(t => t.Name == name + "Class") ?? ExchangeTypes.FirstOrDefault(t => t.Name == name);
            return type != null && type.IsClass && !type.IsAbstract && type != typeof(GREXModelClass) && type.GetConstructor(Type.EmptyTypes) != null ? type : null;
        }

        /// <summary>The class to make for a property or argument type, when the type tells it.</summary>
        private static Type ClassFor(Type type)
        {
            if (type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                return type;
            var coClass = (System.Runtime.InteropServices.CoClassAttribute)Attribute.GetCustomAttribute(type, typeof(System.Runtime.InteropServices.CoClassAttribute));
            if (coClass != null)
                return coClass.CoClass;
            string name = type.Name.StartsWith("IGREX", StringComparison.Ordinal) ? type.Name.Substring(1) : type.Name;
            Type candidate = ClassNamed(name);
            return candidate != null && type.IsAssignableFrom(candidate) ? candidate : null;
        }

        private static readonly Type[] ExchangeTypes = typeof(SmlxReader).Assembly.GetExportedTypes()
            .Where(t => t.Namespace == typeof(SmlxReader).Namespace).ToArray();

        /// <summary>The element's own attributes (namespace declarations left out).</summary>
        private static IEnumerable<XAttribute> Attributes(XElement element) => element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName.Length == 0);

        private static GREXReadException Error(XElement element, string message)
        {
            int line = element is IXmlLineInfo info && info.HasLineInfo() ? info.LineNumber : 0;
            return new GREXReadException("SMLX file, line " + line + ": " + message + ".");
        }
    }
}
