using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace Weldatix.Net.Internet
{
    /// <summary>
    /// Associa ad ogni classe di messaggio un id numerico, ricavato dal nome completo della classe,
    /// cosi' che client e server lo calcolino uguale.
    /// </summary>
    public class NetMessageRegistry
    {
        private static NetMessageRegistry singleton = new NetMessageRegistry();
        public static NetMessageRegistry Singleton { get { return singleton; } }

        private Hashtable idToType = new Hashtable();

        private NetMessageRegistry()
        {
        }

        public int GetClassID(Type type)
        {
            int id = Hash(type);
            lock (idToType) idToType[id] = type;
            return id;
        }

        public Type GetClassType(int classID)
        {
            lock (idToType)
            {
                if (!idToType.ContainsKey(classID))
                {
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type[] types;
                        try { types = a.GetTypes(); }
                        catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                        foreach (Type t in types)
                            if (t != null && !t.IsAbstract && t.IsSubclassOf(typeof(NetMessage)))
                                idToType[Hash(t)] = t;
                    }
                }
                Type type = (Type)idToType[classID];
                if (type == null) throw new MessageException("Unknown message class id " + classID);
                return type;
            }
        }

        // FNV-1a del nome completo
        private static int Hash(Type type)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(type.FullName))
            {
                hash ^= b;
                hash *= 16777619;
            }
            return (int)hash;
        }
    }
}
