/*
 * Serializable ID and name pair whose Equals and GetHashCode use only ID, so the pairs (5, "a")
 * and (5, "b") count as equal in lists and dictionaries. ToString shows the name, or "<Null>" when
 * it is null. Changing ID while a pair sits in a hashed collection breaks lookups.
 */
using System;

namespace Solmevel.Presentation.Markup
{
    [Serializable]
    public class NameIDPair
    {
        public NameIDPair(int id , string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public int ID { get; internal set; }

        public string Name { get; private set;}

        public override string ToString()
        {
            if (Name == null)
                return "<Null>";
            else
                return Name;

        }

        public override bool Equals(object obj)
        {
            if ( obj == null || !(obj is NameIDPair))
            {
                return false;
            }
            else
                return (this.ID == ((NameIDPair)obj).ID);
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }
    }
}
