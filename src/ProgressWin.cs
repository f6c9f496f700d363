/*
 * Shows one progress dialog at a time, running its own message loop on a background thread while
 * callers report progress through static methods. StartProgress closes any earlier dialog through
 * Abort, creates a new window and starts a thread that runs Application.Run on it. The fields win,
 * thread and progress hold the shared state, and each update reaches the bar through
 * InvokeSetValue, which moves the call onto the window's thread. Sub-progress maps a step's own 0
 * to 100 onto a slice of the whole bar. EndProgress waits for the window to appear, resets the
 * sub-step state and closes it, and a timer can instead drive progress over a fixed time.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MS
{
    public partial class ProgressWin : Form
    {
        // 单例
        static double progress = 0.0;// 全局进度
        /// <summary>
        /// Share of the whole bar, in percent, that one sub-step spans; at 100 a sub-step covers
        /// the entire bar.
        /// </summary>
        static double subprogress = 100.0;// 子进度
        /// <summary>
        /// Cap on progress during a sub-step: progress at the moment the share was set, plus the
        /// share, clipped to 100.
        /// </summary>
        static double max_subpercent = 100.0;//最大子进度
        /// <summary>
        /// Overall progress where the current sub-step began; SetSubProgress measures from here.
        /// </summary>
        static double subprogress0 = 0.0;// 起点
        /// <summary>
        /// The one live dialog, or null when none runs; StartProgress replaces it and Abort clears
        /// it.
        /// </summary>
        static ProgressWin win = null;
        /// <summary>
        /// Hosts the dialog's message loop; IsRunning reports true for as long as this field is
        /// set.
        /// </summary>
        static System.Threading.Thread thread = null;
        /// <summary>
        /// Last control passed to FocusParent; it is only stored.
        /// </summary>
        static System.Windows.Forms.UserControl parent = null;
        // 构造函数
        private ProgressWin()
        {
            // The window is built here on the caller's thread but shown only when run calls
            // Application.Run on the background thread.
            InitializeComponent();
        }

        /// <summary>
        /// Written by the Shown handler on the window's thread and read by EndProgress on another
        /// thread; volatile lets that waiting loop see the change.
        /// </summary>
        private volatile bool shown = false;// 显示完毕

        // 标题
        private string Title
        {
            get
            {
                return lbTitle.Text;
            }
            set
            {
                lbTitle.Text = value;
            }
        }

        // 进度值
        private delegate void SetValueEvent(double value);
        private void InvokeSetValue(double value)
        {
            // Off the window's thread the method re-invokes itself through Invoke, so the
            // assignment runs on the thread that owns the bar and the caller waits until it is
            // done.
            if (progressBarX1.InvokeRequired == false)
            {
                // The double is truncated, so 42.9 shows as 42; callers keep it within the bar's
                // default 0 to 100 range.
                progressBarX1.Value = (int)value;
            }
            else
            {
                SetValueEvent setvalue = InvokeSetValue;
                progressBarX1.Invoke(setvalue, value);
            }
        }

        // 鼠标按下
        private Point bgnPoint = new Point();
        /// <summary>
        /// Stores the grab point in title-panel coordinates for OnMouseMove.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                bgnPoint.X = e.X;
                bgnPoint.Y = e.Y;
            }
        }

        // 鼠标移动
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // 鼠标左键
                int xx = e.X - bgnPoint.X;
                int yy = e.Y - bgnPoint.Y;
                // The panel moves with the form, so the grab point stays under the cursor: grabbed
                // at (50,10) and now at (58,7), the form moves 8 right and 3 up.
                this.Location = new Point(this.Location.X + xx, this.Location.Y + yy);
            }
        }

        /// <summary>
        /// Runs on the dialog's own thread once the window first appears.
        /// </summary>
        private void msProgressWin_Shown(object sender, EventArgs e)
        {
            shown = true;

            // 每次显示先调整到屏幕中央，避免看不到
            ResetLocation();

            // 前置窗口
            Utilities.InvokeSetTopMost(ProgressWin.win, true);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Ends the run as the caller's EndProgress would, so IsRunning turns false.
            EndProgress();
        }

        /// <summary>
        /// Abort runs first so only one dialog exists; the title is set before the thread starts,
        /// and the thread is a background one, so it does not keep the process alive. Any exception
        /// is swallowed.
        /// </summary>
        public static void StartProgress(UserControl parentControl, string title)
        {
            try
            {
                Abort();
                win = new ProgressWin();
                Utilities.InvokeSetText(win.lbTitle, title);
                progress = 0.0;
                win.InvokeSetValue(0);
                thread = new System.Threading.Thread(run);
                thread.IsBackground = true;
                thread.Start();
                // Focus is given back to the caller's control while the dialog runs on its own
                // thread.
                FocusParent(parentControl);

            }
            catch (System.Exception e1)
            {

            }
        }
        /// <summary>
        /// Same start as above, but the label keeps its designer text.
        /// </summary>
        public static void StartProgress(UserControl parentControl)
        {
            try
            {
                Abort();
                win = new ProgressWin();
                progress = 0.0;
                win.InvokeSetValue(0);
                thread = new System.Threading.Thread(run);
                thread.IsBackground = true;
                thread.Start();
                FocusParent(parentControl);
            }
            catch (System.Exception e1)
            {

            }
        }

        /// <summary>
        /// Ignored while no dialog exists.
        /// </summary>
        public static void SetProgressTitle(string title)
        {
            try
            {
                if (win != null)
                {
                    Utilities.InvokeSetText(win.lbTitle, title);
                }

            }
            catch (System.Exception e1)
            {

            }
        }

        // 结束
        public static void EndProgress()
        {
            try
            {
                // Without a started dialog nothing happens, not even the sub-step reset.
                if (win != null && thread != null)
                {
                    // 可能太快了把窗口关闭导致，导致窗口显示不出来,所以先确认一下
                    // It stops waiting when the window's thread has ended without showing it.
                    while (true)
                    {
                        // The loop polls without sleeping until either condition holds.
                        if (win.shown == true || !thread.IsAlive) break;
                    };
                    // Puts the sub-step back to the whole bar, from 0 to 100, for the next run.
                    subprogress = 100.0;
                    subprogress0 = 0.0;
                    max_subpercent = 100.0;
                    // Closes the window and clears win and thread, so IsRunning turns false.
                    Abort();
                }

            }
            catch (System.Exception e)
            {

            }
        }

        /// <summary>
        /// Does nothing without a dialog.
        /// </summary>
        public static void ShowInTaskBar(bool show)
        {
            if (win != null)
            {
                // Set on the window's own thread: the change rebuilds the window's handle.
                ProgressWin form = win;
                // The local form keeps the delegate bound to this window even if win is cleared
                // before the delegate runs.
                Utilities.OnControlThread(form, delegate { form.ShowInTaskbar = show; });
            }
        }

        // 是否运行
        public static bool IsRunning
        {
            get
            {
                // Only the field is checked, not whether the thread is still alive.
                if (thread != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        // 设置取得全局进度
        public static double GetProgress()
        {
            // Last stored value, kept within 0 to 100 by the setters.
            return progress;
        }

        public static void SetProgress(double value)
        {
            if (win != null)
            {
                try
                {
                    // A window whose left edge lies past x = 1920 is re-centered before the
                    // update.
                    if (win.Location.X > 1920)
                    {
                        ResetLocation();
                    }
                    value = value > 100 ? 100 : value;
                    // Clamped to 0 to 100: 130 becomes 100 and -5 becomes 0.
                    value = value < 0 ? 0 : value;
                    // Stored as a double, while the bar shows the truncated integer.
                    progress = value;
                    win.InvokeSetValue(value);

                    // 前置窗口
                    Utilities.InvokeSetTopMost(ProgressWin.win, true);
                }
                catch (System.Exception e1)
                {

                }
            }
        }
        public static void IncreaseProgress(double inc)
        {
            if (win != null)
            {
                try
                {
                    if (win.Location.X > 1920)
                    {
                        ResetLocation();
                    }
                    // Adds to the stored value, so progress 95 plus 10 gives 105, clamped to 100;
                    // a negative inc lowers it.
                    double value = progress + inc;
                    value = value > 100 ? 100 : value;
                    value = value < 0 ? 0 : value;
                    progress = value;
                    win.InvokeSetValue(value);

                    // 前置窗口
                    Utilities.InvokeSetTopMost(ProgressWin.win, true);
                }
                catch (System.Exception e1)
                {

                }
            }
        }

        // 设置子进度
        // 当父进度为 pi, 子进度为 pj， 子进度百分比为 q, 则
        // pi = pj + subpi * q/100

        // 子进度百分比
        public static double SubProgressPercent
        {
            get
            {
                return subprogress;
            }
            set
            {
                try
                {
                    // Setting the share snapshots the current progress as the sub-step's start, so
                    // set it once the previous step's progress is final: progress 40 with share 30
                    // gives start 40 and cap 70.
                    subprogress = value;
                    subprogress0 = progress;
                    max_subpercent = progress + subprogress;
                    if (max_subpercent > 100)
                        max_subpercent = 100;
                }
                catch (System.Exception e1)
                {

                }
            }
        }

        public static void SetSubProgress(double value)
        {
            if (win != null)
            {
                try
                {
                    if (win.Location.X > 1920)
                    {
                        ResetLocation();
                    }
                    // 当前进度
                    progress = subprogress0 + value * subprogress / 100;
                    // With start 40 and share 30, value 50 gives 40 + 15 = 55; value 120 gives 76,
                    // cut to the cap of 70.
                    progress = progress > max_subpercent ? max_subpercent : progress;
                    progress = progress < 0 ? 0 : progress;
                    win.InvokeSetValue(progress);

                    // 前置窗口
                    Utilities.InvokeSetTopMost(ProgressWin.win, true);
                }
                catch (System.Exception e1)
                {

                }
            }
        }
        public static void IncreaseSubProgress(double inc)
        {
            if (win != null)
            {
                try
                {
                    if (win.Location.X > 1920)
                    {
                        ResetLocation();
                    }
                    // 当前进度
                    progress = progress + inc * subprogress / 100;
                    // inc is scaled by the share first: share 30 and inc 10 add 3, and the total
                    // stops at the cap.
                    if (progress > max_subpercent)
                    {
                        progress = max_subpercent;
                    }
                    progress = progress < 0 ? 0 : progress;
                    win.InvokeSetValue(progress);

                    // 前置窗口
                    Utilities.InvokeSetTopMost(ProgressWin.win, true);
                }
                catch (System.Exception e1)
                {

                }
            }
        }


        // 自动进度 - 在参数规定的时间内完成
        static double maxtime = 0.0;
        static double current = 0.0;// 单位 秒
        static System.Threading.Timer timer = null;// 计时器
        public static void EnableAutoProgress(double max)
        {
            // Auto progress moves a running dialog; without one no timer is started.
            if (win == null)
                return;
            // max is in seconds; any earlier timer is disposed so only one drives the bar.
            maxtime = max;
            current = 0;
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            // Fires at once and then every 100 ms, matching the 0.1 s added per tick; callbacks
            // run on thread-pool threads.
            timer = new System.Threading.Timer(timer_Tick, null, 0, 100);
        }
        static void timer_Tick(object obj)
        {
            current = current + 0.1;
            // With maxtime 5, ten ticks give 1.0 s and 20%; with maxtime 0 the first tick divides
            // by zero into infinity and ends the run.
            double value = current / (maxtime) * 100;// 100%为最终进度
            if (value < 100)
            {
                ProgressWin.SetProgress(value);
            }
            else
            {
                // 进度完成了
                ProgressWin.EndProgress();
            }
        }

        private static void Abort()
        {
            try
            {
                // The close is sent to the window's own thread, while that thread lives: a window
                // whose thread has ended takes no more calls. Thread.Abort then stops the
                // message loop if it is still running; on that thread itself the close ends it.
                if (thread == null || thread.IsAlive)
                {
                    Utilities.InvokeCloseWindow(ProgressWin.win);
                }
                if (thread != null && thread != System.Threading.Thread.CurrentThread)
                {
                    thread.Abort();
                }
            }
            catch (System.Exception e1)
            {

            }
            finally
            {
                // Cleared in finally, so a later StartProgress starts fresh even when the close or
                // abort throws.
                thread = null;
                ProgressWin.win = null;
                // Auto progress belongs to the closed dialog and stops with it.
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        // 让呈现进度控件的父控件获得焦点
        private static void FocusParent(System.Windows.Forms.UserControl parentControl)
        {
            try
            {
                // A null control is ignored.
                if (parentControl != null)
                {
                    parentControl.Focus();
                    parentControl.BringToFront();
                    parent = parentControl;// 保存               
                }
            }
            catch (System.Exception e)
            {

            }
        }
        private static void ResetLocation()
        {
            try
            {              
                Rectangle rect = Screen.PrimaryScreen.WorkingArea;//（width, height）为可用的屏幕工作区域，即除去   
                int width = rect.Width;
                int height = rect.Height;
                // Measured from the screen origin using only the work area's size: width 1920 and
                // window width 388 give x = 766; height 1040 and window height 107 give y = 466 by
                // integer division.
                int x = ((width - win.Width) / 2);
                int y = ((height - win.Height) / 2);
                
                Utilities.InvokeSetFormLocation(win, new Point(x, y));
            }
            catch (System.Exception e)
            {

            }
        }

        private static void run()
        {
            try
            {
                // Shows win and pumps its messages until it closes, after which the thread ends;
                // exceptions from the loop are swallowed.
                Application.Run(ProgressWin.win);
            }
            catch (System.Exception e1)
            {

            }
        }

       
    }
}
