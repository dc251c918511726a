// Stand-in for the status server: the COM server that watches the instrument devices can't be had
// here, so this class takes its place. It keeps what each call gave it, and it is the server's event
// source: sinks are advised on its connection point, and ReportStatus reports a device's status to
// each. Mono does not implement events on COM objects, so its StatusUpdate event and Release() do the
// runtime's part: they hand on to the event provider and dispose it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Interop.StatusSvr.Stubs {
  public class StatusServerStandIn : StatusServer, IConnectionPointContainer {
    const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

    public int Remote;
    public string StationName;
    public bool SubscribedToLocalQSD;
    public bool Closed;
    public readonly List<(int DevIcon, int DevId)> DetailStatusRequests = new List<(int DevIcon, int DevId)>();
    public readonly Dictionary<int, _IStatusServerEvents> Sinks = new Dictionary<int, _IStatusServerEvents>();
    _IStatusServerEvents_Event eventProvider;
    int lastCookie;

    public void OnConnectToQSD(int bRemote, object pUnkISDir, object pUnkIStat, object pUnkQsd, string sStationName) {
      Remote = bRemote;
      StationName = sStationName;
    }

    public void OnClose() {
      Closed = true;
    }

    public void OnDetailStatusRequest(int lDevIcon, int lDevId) {
      DetailStatusRequests.Add((lDevIcon, lDevId));
    }

    public void SubscribeToLocalQSD() {
      SubscribedToLocalQSD = true;
    }

    public void ReportStatus(string description, STATUS_DEVICE_TYPES deviceType, DEVICE_STATUS deviceStatus, DEVICE_METHOD_STATUS methodStatus) {
      foreach (_IStatusServerEvents sink in Sinks.Values) {
        sink.StatusUpdate(description, deviceType, deviceStatus, methodStatus);
      }
    }

    public event _IStatusServerEvents_StatusUpdateEventHandler StatusUpdate {
      add { EventProvider.StatusUpdate += value; }
      remove { EventProvider.StatusUpdate -= value; }
    }

    _IStatusServerEvents_Event EventProvider {
      get {
        if (eventProvider == null) {
          Type providerType = typeof(_IStatusServerEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
          eventProvider = (_IStatusServerEvents_Event)Activator.CreateInstance(providerType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
        }
        return eventProvider;
      }
    }

    public void Release() {
      (eventProvider as IDisposable)?.Dispose();
    }

    public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) {
      if (riid != typeof(_IStatusServerEvents).GUID) {
        throw new COMException(null, CONNECT_E_NOCONNECTION);
      }
      ppCP = (IConnectionPoint)Marshal.GetTypedObjectForIUnknown(Marshal.GetIUnknownForObject(new ConnectionPoint(this)), typeof(ConnectionPointObject));
    }

    public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) {
      throw new NotImplementedException();
    }

    class ConnectionPoint : IConnectionPoint {
      readonly StatusServerStandIn server;

      public ConnectionPoint(StatusServerStandIn server) {
        this.server = server;
      }

      public void Advise(object pUnkSink, out int pdwCookie) {
        pdwCookie = ++server.lastCookie;
        server.Sinks.Add(pdwCookie, (_IStatusServerEvents)pUnkSink);
      }

      public void Unadvise(int dwCookie) {
        if (!server.Sinks.Remove(dwCookie)) {
          throw new COMException(null, CONNECT_E_NOCONNECTION);
        }
      }

      public void GetConnectionInterface(out Guid pIID) {
        throw new NotImplementedException();
      }

      public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) {
        throw new NotImplementedException();
      }

      public void EnumConnections(out IEnumConnections ppEnum) {
        throw new NotImplementedException();
      }
    }

    // The COM class that the connection point is handed out as, so that releasing it acts on a COM object.
    [ComImport]
    [Guid("0D3C0F9E-6F55-4C0B-9A55-2E4B2C7D1A61")]
    class ConnectionPointObject {
    }
  }
}
