using System;

namespace BrivaNix
{
    /// <summary>
    /// Base for wrappers that hold one native handle. Equality and hashing go by that handle, so
    /// two wrappers of the same native object are equal.
    /// </summary>
    public class SharedObject
    {
        // Use this method to expose the native handle to the rest of the assembly
        internal IntPtr GetHandle() { return _object; }

        protected IntPtr _object;
        protected SharedObject() { _object = IntPtr.Zero; }

        protected SharedObject(IntPtr ptr) { _object = ptr; }


        public override int GetHashCode()
        {
            // Hashing by the same handle Equals compares keeps the two consistent in dictionaries.
            return _object.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Is the object the same type?
            SharedObject so = obj as SharedObject;
            if (so == null)
                return false;
            // Do the underlying native pointers match?
            return _object == so._object;
        }
    }
}
