using System.Runtime.InteropServices;
using System.Threading;

namespace Interop.StatusSvr {
  internal sealed partial class _IStatusServerEvents_EventProvider {
    /// <summary>
    /// Unadvises every sink still recorded and releases the connection point, as remove does for
    /// the last sink; before the first add there is no connection point and nothing to do.
    /// </summary>
    private void Finalize() {
      Monitor.Enter(this);
      try {
        if (m_ConnectionPoint != null) {
          foreach (_IStatusServerEvents_SinkHelper sinkHelper in m_aEventSinkHelpers) {
            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          }
          Marshal.ReleaseComObject(m_ConnectionPoint);
          m_ConnectionPoint = null;
          m_aEventSinkHelpers = null;
        }
      } finally {
        Monitor.Exit(this);
      }
    }
  }
}
