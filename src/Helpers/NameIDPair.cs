using System;

namespace Ixmebex.Helpers
{
    /// <summary>
    /// A name with its ID. ToString shows only the name.
    /// </summary>
    public class NameIDPair
    {
        public String Name = "";
        public Int64 ID;

        public NameIDPair(String name, Int64 id)
        {
            Name = name;
            ID = id;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Name and ID are public mutable fields that feed the hash, so don't change them while the
        /// object is a key in a dictionary or set. The constructor replaces the "" default with
        /// whatever name it gets, including null, which hashes as 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.Name == null ? 0 : this.Name.GetHashCode()) ^ this.ID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool bResult = false;
            if (obj != null)
            {
                NameIDPair src = obj as NameIDPair;
                if (src != null)
                {
                    if ((this.Name == src.Name) && (this.ID == src.ID))
                    {
                        bResult = true;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Null equals only null. Otherwise Name and ID must both match.
        /// </summary>
        public static bool operator ==(NameIDPair lhs, NameIDPair rhs)
        {
            bool bResult = false;

            if (Object.Equals(lhs, null))
            {
                if (Object.Equals(rhs, null))
                {
                    bResult = true;            // null == null = true
                }
                else
                {
                    bResult = false;
                }
            }
            else if (Object.Equals(rhs, null))
            {
                bResult = false;
            }
            else
            {
                bResult = ((lhs.Name == rhs.Name) && (lhs.ID == rhs.ID));
            }

            return (bResult);
        }

        public static bool operator !=(NameIDPair lhs, NameIDPair rhs)
        {
            bool bResult = false;

            if (Object.Equals(lhs, null))
            {
                if (Object.Equals(rhs, null))
                {
                    bResult = false;           // null == null = true
                }
                else
                {
                    bResult = true;
                }
            }
            else if (Object.Equals(rhs, null))
            {
                bResult = true;
            }
            else
            {
                bResult = ((lhs.Name != rhs.Name) || (lhs.ID != rhs.ID));
            }

            return (bResult);
        }
    }
}
