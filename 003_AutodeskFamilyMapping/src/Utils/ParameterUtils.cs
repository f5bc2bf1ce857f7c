using System;
using System.Globalization;
using Autodesk.Revit.DB;

namespace Autodesk.FamilyMapping.Utils
{
    /// <summary>Reads and writes host parameters whatever their storage type.</summary>
    public static class ParameterUtils
    {
        /// <summary>The value converted to T; default(T) for a missing parameter or one without a value.</summary>
        public static T GetParameterValue<T>(this Parameter parameter)
        {
            if (parameter == null || !parameter.HasValue)
                return default(T);
            object value;
            switch (parameter.StorageType)
            {
                case StorageType.String: value = parameter.AsString(); break;
                case StorageType.Integer: value = parameter.AsInteger(); break;
                case StorageType.Double: value = parameter.AsDouble(); break;
                case StorageType.ElementId: value = parameter.AsElementId(); break;
                default: return default(T);
            }
            if (value is T)
                return (T)value;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>The value of an element's built-in parameter converted to T; default(T) when it has none.</summary>
        public static T ParameterValue<T>(this Element element, BuiltInParameter parameterId)
        {
            return element == null ? default(T) : element.get_Parameter(parameterId).GetParameterValue<T>();
        }

        /// <summary>
        /// Writes the value converted to the parameter's storage type. Returns false for a missing or read-only
        /// parameter or a null value.
        /// </summary>
        public static bool SetParameterValue<T>(ref Parameter parameter, T value)
        {
            if (parameter == null || parameter.IsReadOnly || value == null)
                return false;
            switch (parameter.StorageType)
            {
                case StorageType.String: return parameter.Set(Convert.ToString(value, CultureInfo.InvariantCulture));
                case StorageType.Integer: return parameter.Set(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                case StorageType.Double: return parameter.Set(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                case StorageType.ElementId: return value is ElementId && parameter.Set(value as ElementId);
            }
            return false;
        }

        /// <summary>The same as SetParameterValue(ref parameter, value), for use on the parameter itself.</summary>
        public static bool SetParameterValue<T>(this Parameter parameter, T value)
        {
            return SetParameterValue(ref parameter, value);
        }
    }
}
