/*
 * Calls the status server the way a caller does, prints what StatusServerStandIn recorded from
 * each call, then adds a StatusUpdate handler, reports two device statuses, removes the handler
 * and releases the event provider.
 */
using System;
using Interop.StatusSvr;
using Interop.StatusSvr.Stubs;

// Drives the status server as a caller does; here the stand-in from stubs/ takes the server's place.
class Program {
  static void Main() {
    StatusServerStandIn standIn = new StatusServerStandIn();
    // Both variables name one object, so calls on server land directly in standIn's fields, with
    // no COM wrapper between them.
    StatusServer server = standIn;
    server.OnConnectToQSD(0, null, null, null, "Station 1");
    server.SubscribeToLocalQSD();
    server.OnDetailStatusRequest(2, 7);
    server.OnClose();

    Console.WriteLine("Connected to station {0} (remote: {1})", standIn.StationName, standIn.Remote);
    Console.WriteLine("Subscribed to the local queue: {0}", standIn.SubscribedToLocalQSD);
    foreach (var request in standIn.DetailStatusRequests) {
      Console.WriteLine("Detail status asked for device icon {0}, device id {1}", request.DevIcon, request.DevId);
    }
    Console.WriteLine("Closed: {0}", standIn.Closed);

    _IStatusServerEvents_StatusUpdateEventHandler handler = (description, deviceType, deviceStatus, methodStatus) =>
      Console.WriteLine("Status update: {0} ({1}): {2}, method {3}", description, deviceType, deviceStatus, methodStatus);
    // The first add creates the event provider, which advises a sink on standIn's connection
    // point; each ReportStatus below reaches the handler through that sink.
    server.StatusUpdate += handler;
    standIn.ReportStatus("Pump A", STATUS_DEVICE_TYPES.DEV_PUMP, DEVICE_STATUS.DEV_STAT_READY, DEVICE_METHOD_STATUS.METHOD_RUN);
    standIn.ReportStatus("Column oven", STATUS_DEVICE_TYPES.DEV_COLUMN_OVEN, DEVICE_STATUS.DEV_STAT_EQUILUP, DEVICE_METHOD_STATUS.METHOD_EQUIL);
    server.StatusUpdate -= handler;
    standIn.Release();
  }
}
