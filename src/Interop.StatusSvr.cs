/*
 * Declares the COM interop surface of a status server component and the event plumbing behind it.
 * A client creates the coclass, calls its four dispatch methods by DispId, and subscribes to
 * StatusUpdate. Each subscription goes through the event provider named on the event interface.
 * The provider locates the server's connection point and advises one sink helper per handler. The
 * server then calls the sink's StatusUpdate, which forwards the device description and the three
 * enum codes to that handler.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Interop.StatusSvr {
  /// <summary>
  /// The source-interface list is null-separated and closed by a double null, so this names exactly
  /// one outgoing event interface.
  /// </summary>
  [ComSourceInterfaces("Interop.StatusSvr._IStatusServerEvents\0\0")]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("D7B0A3BF-8D27-11D3-8C47-00805FD350CA")]
  [TypeLibType(TypeLibTypeFlags.FCanCreate)]
  [ComImport]
  public class StatusServerClass : IStatusServer2, StatusServer, _IStatusServerEvents_Event {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    public virtual extern void OnConnectToQSD([In] int bRemote, [In][MarshalAs(UnmanagedType.IUnknown)] object pUnkISDir, [In][MarshalAs(UnmanagedType.IUnknown)] object pUnkIStat, [In][MarshalAs(UnmanagedType.IUnknown)] object pUnkQsd, [In][MarshalAs(UnmanagedType.BStr)] string sStationName);
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    public virtual extern void OnClose();
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(3)]
    public virtual extern void OnDetailStatusRequest(int lDevIcon, int lDevId);
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(4)]
    public virtual extern void SubscribeToLocalQSD();
    /// <summary>
    /// The runtime routes add and remove on this event to _IStatusServerEvents_EventProvider
    /// through the ComEventInterface attribute on _IStatusServerEvents_Event.
    /// </summary>
    public virtual extern event _IStatusServerEvents_StatusUpdateEventHandler StatusUpdate;
  }
  [ComImport]
  [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
  [Guid("37CB51DA-8A88-4773-864A-14ADFAB8EBC9")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IStatusServer2 {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    void OnConnectToQSD([In] int bRemote, [In][MarshalAs(UnmanagedType.IUnknown)] object pUnkISDir, [In][MarshalAs(UnmanagedType.IUnknown)] object pUnkIStat, [In][MarshalAs(UnmanagedType.IUnknown)] object pUnkQsd, [In][MarshalAs(UnmanagedType.BStr)] string sStationName);
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    void OnClose();
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(3)]
    void OnDetailStatusRequest(int lDevIcon, int lDevId);
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(4)]
    void SubscribeToLocalQSD();
  }
  /// <summary>
  /// Because of CoClass, C# lets callers write new StatusServer() and creates StatusServerClass
  /// instead; the interface shares IStatusServer2's GUID.
  /// </summary>
  [ComImport]
  [Guid("37CB51DA-8A88-4773-864A-14ADFAB8EBC9")]
  [CoClass(typeof(StatusServerClass))]
  public interface StatusServer : IStatusServer2, _IStatusServerEvents_Event {
  }
  [ComImport]
  [TypeLibType(TypeLibTypeFlags.FDispatchable)]
  [Guid("D7B0A3C0-8D27-11D3-8C47-00805FD350CA")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface _IStatusServerEvents {
    /// <summary>
    /// The server invokes DispId 1 on each advised sink, passing the enum arguments as their
    /// integer values.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    void StatusUpdate([MarshalAs(UnmanagedType.BStr)] string bstrDeviceDescription, STATUS_DEVICE_TYPES nDeviceType, DEVICE_STATUS nDeviceStatus, DEVICE_METHOD_STATUS nDeviceMethodStatus);
  }
  [ComEventInterface(typeof(_IStatusServerEvents), typeof(_IStatusServerEvents_EventProvider))]
  [ComVisible(false)]
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  public interface _IStatusServerEvents_Event {
    event _IStatusServerEvents_StatusUpdateEventHandler StatusUpdate;
  }
  [ComVisible(false)]
  public delegate void _IStatusServerEvents_StatusUpdateEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrDeviceDescription, STATUS_DEVICE_TYPES nDeviceType, DEVICE_STATUS nDeviceStatus, DEVICE_METHOD_STATUS nDeviceMethodStatus);

  [ClassInterface(ClassInterfaceType.None)]
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  public sealed class _IStatusServerEvents_SinkHelper : _IStatusServerEvents {
    public _IStatusServerEvents_StatusUpdateEventHandler m_StatusUpdateDelegate;
    public int m_dwCookie;
    /// <summary>
    /// A null delegate makes the callback a no-op, which covers calls that arrive before the
    /// handler is assigned.
    /// </summary>
    public void StatusUpdate (string bstrDeviceDescription, STATUS_DEVICE_TYPES nDeviceType, DEVICE_STATUS nDeviceStatus, DEVICE_METHOD_STATUS nDeviceMethodStatus) {
      if (m_StatusUpdateDelegate != null) {
        m_StatusUpdateDelegate(bstrDeviceDescription, nDeviceType, nDeviceStatus, nDeviceMethodStatus);
      }
    }

    internal _IStatusServerEvents_SinkHelper() {
      m_dwCookie = 0;
      m_StatusUpdateDelegate = null;
    }
  }

  internal sealed partial class _IStatusServerEvents_EventProvider : _IStatusServerEvents_Event, IDisposable {
    /// <summary>
    /// add and remove lock on the provider itself, so subscriptions and the shared sink list never
    /// change concurrently.
    /// </summary>
    public event _IStatusServerEvents_StatusUpdateEventHandler StatusUpdate {
      add {
        Monitor.Enter(this);
        try {
          if (m_ConnectionPoint == null) {
            // Init runs lazily on the first add and again after the last remove has released the
            // connection point.
            Init();
          }
          _IStatusServerEvents_SinkHelper sinkHelper = new _IStatusServerEvents_SinkHelper();
          // Advise fills the sink's cookie before the delegate is set; a callback in that gap hits
          // the null check in the sink and is dropped.
          m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
          sinkHelper.m_StatusUpdateDelegate = value;
          m_aEventSinkHelpers.Add(sinkHelper);
        } finally {
          Monitor.Exit(this);
        }
      }
      remove {
        Monitor.Enter(this);
        try {
          // After the last handler is removed the list is null, so a later remove does nothing.
          if (m_aEventSinkHelpers != null) {
            int count = m_aEventSinkHelpers.Count;
            int index = 0;
            if (0 < count) {
              do {
                _IStatusServerEvents_SinkHelper sinkHelper = (_IStatusServerEvents_SinkHelper)m_aEventSinkHelpers[index];
                Delegate handlerDelegate = sinkHelper.m_StatusUpdateDelegate;
                // Only the first sink whose delegate equals value is removed, so a handler added
                // twice needs two removes.
                if (handlerDelegate != null && handlerDelegate.Equals(value)) {
                  m_aEventSinkHelpers.RemoveAt(index);
                  m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                  // count was read before RemoveAt, so a value above 1 means other sinks remain.
                  // For example, with two handlers the first remove sees count 2 and stops here,
                  // and the second remove sees count 1 and goes on to release the connection
                  // point.
                  if (count > 1) {
                    break;
                  }
                  Marshal.ReleaseComObject(m_ConnectionPoint);
                  m_ConnectionPoint = null;
                  m_aEventSinkHelpers = null;
                  break;
                }
                index++;
              } while (index < count);
            }
          }
        } finally {
          Monitor.Exit(this);
        }
      }
    }

    private void Init() {
      Guid guid = new Guid(new byte[] {
        192,
        163,
        176,
        215,
        39,
        141,
        211,
        17,
        140,
        71,
        0,
        128,
        95,
        211,
        80,
        202
      });
      // This asks the container for the connection point matching the GUID above and stores it for
      // Advise and Unadvise.
      m_ConnectionPointContainer.FindConnectionPoint(ref guid, out m_ConnectionPoint);
      m_aEventSinkHelpers = new ArrayList();
    }

    /// <summary>
    /// The container passed in must implement IConnectionPointContainer, or this cast throws.
    /// </summary>
    public _IStatusServerEvents_EventProvider(object container) {
      m_ConnectionPointContainer = (IConnectionPointContainer)container;
    }

    public void Dispose() {
      Finalize();
      GC.SuppressFinalize(this);
    }

    private IConnectionPointContainer m_ConnectionPointContainer;
    private ArrayList m_aEventSinkHelpers;
    private IConnectionPoint m_ConnectionPoint;
  }

  /// <summary>
  /// These enums are marshaled as their integer values, so the numbers must stay aligned with what
  /// the server sends; this one starts at 1.
  /// </summary>
  public enum DEVICE_METHOD_STATUS {
    METHOD_IDLE = 1,
    METHOD_EQUIL = 2,
    METHOD_WAIT = 3,
    METHOD_RUN = 4,
    METHOD_ABORT = 5,
    METHOD_DOWNLOAD = 6,
    METHOD_READY = 7,
    METHOD_ROOT_DIR = 8,
    METHOD_ERROR = 9,
  }

  /// <summary>
  /// Unlike the other two enums, this one starts at 0, which is DEV_STAT_OFF.
  /// </summary>
  public enum DEVICE_STATUS {
    DEV_STAT_OFF = 0,
    DEV_STAT_FAULT = 1,
    DEV_STAT_SHUTDOWN = 2,
    DEV_STAT_INIT = 3,
    DEV_STAT_STANDBY = 4,
    DEV_STAT_EQUILDOWN = 5,
    DEV_STAT_EQUILUP = 6,
    DEV_STAT_READY = 7,
  }

  /// <summary>
  /// StatusUpdate receives one of these codes to identify the kind of device whose status changed.
  /// </summary>
  public enum STATUS_DEVICE_TYPES {
    DEV_MASS_SPEC = 1,
    DEV_SYRINGE = 2,
    DEV_PUMP = 3,
    DEV_AUTOSAMPLER = 4,
    DEV_ADCONVERTER = 5,
    DEV_COLUMN_OVEN = 6,
    DEV_VALVE = 7,
    DEV_ROOT_DIR_TYPE = 8,
    DEV_REMOTE_STATUS = 9,
  }
}
