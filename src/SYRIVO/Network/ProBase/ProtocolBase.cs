/*
 * Turns protocol message objects into byte packets and back. Pack writes a four-byte ID and then
 * the object's public members as UTF-8 JSON. UnPack takes the bytes after that ID, plus the Type
 * the caller looked up from it, and rebuilds the object through a reflection-made call to
 * DeSerializeJsonData<T>. Each message class derives from ProtocolBase<V> with itself as V; that
 * generic layer computes the ID per class and overrides the virtual hooks of the plain base.
 * UnpackDatas, ChangeDeSerializeType and SimpleTypeBinder read a different layout, field by field
 * with length prefixes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection;
using System.Linq;
using Newtonsoft.Json;

namespace SYRIVO.Network.ProBase
{
    /// <summary>
    /// Each message class inherits this with itself as V, as in Ping : ProtocolBase&lt;Ping&gt;, so
    /// every static field here exists once per message type and is computed from V alone.
    /// </summary>
    public class ProtocolBase<V> : ProtocolBase where V : ProtocolBase<V>
    {
        /// <summary>
        /// Same number as g_PacketID, in BitConverter's machine byte order; OnProtocolReceived
        /// reads it back with BitConverter.ToUInt32, so both ends must share endianness.
        /// Convert.ToUInt32 with base 16 accepts GetHash's 0x prefix: a hash text of 0x12345678
        /// gives 305419896, stored as 78 56 34 12 on a little-endian machine.
        /// </summary>
        static readonly byte[] g_PacketIDByteArray = BitConverter.GetBytes(Convert.ToUInt32(GetHash, 16));
        public static readonly uint g_PacketID = Convert.ToUInt32(GetHash, 16);
        static readonly FieldInfo[] g_FieldInfo = GetFields;
        public ProtocolBase() { }
        protected override FieldInfo[] GetFieldInfo()
        {
            return g_FieldInfo;
        }

        public override byte[] GetHashID()
        {
            return g_PacketIDByteArray;
        }

        public override uint GetPacketID()
        {
            return g_PacketID;
        }

        /// <summary>
        /// Joins V's short name and each field's type Name, in the order reflection returns them,
        /// with spaces, takes MD5 of the UTF-8 bytes and keeps the first four bytes as lowercase
        /// hex after 0x. A class with no fields, such as DisConnect, hashes just its name. Renaming
        /// the class or changing field types or their count changes the ID, but renaming a field
        /// does not.
        /// </summary>
        public static string GetHash
        {
            get
            {
                Type objtype = typeof(V);
                List<string> collection = new List<string>();
                collection.Add(objtype.Name);
                foreach (FieldInfo field in GetFields)
                {
                    collection.Add(field.FieldType.Name);
                }

                byte[] bytes = Encoding.UTF8.GetBytes(string.Join(" ", collection.ToArray()));

                StringBuilder result = new StringBuilder();
                result.Append("0x");
                using (MD5CryptoServiceProvider csp = new MD5CryptoServiceProvider())
                {
                    byte[] re = csp.ComputeHash(bytes);
                    for (int i = 0; i < 4; i++)
                    {
                        result.Append(re[i].ToString("x2"));
                    }
                }

                return result.ToString();
            }
        }

        /// <summary>
        /// Public and non-public instance fields only, so properties never enter the hash even when
        /// JSON writes them.
        /// </summary>
        static FieldInfo[] GetFields { get { return typeof(V).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); } }
    }
    
    public class ProtocolBase
    {
        public ProtocolBase() { }

        /// <summary>
        /// The new object shares reference fields such as arrays and nested LoginData with the
        /// original; the as cast gives null when this object is not a V.
        /// </summary>
        public V ShallowCopy<V>() where V : ProtocolBase
        {
            return MemberwiseClone() as V;
        }

        /// <summary>
        /// Message must exclude the four-byte ID. A null t, as from an unknown ID, returns null
        /// without logging; any exception while deserializing, including one wrapped by
        /// reflection's Invoke, is written to the console and also gives null.
        /// </summary>
        public static ProtocolBase UnPack(byte[] Message, Type t)
        {
            try
            {
                if (t == null)
                    return null;
                return UnpackProtocolBase(t, Message.ToList());
            }
            catch (Exception e)
            {
                Log(e);
                return null;
            }
        }

        public Byte[] Pack()
        {
            var ret = new List<byte>();
            ret.AddRange(GetHashID());
            ret.AddRange(PackDatas());
            return ret.ToArray();
        }

        /// <summary>
        /// Each field in GetFieldInfo order is a four-byte BitConverter length and then that many
        /// bytes, taken from the front of aDatas. Arrays of protocol types hold further
        /// length-prefixed elements read as JSON, a single protocol field is JSON, and any other
        /// field goes through BinaryFormatter.
        /// </summary>
        void UnpackDatas(List<byte> aDatas)
        {
            foreach (var item in GetFieldInfo())
            {
                int size = BitConverter.ToInt32(aDatas.GetRange(0, 4).ToArray(), 0);
                List<byte> data = aDatas.GetRange(4, size);
                // Removing size + 4 bytes brings the next length to index 0; a size beyond the
                // remaining bytes makes GetRange throw.
                aDatas.RemoveRange(0, size + 4);
                if (item.FieldType.IsArray && (item.FieldType.GetElementType().IsSubclassOf(typeof(ProtocolBase))))
                {
                    // A jagged LoginData[][] has an array element type, fails the subclass test
                    // above and falls to the BinaryFormatter branch, so only multidimensional
                    // arrays such as LoginData[,] reach this throw.
                    if (item.FieldType.GetArrayRank() > 1)
                    {
                        throw new Exception("Error ProtocolBase Type ArrayRank > 1");
                    }

                    Type elementType = item.FieldType.GetElementType();
                    List<List<byte>> RetList = new List<List<byte>>();
                    while (data.Count > 0)
                    {
                        int dataSize = BitConverter.ToInt32(data.GetRange(0, 4).ToArray(), 0);
                        var pdata = data.GetRange(4, dataSize);
                        data.RemoveRange(0, dataSize + 4);
                        RetList.Add(pdata);
                    }

                    var rets = RetList.Select(x => UnpackProtocolBase(elementType, x)).ToArray();
                    // rets is a ProtocolBase[], which SetValue cannot store in a field typed like
                    // LoginData[], so ChangeArrayType copies it into an array of the element type.
                    item.SetValue(this,
                        ChangeArrayType(rets, elementType));
                }
                else if (item.FieldType.IsSubclassOf(typeof(ProtocolBase)))
                {
                    ProtocolBase ret = UnpackProtocolBase(item.FieldType, data);
                    item.SetValue(this, ret);
                }
                else
                {
                    item.SetValue(this,
                        ChangeDeSerializeType(data, item.FieldType));
                }
            }
        }

        /// <summary>
        /// Newtonsoft writes public fields and public properties, not the private fields that
        /// GetFields also counts.
        /// </summary>
        List<byte> PackDatas()
        {
            // UTF-8 encoding, matching DeSerializeJsonData, so text outside ASCII round-trips.
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)).ToList();
        }

        /// <summary>
        /// The plain base answers with four zero bytes, ID 0 and no fields; ProtocolBase&lt;V&gt;
        /// overrides all three.
        /// </summary>
        public virtual Byte[] GetHashID()
        {
            return new Byte[4];
        }

        public virtual uint GetPacketID()
        {
            return 0;
        }

        protected virtual FieldInfo[] GetFieldInfo()
        {
            return new FieldInfo[0];
        }

        static readonly MethodInfo g_ChangeArrayType = typeof(ProtocolBase).GetMethod(nameof(ChangeArrayTypeGeneric));

        public static object ChangeArrayType(Array a, Type t)
        {
            var mi = g_ChangeArrayType.MakeGenericMethod(t);
            return mi.Invoke(null, new object[] {a});
        }

        public static T[] ChangeArrayTypeGeneric<T>(Array a)
        {
            // Convert.ChangeType returns a value unchanged when it already has exactly type T, as
            // elements built by UnpackProtocolBase with that type do.
            return a.Cast<Object>().Select(tar => (T) Convert.ChangeType(tar, typeof(T))).ToArray();
        }


        static readonly MethodInfo g_DeSerializeType = typeof(ProtocolBase).GetMethod(nameof(DeSerializeData));
        static readonly MethodInfo DeSerializeJsonDataMethod = typeof(ProtocolBase).GetMethod(nameof(DeSerializeJsonData));
        /// <summary>
        /// JsonConvert builds an object of exactly type t; the as cast yields null when t is not a
        /// protocol type.
        /// </summary>
        static ProtocolBase UnpackProtocolBase(Type t, List<byte> aDatas)
        {
            var genericMethod = DeSerializeJsonDataMethod.MakeGenericMethod(t);
            return genericMethod.Invoke(null, new object[] {aDatas.ToArray()}) as ProtocolBase;
        }

        public static object ChangeDeSerializeType(List<byte> aData, Type t)
        {
            var mi = g_DeSerializeType.MakeGenericMethod(t);
            return mi.Invoke(null, new object[] {aData.ToArray()});
        }

        public static T DeSerializeJsonData<T>(Byte[] aData)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(aData));
        }

        public static T DeSerializeData<T>(Byte[] aData)
        {
            using (MemoryStream ms = new MemoryStream(aData))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SimpleTypeBinder();
                T obj = (T) bf.Deserialize(ms);
                ms.Close();
                return obj;
            }
        }

        public static void Log(object obj)
        {
            Console.WriteLine(obj);
        }

        sealed class SimpleTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the assembly-qualified name and accepts it only when the type, or an
            /// array's element type, is a primitive, string, DateTime or decimal. int and int[]
            /// pass; int[][], List&lt;int&gt; and names Type.GetType cannot resolve throw
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type t = Type.GetType(typeName + ", " + assemblyName);
                Type e = t != null && t.IsArray ? t.GetElementType() : t;
                if (e != null && (e.IsPrimitive || e == typeof(string) || e == typeof(DateTime) || e == typeof(decimal)))
                    return t;
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }
	}
}
