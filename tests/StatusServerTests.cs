/*
 * Checks that calls made through a COM wrapper of StatusServerStandIn still reach its fields: the
 * object is passed out as an IUnknown, wrapped as StatusServerClass, driven, released, and then
 * each recorded value is asserted.
 */
using System.Runtime.InteropServices;
using Interop.StatusSvr;
using Interop.StatusSvr.Stubs;
using Xunit;

public class StatusServerTests {
  [Fact]
  public void CallsThroughTheComObjectReachTheServer() {
    StatusServerStandIn standIn = new StatusServerStandIn();
    // Going through IUnknown yields a COM wrapper rather than standIn itself, as the next
    // assertion checks.
    StatusServer server = (StatusServerClass)Marshal.GetTypedObjectForIUnknown(Marshal.GetIUnknownForObject(standIn), typeof(StatusServerClass));

    Assert.True(Marshal.IsComObject(server));
    server.OnConnectToQSD(1, new object(), new object(), new object(), "Station 7");
    server.SubscribeToLocalQSD();
    server.OnDetailStatusRequest(3, 42);
    server.OnClose();
    Marshal.ReleaseComObject(server);

    Assert.Equal(1, standIn.Remote);
    Assert.Equal("Station 7", standIn.StationName);
    Assert.True(standIn.SubscribedToLocalQSD);
    Assert.Equal(new[] { (3, 42) }, standIn.DetailStatusRequests);
    Assert.True(standIn.Closed);
  }
}
