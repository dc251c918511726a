// Stand-in for the status server: the COM server that watches the instrument devices can't be had
// here, so this class takes its place. It keeps what each call gave it and does nothing else.
using System.Collections.Generic;

namespace Interop.StatusSvr.Stubs {
  public class StatusServerStandIn : StatusServer {
    public int Remote;
    public string StationName;
    public bool SubscribedToLocalQSD;
    public bool Closed;
    public readonly List<(int DevIcon, int DevId)> DetailStatusRequests = new List<(int DevIcon, int DevId)>();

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

    public event _IStatusServerEvents_StatusUpdateEventHandler StatusUpdate;
  }
}
