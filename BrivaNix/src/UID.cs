/*
 * Wraps a ulong identifier with implicit conversions both ways, so the two interchange freely;
 * ToString prints the decimal number.
 */
namespace BrivaNix
{
    public struct UID
    {
        private ulong id;
        
        UID(ulong v)
        {
            id = v;
        }

        public static implicit operator UID(ulong value)
        {
            return new UID(value);
        }

        public static implicit operator ulong(UID uid)
        {
            return uid.id;
        }

        public override string ToString()
        {
            return id.ToString();
        }
    }
}
