/*
 * Wraps a native observer handle and registers managed callbacks on it, keyed by the Guid's string
 * form; Subscribe and Unsubscribe order their steps around the shared static delegate map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrivaNix;

internal sealed class ObserverBinding : SharedObject
{
    public ObserverBinding(IntPtr observer) : base(observer) { }

    [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
    private static extern int GraphicObserver_RegisterCallback(IntPtr observer, string id, IntPtr callback);

    [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
    private static extern int GraphicObserver_UnregisterCallback(IntPtr observer, string id);

    public delegate void ObservableCallback(ObservableProperty type);

    // Native code holds only the function pointer, so each delegate is kept here until its
    // registration is removed.
    private static readonly Dictionary<string, ObservableCallback> s_callbacks = new Dictionary<string, ObservableCallback>();

    public void Subscribe(Guid id, ObservableCallback callback)
    {
        // The delegate is stored before registering, so it is reachable before native code can
        // call it; reusing a Guid replaces the earlier delegate.
        lock (s_callbacks) s_callbacks[id.ToString()] = callback;
        GraphicObserver_RegisterCallback(this._object, id.ToString(),
            Marshal.GetFunctionPointerForDelegate(callback));
    }

    public void Unsubscribe(Guid id)
    {
        // Unregistering first keeps the delegate alive until native code can no longer call it.
        GraphicObserver_UnregisterCallback(this._object, id.ToString());
        lock (s_callbacks) s_callbacks.Remove(id.ToString());
    }
}
