/*
 * Tests how StatusUpdate handlers added to and removed from StatusServerStandIn map to sinks
 * advised on its connection point, by comparing what each handler logged in calls and which Sinks
 * are left. xUnit creates a new instance for each test, so every test starts with an empty Sinks
 * and calls list, and Dispose then releases that instance's event provider.
 */
using System;
using System.Collections.Generic;
using Interop.StatusSvr;
using Interop.StatusSvr.Stubs;
using Xunit;

public class StatusUpdateTests : IDisposable {
  readonly StatusServerStandIn server = new StatusServerStandIn();
  readonly List<string> calls = new List<string>();

  _IStatusServerEvents_StatusUpdateEventHandler Handler(string name) {
    // An entry looks like "first:Pump A,DEV_PUMP,DEV_STAT_READY,METHOD_RUN"; tests that only check
    // who was called keep the text before the first comma.
    return (description, deviceType, deviceStatus, methodStatus) => calls.Add(name + ":" + description + "," + deviceType + "," + deviceStatus + "," + methodStatus);
  }

  // Mono crashes at exit on a COM object left unreleased.
  public void Dispose() {
    server.Release();
  }

  void Report(string description) {
    server.ReportStatus(description, STATUS_DEVICE_TYPES.DEV_PUMP, DEVICE_STATUS.DEV_STAT_READY, DEVICE_METHOD_STATUS.METHOD_RUN);
  }

  [Fact]
  public void HandlersGetEachReportedStatusUntilRemoved() {
    var first = Handler("first");
    var second = Handler("second");
    server.StatusUpdate += first;
    server.StatusUpdate += second;
    Report("Pump A");
    server.StatusUpdate -= first;
    Report("Pump B");
    server.StatusUpdate -= second;
    // Removing the last handler unadvises every sink, so the add after it must advise a fresh one
    // for Pump C to reach first.
    Assert.Empty(server.Sinks);
    server.StatusUpdate += first;
    Report("Pump C");

    Assert.Equal(new[] {
      "first:Pump A,DEV_PUMP,DEV_STAT_READY,METHOD_RUN",
      "second:Pump A,DEV_PUMP,DEV_STAT_READY,METHOD_RUN",
      "second:Pump B,DEV_PUMP,DEV_STAT_READY,METHOD_RUN",
      "first:Pump C,DEV_PUMP,DEV_STAT_READY,METHOD_RUN" }, calls);
  }

  [Fact]
  public void HandlerAddedTwiceIsCalledTwiceAndNeedsTwoRemovals() {
    var handler = Handler("h");
    server.StatusUpdate += handler;
    // Each add advises its own sink, so the same delegate is called once per add, and one removal
    // still leaves it called for "2".
    server.StatusUpdate += handler;
    Report("1");
    server.StatusUpdate -= handler;
    Report("2");
    server.StatusUpdate -= handler;
    Report("3");

    Assert.Equal(new[] { "h:1", "h:1", "h:2" }, calls.ConvertAll(call => call.Split(',')[0]));
  }

  [Fact]
  public void RemovingAHandlerNeverAddedChangesNothing() {
    // Each Handler call returns a new delegate, so neither removal matches anything; it must not
    // throw or unadvise the sink of "added".
    server.StatusUpdate -= Handler("never");
    server.StatusUpdate += Handler("added");
    server.StatusUpdate -= Handler("never");
    Report("1");

    Assert.Single(server.Sinks);
    Assert.Equal(new[] { "added:1" }, calls.ConvertAll(call => call.Split(',')[0]));
  }

  [Fact]
  public void ReleaseUnadvisesEverySink() {
    server.StatusUpdate += Handler("first");
    server.StatusUpdate += Handler("second");
    server.Release();
    Report("1");

    Assert.Empty(server.Sinks);
    Assert.Empty(calls);
  }
}
