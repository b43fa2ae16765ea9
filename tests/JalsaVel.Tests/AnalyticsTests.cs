/*
 * Exercises the analytics layer: how ActiveTimeCounter turns wall time into whole seconds, cuts
 * off idle gaps, voids a count across a clock change and carries a leftover fraction; how
 * AnalyticsData writes typed property text regardless of culture; the JSON shape of an event batch
 * and how active time is read back from it; and how CloudSyncBookIdentifier picks the id a book is
 * known by in the cloud. The counter tests sleep on real wall time, so each sleep stays a clear
 * margin away from the one-second boundary it checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    public class AnalyticsTests
    {
        [Fact]
        public void ActiveTimeCounterCountsAnIdleGapOnlyUpToTheInactivityPeriod()
        {
            // The same 1200 ms sleep falls inside this counter's 5000 period but far past the idle
            // counter's 100, so the two counters show both sides of the cutoff.
            ActiveTimeCounter active = new ActiveTimeCounter(5000);
            ActiveTimeCounter idle = new ActiveTimeCounter(100);
            active.Reset();
            idle.Reset();

            Thread.Sleep(1200);
            // The second Reset closes the idle gap; by the test's name only up to 100 of its 1200
            // ms count, which is under a second, so nothing is reported.
            idle.Reset();

            long activeTotal;
            long idleTotal;
            // GetTotalTime reports whole seconds only: 1200 ms gives 1, and the 200 ms remainder
            // is not reported.
            Assert.True(active.GetTotalTime(out activeTotal));
            Assert.Equal(1, activeTotal);
            Assert.False(idle.GetTotalTime(out idleTotal));
            Assert.Equal(0, idleTotal);
        }

        [Fact]
        public void ActiveTimeCounterVoidsTheCountAcrossAClockChangeUntilZeroed()
        {
            ActiveTimeCounter counter = new ActiveTimeCounter(5000);
            counter.Reset();
            Thread.Sleep(1100);
            // After 1100 ms the clock change is flagged, so the elapsed time must not be reported
            // even though it passed a full second.
            counter.SetTimeWasChanged();

            long total;
            Assert.False(counter.GetTotalTime(out total));

            // ZeroCounter clears the voided state, so only the next 1100 ms is measured, giving 1.
            counter.ZeroCounter();
            Thread.Sleep(1100);
            Assert.True(counter.GetTotalTime(out total));
            Assert.Equal(1, total);
        }

        [Fact]
        public void ActiveTimeCounterKeepsTheUnreportedFractionOfASecondWhenZeroed()
        {
            ActiveTimeCounter counter = new ActiveTimeCounter(5000);
            counter.Reset();
            Thread.Sleep(500);

            long total;
            // 500 ms is under a second, so nothing is reported yet.
            Assert.False(counter.GetTotalTime(out total));
            // The fraction survives zeroing: 500 kept plus 600 slept is 1100 ms, past one second,
            // so the next call succeeds.
            counter.ZeroCounter();

            Thread.Sleep(600);
            Assert.True(counter.GetTotalTime(out total));
        }

        [Fact]
        public void AnalyticsDataWritesItsTypeAndAnInvariantValue()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // fi-FI writes 0.5 as "0,5", so expecting "0.5" shows the value ignores the thread
            // culture; "true" in lower case also differs from bool.ToString's "True".
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                AssertProperty("string", "abc", new AnalyticsData<string>("s", "abc"));
                AssertProperty("boolean", "true", new AnalyticsData<bool>("b", true));
                AssertProperty("int", "-3", new AnalyticsData<int>("i", -3));
                AssertProperty("long", "1234567890123", new AnalyticsData<long>("l", 1234567890123L));
                AssertProperty("double", "0.5", new AnalyticsData<double>("d", 0.5));
            }
            finally
            {
                // Restored so later tests on this thread see their usual culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EventBatchSerialisesToTheUploadShapeAndGivesItsActiveTimeBack()
        {
            // Unix milliseconds taken before and after the events are generated bound the
            // timestamp each event must carry.
            long before = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            JsonAnalyticsFile batch = new JsonAnalyticsFile()
            {
                UserId = "user",
                UtcOffset = 120,
                EventList = new List<JsonAnalyticsEvent>
                {
                    new UserActiveAnalyticsEvent(42).GenerateJsonAnalyticsEvent(),
                    new CloudLoginAnalyticsEvent().GenerateJsonAnalyticsEvent()
                }
            };
            long after = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

            string text = JsonConvert.SerializeObject(batch);

            JObject json = JObject.Parse(text);
            Assert.Equal("user", (string)json["userId"]);
            Assert.Equal(120, (int)json["utcOffset"]);
            JToken userActive = json["eventList"][0];
            Assert.Equal("UserActive", (string)userActive["eventName"]);
            Assert.InRange((long)userActive["timestamp"], before, after);
            Assert.Equal("long", (string)userActive["properties"]["totalTimeSpentInApp"]["propertyType"]);
            Assert.Equal("42", (string)userActive["properties"]["totalTimeSpentInApp"]["propertyValue"]);
            Assert.Equal("CloudLogin", (string)json["eventList"][1]["eventName"]);
            // An event with no properties still serialises an empty properties object.
            Assert.Empty((JObject)json["eventList"][1]["properties"]);

            // Reading the text back must give an event that is again recognised as UserActive with
            // its 42 intact.
            JsonAnalyticsFile read = JsonConvert.DeserializeObject<JsonAnalyticsFile>(text);
            Assert.True(UserActiveAnalyticsEvent.IsUserActiveAnalyticsEvent(read.EventList[0]));
            Assert.Equal(42, UserActiveAnalyticsEvent.GetActiveTime(read.EventList[0]));
        }

        [Fact]
        public void BookIsKnownToTheCloudByItsDrmIdOrElseByTheUppercaseMd5OfItsFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "abc");
                // A null view model is enough, since only ResetIdentifier and Identifier are used.
                CloudSyncBookIdentifier identifier = new CloudSyncBookIdentifier((ReaderViewModel)null);

                // With an empty DRM id the identifier falls back to the uppercase hex MD5 of the
                // file's bytes written above.
                identifier.ResetIdentifier(path, string.Empty);
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", identifier.Identifier);

                identifier.ResetIdentifier(path, "urn:uuid:drm");
                Assert.Equal("urn:uuid:drm", identifier.Identifier);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Checks both the type name and the text value of the property an analytics value
        /// generates.
        /// </summary>
        private static void AssertProperty(string type, string value, IAnalyticsData data)
        {
            JsonAnalyticsProperty property = data.GenerateJsonAnalyticsProperty();
            Assert.Equal(type, property.Type);
            Assert.Equal(value, property.Value);
        }
    }
}
