/*
 * Holds name-keyed value bags used during serialization, plus reflection-based accessors that read
 * and write members through plain object references. SerializationObjectsList turns a list of
 * string dictionaries into CustomSerializationInfo entries. The typed getters on those entries
 * return a default for a missing key. GetObject<T> falls back to
 * WorksheetSerializer.DeserializeObject on the stored value's string form. GetAsType resolves a
 * type name by scanning every assembly loaded in the current AppDomain. GetSet is the untyped face
 * of GetSetGeneric, which binds a property's getter and setter, or a field, to strongly typed
 * delegates.
 */
using SolmeNex.Profile;
using SolmeNex.Windows.WorkflowsPropertiesUniform;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Xml.Serialization;
using Ionic.Zip;
using Newtonsoft.Json.Serialization;
using SolmeNex.Core;
using SolmeNex.Controls;
using System.Reflection;

namespace SolmeNex.Serialization
{
    public class SerializationObjectsList : List<CustomSerializationInfo>
    {
        public SerializationObjectsList()
        {
        }

        /// <summary>
        /// Only items that are IDictionary&lt;string, string&gt; are copied, each becoming one
        /// CustomSerializationInfo with the same keys and string values. Any other item, including
        /// null, is skipped silently, so the result can be shorter than source.
        /// </summary>
        public SerializationObjectsList(List<object> source)
        {
            foreach (var item in source)
            {
            
                IDictionary<string, string> idt = item as IDictionary<string, string>;
                if (idt != null)
                {
                    CustomSerializationInfo si = new CustomSerializationInfo();
                    foreach (KeyValuePair<string, string> kvp in idt)
                    {
                        si.Add(kvp.Key, kvp.Value);
                    }

                    this.Add(si);
                }
                
            }
        }
    }

    public class SerializationDrawAreaInfo : Dictionary<string, object>
    {
        public SerializationDrawAreaInfo()
        {
        }
    }


    /// <summary>
    /// A string-keyed bag whose typed getters return a default (0, false, empty string or null) for
    /// a missing key instead of throwing.
    /// </summary>
    public class CustomSerializationInfo : Dictionary<string, object>
    {
        public Dictionary<string, string> objectTypes = new Dictionary<string, string>(); 

        /// <summary>
        /// Convert.ToInt32 accepts any IConvertible value, so a stored long, double or numeric
        /// string also works. A double is rounded to even, for example 2.5 becomes 2 and 3.5
        /// becomes 4, and a stored null yields 0.
        /// </summary>
        public int GetInt32(string p)
        {
            if (this.ContainsKey(p))
                return Convert.ToInt32(this[p]);

            return 0;
        }

        /// <summary>
        /// Unlike GetInt32, this is an unboxing cast, so the stored value must be a boxed double; a
        /// boxed int or long throws InvalidCastException rather than converting.
        /// </summary>
        public double GetDouble(string p)
        {
            if (this.ContainsKey(p))
                return (double)this[p];

            return 0;
        }

        public bool GetBool(string p)
        {
            if (this.ContainsKey(p))
                return (bool)this[p];

            return false;
        }


        /// <summary>
        /// The cast returns null for a stored null, so an empty string comes back only when the key
        /// is absent.
        /// </summary>
        public string GetString(string p)
        {
            if (this.ContainsKey(p))
                return (string)this[p];

            return "";
        }


        public object GetObject(string p)
        {
            if (this.ContainsKey(p))
                return this[p];

            return null;
        }

        /// <summary>
        /// The stored value must be a string holding the type's full name. Null comes back when the
        /// key is missing or when no loaded assembly defines the type.
        /// </summary>
        public Type GetAsType(string p)
        {
            if (this.ContainsKey(p))
                return GlobalGetType((string)this[p]);

            return null;
        }

        /// <summary>
        /// Assembly.GetType returns null when an assembly lacks the name, so the loop keeps the
        /// single match. A second match in another assembly throws ArgumentException naming both,
        /// so an ambiguous name never resolves.
        /// </summary>
        private Type GlobalGetType(string typeName)
        {
            Type desiredType = null;
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var assembly in loadedAssemblies)
            {
                var type = assembly.GetType(typeName);
                if (desiredType != null && type != null)
                    throw new ArgumentException("The specified type was found on different assemblies (\"" + desiredType.Assembly.FullName + "\" and  \"" + assembly.FullName + "\")");
                if (type != null)
                    desiredType = type;
            }
            return desiredType;
        }

        /// <summary>
        /// There are three outcomes. A stored null returns null, and a value already of type T is
        /// returned as is. Anything else is turned into a string and passed to
        /// WorksheetSerializer.DeserializeObject; if that throws, the exception is swallowed and
        /// null is returned, the same as for a missing key.
        /// </summary>
        public T GetObject<T>(string p) where T : class
        {
            if (this.ContainsKey(p))
            {
                if (this[p] == null)
                {
                    return null;
                }

                var o = this[p] as T;
                if (o != null)
                {                   
                    return o;
                }

                try
                {
                    o = WorksheetSerializer.DeserializeObject<T>(this[p].ToString(), true);
                    return o;
                }
                catch { }
            }


            return null;
        }
    }

    /// <summary>
    /// Common untyped surface for member accessors. Info is set for properties and FieldInfo for
    /// fields. CollectionType is true when the member's type implements the non-generic
    /// IEnumerable, which includes string.
    /// </summary>
    public abstract class GetSet
    {
        public PropertyInfo Info;
        public string Name;
        public FieldInfo FieldInfo;
        public object Vanilla;

        public bool CollectionType;

        public abstract object Get(object item);
        public abstract void Set(object item, object value);
    }
    
    /// <summary>
    /// T is the declaring type and TR the member type. Both must match the member exactly, since
    /// Delegate.CreateDelegate binds the accessor methods straight into GetValue and SetValue as
    /// open-instance delegates.
    /// </summary>
    public class GetSetGeneric<T, TR> : GetSet
    {
        public delegate TR GetValue(T obj);

        public delegate void SetValue(T obj, TR value);

        private readonly GetValue _get;
        private readonly SetValue _set;

        /// <summary>
        /// With throwOnBindFailure set to true, a mismatched T or TR throws ArgumentException here
        /// rather than on first use. A property without a public setter leaves _set null, so Set
        /// cannot be used on such an accessor.
        /// </summary>
        public GetSetGeneric(PropertyInfo info)
        {
            Name = info.Name;
            Info = info;
            
            CollectionType = Info.PropertyType.GetInterface("IEnumerable", true) != null;

            MethodInfo getter = info.GetGetMethod();
            MethodInfo setter = null;

            setter = info.GetSetMethod();


            _get = (GetValue)Delegate.CreateDelegate(typeof(GetValue), getter, true);

            if (setter != null)
            {
                _set = (SetValue)Delegate.CreateDelegate(typeof(SetValue), setter, true);
            }
        }

        /// <summary>
        /// Fields have no accessor methods, so the private helpers stand in for the delegates; they
        /// go through FieldInfo.GetValue and SetValue.
        /// </summary>
        public GetSetGeneric(FieldInfo info)
        {
            Name = info.Name;
            FieldInfo = info;

            _get = GetFieldValue;
            _set = SetFieldValue;

            CollectionType = FieldInfo.FieldType.GetInterface("IEnumerable", true) != null;
        }

        /// <summary>
        /// Looks up a public property named name on T first and falls back to a public field of
        /// that name. If neither exists, FieldInfo is null and reading FieldType throws
        /// NullReferenceException.
        /// </summary>
        public GetSetGeneric(string name)
        {
            Name = name;
            MethodInfo getter = null;
            MethodInfo setter = null;
            Type elemetType = typeof(T);
            PropertyInfo info = elemetType.GetProperty(name);
            if (info == null)
            {
                FieldInfo = typeof(T).GetField(Name);

                _get = GetFieldValue;
                _set = SetFieldValue;

                CollectionType = FieldInfo.FieldType.GetInterface("IEnumerable", true) != null;
            }
            else
            {
                Info = info;

                CollectionType = Info.PropertyType.GetInterface("IEnumerable", true) != null;

                getter = info.GetGetMethod();
                setter = info.GetSetMethod();

                _get = (GetValue)Delegate.CreateDelegate(typeof(GetValue), getter);

                if (setter != null)
                {
                    _set = (SetValue)Delegate.CreateDelegate(typeof(SetValue), setter);
                }
            }
        }

        private TR GetFieldValue(T obj)
        {
            return (TR)FieldInfo.GetValue(obj);
        }

        private void SetFieldValue(T obj, TR value)
        {
            FieldInfo.SetValue(obj, value);
        }

        /// <summary>
        /// The casts require item to be a T. Set also needs value to cast to TR, and a null value
        /// with a value-type TR throws NullReferenceException from the unboxing.
        /// </summary>
        public override object Get(object item)
        {            
            return _get((T)item);
            
        }

        public override void Set(object item, object value)
        {
            _set((T)item, (TR)value);
        }
    }


   
}
