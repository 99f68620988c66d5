/*
 * Wraps a native graphic object, held as the handle _object inherited from SharedObject, and
 * forwards name, visibility, transform, binding and alignment calls to the native library.
 * Property-change notification sits on a native observer. The first subscriber registers one
 * callback under a per-instance Guid, and managed handlers collect in a multicast delegate. The
 * native subscription is dropped when the last handler leaves, when a Deletion notice arrives, or
 * on Dispose. Notifications are raised on the dispatcher captured when the first Graphic is built,
 * which every instance shares.
 */
using FENVOTRO.Util.Bevel;
using OpenTK;
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace BrivaNix
{
    public abstract class Graphic : SharedObject, IDisposable
    {
        /// <summary>
        /// Key for the native subscription. It is created on the first subscription and then kept,
        /// so every later Unsubscribe or re-Subscribe uses the same value.
        /// </summary>
        Guid _uniqueHandle = Guid.Empty;

        /// <summary>
        /// Managed handlers, changed only through the compare-and-swap loops below.
        /// </summary>
        private EventHandler<ObservablePropertyEventArgs> m_propertyChanged;

        /// <summary>
        /// The dispatcher field is static, so only the first instance sets it. Instances created
        /// later on other threads still raise their events on that first thread.
        /// </summary>
        internal Graphic(IntPtr c_object) : base(c_object)
        {
            if (m_dispatcher == null)
                m_dispatcher = Dispatcher.CurrentDispatcher;
        }

        #region p/invoke

        [DllImport("BevelComponents.dll")]
        private static extern UID Graphic_GetUID(IntPtr graphic);

        [DllImport("BevelComponents.dll")]
        private static extern bool Graphic_GetVisible(IntPtr graphic);

        [DllImport("BevelComponents.dll")]
        private static extern void Graphic_SetVisible(IntPtr graphic, bool visible, bool canUndo);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string Graphic_GetName(IntPtr graphic);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        private static extern void Graphic_SetName(IntPtr graphic, string name);

        [DllImport("BevelComponents.dll")]
        private unsafe static extern float* Graphic_GetTransformData(IntPtr graphic);

        [DllImport("BevelComponents.dll")]
        private unsafe static extern void Graphic_SetTransformData(IntPtr graphic, float* matrix);

        [DllImport("BevelComponents.dll")]
        private static extern void Graphic_Translate(IntPtr graphic, float tx, float ty, float tz);

        [DllImport("BevelComponents.dll")]
        private static extern void Graphic_SetPosition(IntPtr graphic, float abs_tx, float abs_ty, float abs_tz);

        [DllImport("BevelComponents.dll")]
        private static extern bool Graphic_IsAligned(IntPtr graphic);

        [DllImport("BevelComponents.dll")]
        private static extern int Graphic_Bind(IntPtr graphic);

        [DllImport("BevelComponents.dll")]
        private static extern void Graphic_Draw(IntPtr graphic);

        [DllImport("BevelComponents.dll")]
        private static extern int Graphic_UnBind(IntPtr graphic);

        [DllImport("BevelComponents.dll")]
        private static extern void Graphic_TransformChangeStart(IntPtr graphic);

        [DllImport("BevelComponents.dll")]
        private static extern void Graphic_TransformChangeStop(IntPtr graphic);

        [DllImport("BevelComponents.dll", CharSet = CharSet.Unicode)]
        private static extern bool Graphic_IsNameValid([MarshalAs(UnmanagedType.LPWStr)] string name);

        [DllImport("BevelComponents.dll")]
        private static extern IntPtr Graphic_GetGraphicObserver(IntPtr graphic);

        #endregion p/invoke

        #region Propertys

        #region Handle

        /// <summary>
        /// Read from native code on every access; nothing is cached on the managed side.
        /// </summary>
        public UID UID
        {
            get { return Graphic_GetUID(_object); }
        }
        #endregion

        #region Visible

        public bool Visible
        {
            get { return Graphic_GetVisible(_object); }
        }

        public void SetVisible(bool visible, bool canUndo)
        {
            Graphic_SetVisible(_object, visible, canUndo);
        }
        #endregion

        #region Name

        public string Name
        {
            get { return Graphic_GetName(_object); }
            set
            {
                Graphic_SetName(_object, value);
            }
        }
        #endregion

        #region Bind
        public int Bind()
        {
            return Graphic_Bind(_object);
        }

        public void Draw()
        {
            Graphic_Draw(_object);
        }

        public int UnBind()
        {
            return Graphic_UnBind(_object);
        }

        #endregion

        #region IsAligned
        public bool IsAligned
        {
            get { return Graphic_IsAligned(_object); }
        }
        #endregion

        #region TransformChangeStart/Stop
        public void TransformChangeStart()
        {
            Graphic_TransformChangeStart(_object);
        }

        public void TransformChangeStop()
        {
            Graphic_TransformChangeStop(_object);
        }
        #endregion

        #region IsNameValid
        /// <summary>
        /// Static check that needs no instance; the name is marshalled as a null-terminated UTF-16
        /// string.
        /// </summary>
        public static bool IsNameValid(string name)
        {
            return Graphic_IsNameValid(name);
        }
        #endregion

        #region Object Identity
        /// <summary>
        /// Two wrappers are equal only when they share the native pointer and also report the same
        /// UID, so both values are read from each side.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Graphic other))
                return false;

            return _object == other._object && UID == other.UID;

        }
        #endregion

        #region Transform
        public unsafe Matrix4 Transform
        {
            get
            {
                // Reads 16 floats in column order and copies them at once into the returned
                // matrix. Element k goes to row k % 4 and column k / 4, e.g. matrixPtr[13] lands
                // in M24 (row 2, column 4).
                float* matrixPtr = Graphic_GetTransformData(_object);
                // OpenTK matrices are row based, but the raw underlying data is column based

                Matrix4 transform = Matrix4.Identity;
                transform.M11 = matrixPtr[0];
                transform.M21 = matrixPtr[1];
                transform.M31 = matrixPtr[2];
                transform.M41 = matrixPtr[3];

                transform.M12 = matrixPtr[4];
                transform.M22 = matrixPtr[5];
                transform.M32 = matrixPtr[6];
                transform.M42 = matrixPtr[7];

                transform.M13 = matrixPtr[8];
                transform.M23 = matrixPtr[9];
                transform.M33 = matrixPtr[10];
                transform.M43 = matrixPtr[11];

                transform.M14 = matrixPtr[12];
                transform.M24 = matrixPtr[13];
                transform.M34 = matrixPtr[14];
                transform.M44 = matrixPtr[15];

                return transform;
            }
            set
            {
                // Written back column based, in the order the getter reads it.
                float* matrixPtr = stackalloc float[16];
                // value[row, column] is zero-based, so column 3, row 1 fills matrixPtr[13] from
                // M24, the element the getter reads from that index. The stack buffer lasts only
                // until the setter returns.
                for (int column = 0; column < 4; column++)
                    for (int row = 0; row < 4; row++)
                        matrixPtr[column * 4 + row] = value[row, column];
                Graphic_SetTransformData(_object, matrixPtr);
            }
        }

        public void Translate(float tx, float ty, float tz)
        {
            Graphic_Translate(_object, tx, ty, tz);
        }

        public void SetPosition(float x, float y, float z)
        {
            Graphic_SetPosition(_object, x, y, z);
        }
        #endregion

        #endregion

        #region Property changed event
        /// <summary>
        /// observables linked to this event must use
        /// an OnPropertyChanged method to propagate changes
        /// </summary>
        public event EventHandler<ObservablePropertyEventArgs> OnPropertyChanged
        {
            // Only the first subscriber while unregistered reaches the native side; a Guid from an
            // earlier registration is reused.
            add
            {
                if (!m_observerRegistered)
                {
                    if (_uniqueHandle == Guid.Empty)
                        _uniqueHandle = Guid.NewGuid();

                    // Stored in a field so the delegate handed to native code stays reachable for
                    // as long as this Graphic does.
                    m_observerCallback = OnPropertyChangedNative;

                    // Register on first registration only
                    IntPtr observer = Graphic_GetGraphicObserver(_object);
                    ObserverBinding helper = new ObserverBinding(observer);
                    helper.Subscribe(_uniqueHandle, m_observerCallback); // NEED TO UNREGISTER AGAIN! IS DONE IN VALUECHANGED REMOVE

                    m_observerRegistered = true;
                }

                // always add to local listeners
                AddOnPropertyChanged(value);

                // Counts every add, duplicates included, so a handler added twice needs two
                // removes before the count reaches zero.
                m_numListeners++;
            }
            remove
            {
                // Only a handler that was actually removed lowers the count.
                if (RemoveOnPropertyChanged(value))
                    m_numListeners--;

                // Remove event handler if nobody listens anymore
                if (m_numListeners == 0 && m_observerRegistered)
                {
                    // Unsubscribes with the same Guid used at Subscribe, and a later add registers
                    // again.
                    IntPtr observer = Graphic_GetGraphicObserver(_object);
                    ObserverBinding helper = new ObserverBinding(observer);
                    helper.Unsubscribe(_uniqueHandle);

                    m_observerRegistered = false;
                }
            }
        }

        /// <summary>
        /// Number of adds minus the removes that actually removed a handler.
        /// </summary>
        private int m_numListeners = 0;
        /// <summary>
        /// True while the native observer holds the callback. It is set by the first add and
        /// cleared by the last remove, a Deletion notice or Dispose.
        /// </summary>
        private bool m_observerRegistered = false;
        private ObserverBinding.ObservableCallback m_observerCallback;

        /// <summary>
        /// Lock-free add: reads the current list, builds a combined one and stores it only if no
        /// other thread replaced the list meanwhile; otherwise it retries with the fresh value.
        /// </summary>
        private void AddOnPropertyChanged(EventHandler<ObservablePropertyEventArgs> handler)
        {
            EventHandler<ObservablePropertyEventArgs> prevHandler;
            EventHandler<ObservablePropertyEventArgs> newHandler;
            do
            {
                prevHandler = m_propertyChanged;
                newHandler = (EventHandler<ObservablePropertyEventArgs>)Delegate.Combine(prevHandler, handler);
            } while (System.Threading.Interlocked.CompareExchange(ref m_propertyChanged, newHandler, prevHandler) != prevHandler);
        }
        /// <summary>
        /// Same loop for removal. Delegate.Remove returns the same list when the handler is absent,
        /// so the result is false and the listener count is left alone.
        /// </summary>
        private bool RemoveOnPropertyChanged(EventHandler<ObservablePropertyEventArgs> handler)
        {
            EventHandler<ObservablePropertyEventArgs> prevHandler;
            EventHandler<ObservablePropertyEventArgs> newHandler;
            do
            {
                prevHandler = m_propertyChanged;
                newHandler = (EventHandler<ObservablePropertyEventArgs>)Delegate.Remove(prevHandler, handler);
            } while (System.Threading.Interlocked.CompareExchange(ref m_propertyChanged, newHandler, prevHandler) != prevHandler);
            return newHandler != prevHandler;
        }

        /// <summary>
        /// Called by the native observer. A Deletion notice detaches the observer and returns
        /// without telling any handler. Any other kind is raised to the managed handlers on the
        /// shared dispatcher thread, and the calling thread waits until they finish.
        /// </summary>
        private void OnPropertyChangedNative(ObservableProperty kind)
        {
            // event observer dispatch
            if (kind == ObservableProperty.Deletion)
            {
                if (m_observerRegistered)
                {
                    IntPtr observer = Graphic_GetGraphicObserver(_object);
                    ObserverBinding helper = new ObserverBinding(observer);
                    helper.Unsubscribe(_uniqueHandle);

                    m_observerRegistered = false;
                }

                return;
            }

            Action raise = () =>
            {
                // The handler list is read when raise runs, so a handler removed before that point
                // is not called.
                m_propertyChanged?.Invoke(this, new ObservablePropertyEventArgs(kind));
            };
            // On the dispatcher's own thread the handlers run at once: Mono's Invoke runs them
            // but never returns.
            if (m_dispatcher.CheckAccess()) raise(); else m_dispatcher.Invoke(DispatcherPriority.Normal, raise);
        }

        #endregion

        #region Dispose

        private bool disposedValue = false;

        /// <summary>
        /// Only detaches the native observer if it is still registered; any later call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (m_observerRegistered)
                {
                    IntPtr observer = Graphic_GetGraphicObserver(_object);
                    ObserverBinding helper = new ObserverBinding(observer);
                    helper.Unsubscribe(_uniqueHandle);

                    m_observerRegistered = false;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region fields
        static private Dispatcher m_dispatcher;
        #endregion
    }

}
