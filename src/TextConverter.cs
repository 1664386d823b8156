/*
 * Turns text into typed values. Convert fills a static table of per-type parsers on first use and
 * looks up the exact target type. Enums and arrays of enums are parsed by reflection, and any
 * other unlisted type yields null. TryMethod finds a type and a public method by name, converts
 * each string argument to its parameter's type in order, and invokes the method with no target.
 * Parsers for the secure number types build new objects from the parsed value, and most parsers
 * wrap a failure in an Exception carrying the input text and the inner error.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;

namespace GameKernel
{
    public static class  TextConverter
    {
        private static void ListMethod(string typeName) {
        }
        
        public static void TryMethod(string typeName, string methodName, string[] argList)
        {
            // Type.GetType with a plain name only finds types in the calling assembly or mscorlib;
            // other types need an assembly-qualified name.
            Type type = Type.GetType(typeName);
            if (type == null)
                throw new Exception("invalid type name");
            
            // GetMethod by name matches public methods only and throws AmbiguousMatchException
            // when the name is overloaded.
            MethodInfo method = type.GetMethod(methodName);
            if (method == null)
                throw new Exception("invalid method name");
            
            List<object> args = new List<object>();
            int i = 0;
            // Arguments are taken by position: extra strings are ignored, and too few throw
            // IndexOutOfRangeException.
            foreach(var p in method.GetParameters())
            {
                object value = Convert(argList[i++], p.ParameterType);
                args.Add(value);
            }
            
            // A null target means the method must be static.
            method.Invoke(null, args.ToArray());
        }
        
        delegate object ConvertFrom(string value);
        /// <summary>
        /// Keyed by exact type, so a derived or nullable type finds no parser here.
        /// </summary>
        static Dictionary<Type, ConvertFrom> converters = new Dictionary<Type, ConvertFrom>();
        static void initConverters()
        {
            if (converters.Count > 0)
                return;

            converters[typeof(int)] = textToInt32;
            converters[typeof(uint)] = textToUInt32;
            converters[typeof(float)] = textToFloat;
            converters[typeof(string)] = textToText;
            converters[typeof(bool)] = textToBool;
            converters[typeof(SecureBool)] = textToSecureBool;
            converters[typeof(SecureShort)] = textToSecureShort;
            converters[typeof(SecureInt)] = textToSecureInt;
            converters[typeof(SecureInt[])] = textToSecureIntArray;
            converters[typeof(SecureFloat)] = textToSecureFloat;
            converters[typeof(SecureFloat[])] = textToSecureFloatArray;
            converters[typeof(Int16)] = textToInt16;
            converters[typeof(Int64)] = textToInt64;
            converters[typeof(SByte)] = textToSByte;
        }
            
        /// <summary>
        /// 문자열 텍스트를 실제 변수형으로 변환한다.
        /// </summary>
        public static object Convert(string value, Type type)
        {   
            initConverters();
            
            ConvertFrom converter;
            if (converters.TryGetValue(type, out converter) == false)
            {
                // Case-insensitive, and numeric text such as "2" also parses.
                if (type.IsEnum)
                    return Enum.Parse(type, value, true);
                
                // HasElementType is true for arrays, so an array of an enum type goes to
                // textToEnumArray.
                if (type.HasElementType && type.GetElementType().IsEnum)
                    return textToEnumArray(value, type.GetElementType());
                
                // Returns null rather than throwing, so TryMethod would pass null for that
                // parameter.
                return null;
            }
            
            return converter(value);
        }

        private static object textToEnumArray(string value, Type type)
        {
            try
            {
                string[] list = value.Split(new char[]{';'});
                // ';' is tried first and ',' only when ';' yields a single piece: "A;B" and "A,B"
                // both give two items, and "A" gives one.
                if (list.Length <= 1)
                    list = value.Split(new char[]{','});
                
                Array array = Array.CreateInstance(type, list.Length);
                for(int i = 0 ; i < list.Length; ++i)
                {
                    // This Enum.Parse call is case-sensitive, unlike the single-enum path.
                    array.SetValue(Enum.Parse(type, list[i]), i);
                }
                return array;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("converting {0} into SecureInt FAILED\n{1}", value, ex.ToString()));
            }
        }
 
        private static object textToInt32(string value)
        {
            try
            {
                // Convert.ToInt32 parses with the current culture and returns 0 for null.
                return System.Convert.ToInt32(value);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("converting {0} into Int32 FAILED\n{1}", value, ex.ToString()));
            }
        }
        
        private static object textToUInt32(string value)
        {
            // Unlike textToInt32, a FormatException or OverflowException reaches the caller
            // unwrapped.
            return System.Convert.ToUInt32(value);
        }
         
        private static object textToFloat(string value)
        {
            // Float text takes '.' as its decimal separator on every machine.
            return System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }
        
        private static object textToText(string value)
        {
            return value;
        }
        
        private static object textToBool(string value)
        {
            // Any text other than true, t, false or f in any case gives false, so "yes" reads as
            // false.
            switch (value.ToLower())
            {
            case "true": case "t": return true;
            case "false": case "f" : return false;
            }
            return false;
        }

        private static object textToSecureBool(string value)
        {
            try
            {
                // Convert.ToBoolean only accepts "true" or "false", ignoring case and surrounding
                // spaces, so "t" fails here even though textToBool accepts it.
                return new SecureBool( System.Convert.ToBoolean( value ) );
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("converting {0} into SecureInt FAILED\n{1}", value, ex.ToString()));
            }
        }

        private static object textToSecureShort(string value)
        {
            try
            {
                // Values outside the short range throw OverflowException, which is wrapped below.
                return new SecureShort( System.Convert.ToInt16( value ) );
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("converting {0} into SecureInt FAILED\n{1}", value, ex.ToString()));
            }
        }

        private static object textToSecureInt(string value)
        {
            try
            {
                int Value = System.Convert.ToInt32( value );
                // The parameterless constructor first spreads zero, then the initializer sets
                // Value, so the parts are drawn twice.
                return new SecureInt() { Value = Value };

            }
            catch (Exception ex)
            {
                throw new Exception( string.Format("converting {0} into SecureInt FAILED\n{1}", value, ex.ToString() ) );
            }
        }

        private static object textToSecureIntArray(string value)
        {
            try
            {
                // Only ';' separates items here: "1;2;3" gives three SecureInts, and an empty
                // string gives one empty item that fails to parse.
                string[] array = value.Split(new char[] { ';' });
                SecureInt[] result = new SecureInt[array.Length];
                for (int i = 0; i < array.Length; ++i)
                {
                    var Value = System.Convert.ToInt32(array[i]);
                    result[i] = new SecureInt(Value);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("converting {0} into SecureInt FAILED\n{1}", value, ex.ToString()));
            }
        }

        private static object textToSecureFloat(string value)
        {
            try
            {
                // Invariant culture, as in textToFloat, so "1.5" means one and a half on every
                // machine.
                float Value = System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
                return new SecureFloat() { Value = Value };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("converting {0} into SecureFloat FAILED\n{1}", value, ex.ToString()));
            }
        }

        private static object textToSecureFloatArray(string value)
        {
            try
            {
                string[] array = value.Split(new char[] { ';' });
                SecureFloat[] result = new SecureFloat[array.Length];
                for (int i = 0; i < array.Length; ++i)
                {
                    var Value = System.Convert.ToSingle(array[i], CultureInfo.InvariantCulture);
                    result[i] = new SecureFloat(Value);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("converting {0} into SecureFloat FAILED\n{1}", value, ex.ToString()));
            }
        }   

        private static object textToInt16(string value)
        {
            // Current culture and no wrapping: parse errors reach the caller as they are, and the
            // same holds for the two parsers below.
            return System.Convert.ToInt16(value);
        }
        
        private static object textToInt64(string value)
        {
            return System.Convert.ToInt64(value);
        }

        private static object textToSByte(string value)
        {
            return System.Convert.ToSByte(value);
        }
    }
}
