// Stand-in for the host framework's parameters manager (ParametersManager.*): models loaded from the
// XML files of src/Models, elements found by path (MDL#m|CFG#c|PRM#p|ATB#a|PPT#p), typed attribute
// values and configuration files. Not the real framework.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using DD.SysDev.System;
using Kernel.Library.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        string AsString();
        object AsObject();
        bool AsBoolean();
        bool ChangeFrom(object sender, object value);
        bool ChangeFromString(object sender, string value);
    }

    public interface IExtendedAttribute : IAttribute
    {
        string Id { get; }
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter
    {
        IAttribute GetAttribute(string attributeId);
        Dictionary<string, IExtendedAttribute> GetAttributes();
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public interface IConfiguration
    {
        IConfiguration GetSubConfiguration(string configurationId);
        IParameter GetParameter(string parameterId);
    }
}

namespace ParametersManager.Valorizations.Model
{
    public interface IModel
    {
        IConfiguration GetConfiguration(string configurationId);
        bool FileExists(string fileName, string version);
        byte[] GetFileContent(string fileName, string version);
        void SetFileContent(string fileName, string version, byte[] content);
    }
}

namespace ParametersManager.Valorizations
{
    /// <summary>
    /// One node of a model: a model (MDL), configuration (CFG), parameter (PRM), attribute (ATB) or
    /// property (PPT). Attributes and properties hold a typed value.
    /// </summary>
    public class Element : IModel, IConfiguration, IParameter, IExtendedAttribute
    {
        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            { "Model", "MDL" }, { "Configuration", "CFG" }, { "Parameter", "PRM" }, { "Attribute", "ATB" }, { "Property", "PPT" }
        };

        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private object value;

        public Element(string kind, string id, string type)
        {
            Kind = kind;
            Id = id;
            Type = type;
            Children = new List<Element>();
        }

        /// <summary>Raised after the value of an attribute changed.</summary>
        public event Action<Element> Changed;

        /// <summary>Raised after a configuration file was written: name, version.</summary>
        public event Action<string, string> FileWritten;

        public string Kind { get; private set; }

        public string Id { get; private set; }

        /// <summary>String, UInt16, Boolean or SupportedValues.</summary>
        public string Type { get; private set; }

        public List<Element> Children { get; private set; }

        public static Element Load(XElement node)
        {
            Element element = new Element(Kinds[node.Name.LocalName], (string)node.Attribute("id"), (string)node.Attribute("type"));
            if (element.Type == "SupportedValues")
            {
                element.value = node.Elements("Value").Select(v => v.Value).ToList();
            }
            else if (element.Type != null)
            {
                element.value = element.Convert((string)node.Attribute("value") ?? string.Empty);
            }
            foreach (XElement child in node.Elements().Where(c => Kinds.ContainsKey(c.Name.LocalName)))
            {
                element.Children.Add(Load(child));
            }
            foreach (XElement file in node.Elements("File"))
            {
                element.files[FileKey((string)file.Attribute("name"), (string)file.Attribute("version"))] = HexaTool.HexaStringToByteArray(file.Value.Trim());
            }
            return element;
        }

        public Element Child(string kind, string id)
        {
            return Children.FirstOrDefault(c => c.Kind == kind && c.Id == id);
        }

        /// <summary>
        /// Copies the values of this tree into another one of the same shape, where the ids of the
        /// other tree end in <paramref name="toSuffix"/> in place of <paramref name="fromSuffix"/>.
        /// </summary>
        public void CopyValuesTo(Element target, string fromSuffix, string toSuffix)
        {
            foreach (Element child in Children.Where(c => c.Kind != "PPT"))
            {
                string targetId = child.Id.EndsWith(fromSuffix) ? child.Id.Substring(0, child.Id.Length - fromSuffix.Length) + toSuffix : child.Id;
                Element targetChild = target.Child(child.Kind, targetId);
                if (targetChild == null)
                {
                    continue;
                }
                if (child.Kind == "ATB" && !Equals(targetChild.value, child.value))
                {
                    targetChild.value = child.value;
                    targetChild.RaiseChanged();
                }
                child.CopyValuesTo(targetChild, fromSuffix, toSuffix);
            }
        }

        #region IModel, IConfiguration, IParameter

        public IConfiguration GetConfiguration(string configurationId)
        {
            return Child("CFG", configurationId);
        }

        public IConfiguration GetSubConfiguration(string configurationId)
        {
            return Child("CFG", configurationId);
        }

        public IParameter GetParameter(string parameterId)
        {
            return Child("PRM", parameterId);
        }

        public IAttribute GetAttribute(string attributeId)
        {
            return Child("ATB", attributeId);
        }

        public Dictionary<string, IExtendedAttribute> GetAttributes()
        {
            return Children.Where(c => c.Kind == "ATB").ToDictionary(c => c.Id, c => (IExtendedAttribute)c);
        }

        public bool FileExists(string fileName, string version)
        {
            return files.ContainsKey(FileKey(fileName, version));
        }

        public byte[] GetFileContent(string fileName, string version)
        {
            byte[] content;
            return files.TryGetValue(FileKey(fileName, version), out content) ? content : null;
        }

        public void SetFileContent(string fileName, string version, byte[] content)
        {
            files[FileKey(fileName, version)] = content;
            if (FileWritten != null)
            {
                FileWritten(fileName, version);
            }
        }

        #endregion

        #region IAttribute

        public string AsString()
        {
            return value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public object AsObject()
        {
            return value;
        }

        public bool AsBoolean()
        {
            return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public bool ChangeFrom(object sender, object newValue)
        {
            object converted;
            try
            {
                converted = newValue is string ? Convert((string)newValue) : System.Convert.ChangeType(newValue, ClrType(), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
            if (!Equals(converted, value))
            {
                value = converted;
                RaiseChanged();
            }
            return true;
        }

        public bool ChangeFromString(object sender, string newValue)
        {
            return ChangeFrom(sender, newValue);
        }

        #endregion

        private static string FileKey(string fileName, string version)
        {
            return version + "/" + fileName;
        }

        private Type ClrType()
        {
            switch (Type)
            {
                case "UInt16": return typeof(ushort);
                case "Boolean": return typeof(bool);
                case "SupportedValues": return typeof(List<string>);
                default: return typeof(string);
            }
        }

        private object Convert(string text)
        {
            switch (Type)
            {
                case "UInt16": return ushort.Parse(text.Length == 0 ? "0" : text, CultureInfo.InvariantCulture);
                case "Boolean": return text.Length != 0 && bool.Parse(text);
                case "SupportedValues": return text.Split(',').ToList();
                default: return text;
            }
        }

        private void RaiseChanged()
        {
            if (Changed != null)
            {
                Changed(this);
            }
        }
    }
}

namespace ParametersManager.Architecture
{
    /// <summary>
    /// Holds the parameter models of a device and finds their elements by path.
    /// </summary>
    public class ParametersManagerBrick : IArchitectureElement
    {
        private readonly Dictionary<string, Element> models = new Dictionary<string, Element>();

        public ParametersManagerBrick()
        {
            ConsistencyEnabled = true;
        }

        public KernelBrick Kernel { get; set; }

        /// <summary>Whether the consistency rules run on changes.</summary>
        public bool ConsistencyEnabled { get; protected set; }

        public void Load(string modelFile)
        {
            Element model = Element.Load(XDocument.Load(modelFile).Root);
            models[model.Id] = model;
        }

        public IModel GetModel(string modelId)
        {
            Element model;
            return models.TryGetValue(modelId, out model) ? model : null;
        }

        /// <summary>
        /// The element at a path such as MDL#Topology|CFG#System_Temp|ATB#x; null when any step is missing.
        /// </summary>
        public object GetElement(string path)
        {
            Element current = null;
            foreach (string step in path.Split('|'))
            {
                int mark = step.IndexOf('#');
                if (mark < 0)
                {
                    return null;
                }
                string kind = step.Substring(0, mark);
                string id = step.Substring(mark + 1);
                current = current == null ? (kind == "MDL" ? (Element)GetModel(id) : null) : current.Child(kind, id);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public IAttribute GetAttribute(string path)
        {
            return GetElement(path) as IAttribute;
        }
    }
}
