/*
 * A serializable name–value string pair whose equality and hash depend on the name alone, compared
 * case-sensitively.
 */
using System;

namespace QuateVia.adventuremap
{
    [Serializable]
    public class MapVar : IEquatable<MapVar>
    {
        public const string GLOBAL_PREFIX = "G_";
        
        public string name;
        public string value;

        public MapVar() {}

        public MapVar(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
        

        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            return obj is MapVar && Equals((MapVar) obj);
        }
        
        /// <summary>
        /// Values are ignored: two vars named "hp" holding "1" and "2" are equal, and a null or
        /// nameless other never is.
        /// </summary>
        public bool Equals(MapVar other)
        {
            if (other == null || other.name == null) return false;
            return other.name.Equals(this.name);
        }
    }
}
