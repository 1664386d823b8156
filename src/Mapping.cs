/*
 * Binds string names to public fields or properties of per-type instances and writes values to
 * them through reflection. AddType registers a type with no instance yet. SetInstance supplies the
 * object and pushes it into every link already made for that type. Add resolves a member of T and
 * stores a link that captures whatever instance is current. SetValue then writes through the link,
 * and a name with no link goes into a remainder dictionary that GetRemainCount, GetRemainValue and
 * ClearRemain read and reset.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameKernel
{
    /// <summary>
    /// 두 객체간의 매핑을 지원하는 클래스
    /// </summary>
    public class Mapping
    {
        /// <summary>
        /// One mapping entry: the owning type, the object written to and the member; Add fills
        /// exactly one of fieldInfo and propertyInfo.
        /// </summary>
        private class link
        {
            public Type              type;
            public object            instance;
            public FieldInfo         fieldInfo;
            public PropertyInfo      propertyInfo;
        }

        /// <summary>
        /// Key presence means the type is registered; the value stays null until SetInstance.
        /// </summary>
        private Dictionary<Type, object>      instances     = new Dictionary<Type, object>();
        /// <summary>
        /// Values passed to SetValue under unmapped names; they are stored with Add, so a second
        /// unmapped SetValue with the same name throws until ClearRemain runs.
        /// </summary>
        private Dictionary<string, object>    remainValues  = new Dictionary<string, object>();
        /// <summary>
        /// Keyed by the caller-facing name, which may differ from the member name on T.
        /// </summary>
        private Dictionary<string, link>      map           = new Dictionary<string, link>();
            
        /// <summary>
        /// 추가할 수 있는 타입을 등록한다.
        /// </summary>
        public void AddType<T>()
        {
            if (instances.ContainsKey(typeof(T)))
                throw new Exception("Mapping : try to add duplicate type " + typeof(T));
            
            // Registration stores null. Add does not require the type to be registered.
            instances[typeof(T)] = null;
        }
        
        /// <summary>
        /// 주어진 타입에 해당하는 인스턴스를 설정한다.
        /// </summary>
        public void SetInstance<T>(T instance)
        {
            Type t = typeof(T);
            if (instances.ContainsKey(t) == false)
                throw new Exception("Mapping.SetInstance unknown type " + typeof(T));
            
            instances[t] = instance;

            // Links added before this call receive the instance here; a link added later takes it
            // in Add.
            foreach (var entry in map)
            {
                if (entry.Value.type == t)
                    entry.Value.instance = instance;
            }
        }
            
        public void Add<T>(string fieldName)
        {
            Add<T>(fieldName, fieldName);
        }
        
        /// <summary>
        /// 타겟 필드와 매핑 정보를 추가한다.
        /// </summary>
        public void Add<T>(string fieldName, string targetFieldName)
        {
            // Only the outer name must be unique, so one member of T can be mapped under several
            // names.
            if (map.ContainsKey(fieldName))
                throw new Exception("Mapping.Add duplicate fieldname " + fieldName);
            
            Type t = typeof(T);
            object instance;
            // TryGetValue leaves instance null when T is unregistered or its instance is not yet
            // set.
            instances.TryGetValue(t, out instance);
            
            // A field is looked up before a property, so a field wins over a property of the same
            // name; GetField and GetProperty called with only a name match public members.
            FieldInfo fieldInfo = t.GetField(targetFieldName);
            if (fieldInfo != null)
            {
                map.Add(fieldName, new link() { type = typeof(T), instance = instance, fieldInfo = fieldInfo });
                return;
            }
            
            PropertyInfo propInfo = t.GetProperty(targetFieldName);
            if (propInfo != null)
            {
               map.Add(fieldName, new link() { type = typeof(T), instance = instance, propertyInfo = propInfo });
               return;
            }
                        
            throw new Exception("Mapping.Add unknown fieldname " + typeof(T) + "." + targetFieldName);
        }
        
        public void SetValue(string fieldName, object value)
        {
            link l = null;
            if (map.TryGetValue(fieldName, out l)==false)
            {
                remainValues.Add(fieldName, value);
                return;                     
            }
            
            if (l.fieldInfo != null)
            {
                l.fieldInfo.SetValue(l.instance, value);
                return;
            }
            
            if (l.propertyInfo != null)
            {
                l.propertyInfo.SetValue(l.instance, value, null);
                return;
            }
        }
        
        /// <summary>
        /// Throws KeyNotFoundException when T was never registered with AddType.
        /// </summary>
        public T GetInstance<T>()
        {
            return (T)instances[typeof(T)];
        }
      
        
        public void ClearRemain()
        {
            remainValues.Clear();
        }
        
        /// <summary>
        /// map()에 등록되지 않은 필드에 대한SetValue() 유무 검사
        /// </summary>
        public int GetRemainCount()
        {
            return remainValues.Count;
        }
        
        
        /// <summary>
        /// map()에 등록되지 않은 필드에 대한SetValue() 호출 인자중 값을 얻는다.
        /// </summary>
        public T GetRemainValue<T>(string fieldName)
        {
            // Throws KeyNotFoundException for a name never stored, or InvalidCastException when T
            // does not match the stored value.
            return (T)remainValues[fieldName];
        }

    }
}
