/*
 * Drives the static ProgressWin dialog with xUnit tests and checks its inner state by reflection
 * on its private fields and controls. Each test starts a dialog, and Dispose ends it, so that
 * every test begins with none running. The dialog is shown on a thread of its own, which is why
 * the tests poll with WaitUntil before reading window state and marshal handler calls through
 * win.Invoke.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MS;
using Xunit;

// ProgressWin keeps one dialog in static fields, and the publish tests share the stand-in server.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Publish.Tests
{
    public class ProgressWinTests : IDisposable
    {
        /// <summary>
        /// Passing null as owner reads a static field. The flags find public or private fields of
        /// either kind, and an unknown name fails with a null reference.
        /// </summary>
        private static T Get<T>(object owner, string name)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
            Type type = typeof(ProgressWin);
            return (T)type.GetField(name, flags).GetValue(owner);
        }

        /// <summary>
        /// Only static fields can be replaced this way.
        /// </summary>
        private static void Set(string name, object value)
        {
            typeof(ProgressWin).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private static ProgressWin Window
        {
            // The static field win holds the dialog between StartProgress and EndProgress.
            get { return Get<ProgressWin>(null, "win"); }
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, then returns quietly, so the
            // assert that follows reports a timeout.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            // Ends any dialog a failing test left running.
            ProgressWin.EndProgress();
        }

        [Fact]
        public void DialogShowsTitleAndKeepsProgressWithinRange()
        {
            ProgressWin.StartProgress(new UserControl(), "Downloading");
            ProgressWin win = Window;
            WaitUntil(() => Get<bool>(win, "shown"));
            Assert.True(ProgressWin.IsRunning);
            Assert.Equal("Downloading", Get<Label>(win, "lbTitle").Text);

            ProgressWin.SetProgressTitle("Checking");
            ProgressWin.ShowInTaskBar(false);
            Assert.Equal("Checking", Get<Label>(win, "lbTitle").Text);
            Assert.False(win.ShowInTaskbar);

            // Progress is clamped: 150 becomes 100, then 100 - 300 becomes 0, and 45 + 10 gives
            // 55.
            ProgressWin.SetProgress(150);
            Assert.Equal(100, ProgressWin.GetProgress());
            ProgressWin.IncreaseProgress(-300);
            Assert.Equal(0, ProgressWin.GetProgress());
            ProgressWin.SetProgress(45);
            ProgressWin.IncreaseProgress(10);
            Assert.Equal(55, ProgressWin.GetProgress());
            // The bar shows the same value that GetProgress reports.
            Assert.Equal(55, Get<ProgressBar>(win, "progressBarX1").Value);

            ProgressWin.EndProgress();
            Assert.False(ProgressWin.IsRunning);
            WaitUntil(() => !win.Visible);
            Assert.False(win.Visible);

            // A restart after the earlier 55 begins again at 0.
            ProgressWin.StartProgress(null);
            Assert.True(ProgressWin.IsRunning);
            Assert.Equal(0, ProgressWin.GetProgress());

            ProgressWin.EndProgress();

            // A window thread that made its window and ended before showing it keeps EndProgress waiting no longer.
            ProgressWin failed = (ProgressWin)Activator.CreateInstance(typeof(ProgressWin), true);
            // Reading Handle creates the window on this thread, which then ends without ever
            // showing it.
            Thread dead = new Thread(() => failed.Handle.ToString());
            dead.Start();
            dead.Join();
            Set("win", failed);
            Set("thread", dead);
            // EndProgress runs on a background thread, so a hang costs only the five-second Join
            // and does not keep the process alive.
            Thread end = new Thread(ProgressWin.EndProgress) { IsBackground = true };
            end.Start();
            bool ended = end.Join(5000);
            // Cleared, so that a failing run does not hang in Dispose's EndProgress.
            Set("win", null);
            Set("thread", null);
            Assert.True(ended);
        }

        [Fact]
        public void SubStepMapsIntoItsShareAndStopsAtItsCeiling()
        {
            ProgressWin.StartProgress(null, "Sub-steps");
            ProgressWin.SetProgress(40);
            ProgressWin.SubProgressPercent = 30;
            ProgressWin.SetSubProgress(50);
            // With 30 points given to the sub-step on top of 40, a sub-step at 50% adds 15, giving
            // 55.
            Assert.Equal(55, ProgressWin.GetProgress());

            ProgressWin.IncreaseSubProgress(100);
            // 50 + 100 = 150% of the sub-step is held at its ceiling, 40 + 30 = 70.
            Assert.Equal(70, ProgressWin.GetProgress());
        }

        [Fact]
        public void AutoProgressFillsAndEndsTheDialog()
        {
            ProgressWin.StartProgress(null, "Waiting");
            ProgressWin.EnableAutoProgress(1);
            Thread.Sleep(500);
            // Half a second in, auto progress has moved the bar without filling it, and the dialog
            // later ends on its own.
            Assert.InRange(ProgressWin.GetProgress(), 10, 99);
            WaitUntil(() => !ProgressWin.IsRunning);
            Assert.False(ProgressWin.IsRunning);
        }

        [Fact]
        public void TitleBarDragsTheWindowAndCloseButtonClosesIt()
        {
            ProgressWin.StartProgress(null, "By hand");
            ProgressWin win = Window;
            WaitUntil(() => Get<bool>(win, "shown"));
            Button close = Get<Button>(win, "btnClose");
            Assert.NotNull(win.Icon);
            Assert.NotNull(close.Image);
            Assert.NotNull(win.panelTitle.BackgroundImage);

            BindingFlags handler = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodInfo down = typeof(ProgressWin).GetMethod("OnMouseDown", handler);
            MethodInfo move = typeof(ProgressWin).GetMethod("OnMouseMove", handler);
            Point before = Point.Empty;
            // The handlers run on the dialog's thread because they move a window owned there.
            win.Invoke(new Action(() =>
            {
                before = win.Location;
                down.Invoke(win, new object[] { win.panelTitle, new MouseEventArgs(MouseButtons.Left, 1, 50, 10, 0) });
                move.Invoke(win, new object[] { win.panelTitle, new MouseEventArgs(MouseButtons.Left, 0, 80, 30, 0) });
            }));
            // Pressing at (50, 10) and moving to (80, 30) shifts the window by (30, 20).
            Assert.Equal(new Point(before.X + 30, before.Y + 20), win.Location);

            win.Invoke(new Action(close.PerformClick));
            WaitUntil(() => !win.Visible);
            Assert.False(win.Visible);
        }
    }
}
