using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using garrolor.ipod.itunes.record;
using Syncfusion.Windows.Forms.Tools;
using virtualipod;
using virtualipod.UserControls;
using Xunit;

// The program's window and its dialogs run on the test's thread, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	/// <summary>
	/// The program's own main window, shown without main_Load (the program's licence check), with
	/// devices added the way GetDevices adds them once Mhbd.Open has read them: here the
	/// databases are read with the block behind the library's licence check. Dispose closes the
	/// window and deletes every file the test made.
	/// </summary>
	internal sealed class ProgramWindow : IDisposable
	{
		public readonly main Main;
		public readonly string Root = Path.GetTempPath() + "vipodtest" + Guid.NewGuid().ToString("N");

		public ProgramWindow() : this(false)
		{
		}

		/// <summary>
		/// With start, the window is shown with main_Load, as the program starts.
		/// </summary>
		public ProgramWindow(bool start)
		{
			Main = new main();
			if (!start)
			{
				Main.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Main, Method(Main, "main_Load"));
				Main.Show();
				Call(Main, "LoadIcons");
			}
		}

		/// <summary>
		/// A player (left) at &lt;root&gt;\player, or a virtual copy (right) at &lt;root&gt;\vPods\name.
		/// </summary>
		public LibraryIpod Ipod(bool player, string name = "Backup")
		{
			return new LibraryIpod(Root + (player ? @"\player" : @"\vPods\" + name));
		}

		public void AddDevice(LibraryIpod ip, Mhbd iTunesDB)
		{
			string sDeviceDrive = ip.Folder + "\\";
			bool bLeft = !iTunesDB.IsVirtual;
			Main.htDevices.Add(sDeviceDrive, iTunesDB);
			TabPageExt tabPage = new TabPageExt(iTunesDB.DeviceName);
			ipodControl iPodControl = new ipodControl(Main, bLeft ? "left" : "right");
			playlistControl playlistControl = new playlistControl(Main, bLeft ? "left" : "right");
			iPodControl.Tag = new DeviceInfo(sDeviceDrive, bLeft);
			iPodControl.Dock = DockStyle.Fill;
			iPodControl.RefreshGrid();
			playlistControl.Tag = new DeviceInfo(sDeviceDrive, bLeft);
			playlistControl.Dock = DockStyle.Fill;
			playlistControl.Visible = false;
			playlistControl.RefreshViewer();
			tabPage.Tag = new DeviceInfo(sDeviceDrive, bLeft);
			tabPage.Controls.Add(iPodControl);
			tabPage.Controls.Add(playlistControl);
			Field<TabControlExt>(Main, bLeft ? "tcLeft" : "tcRight").TabPages.Add(tabPage);
			Call(Main, "CheckSplash");
		}

		public ipodControl Songs(bool left)
		{
			return left ? Main.GetLeftIPodControl() : Main.GetRightIPodControl();
		}

		public playlistControl Playlists(bool left)
		{
			return left ? Main.GetLeftPlaylistControl() : Main.GetRightPlaylistControl();
		}

		/// <summary>
		/// Shows the playlist view instead of the song grid, as the Songs/Playlists strip does.
		/// </summary>
		public playlistControl ShowPlaylists(bool left)
		{
			Songs(left).Visible = false;
			Playlists(left).Visible = true;
			return Playlists(left);
		}

		public string Status
		{
			get { return Main.infoPanel.Controls[0].Text; }
		}

		/// <summary>
		/// Runs the program's DequeuingThread until every transfer queue is empty and the saves
		/// are done, answering on this thread the dialogs that it asks for.
		/// </summary>
		public void Dequeue()
		{
			Thread t = new Thread(delegate() { Call(Main, "DequeuingThread"); });
			t.IsBackground = true;
			t.Start();
			Pump(delegate { return !Main.Dequeuing && Main.htDevices.Values.Cast<Mhbd>().All(m => m.TransferQueue.Count == 0); });
			t.Abort();
		}

		/// <summary>
		/// Runs this thread's messages until the condition holds (at most 30 seconds).
		/// </summary>
		public static void Pump(Func<bool> done)
		{
			DateTime dtUntil = DateTime.Now.AddSeconds(30);
			while (!done() && DateTime.Now < dtUntil)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(done());
		}

		/// <summary>
		/// Answers, in order, the modal dialogs that open on this thread while the timer lives.
		/// </summary>
		public static System.Windows.Forms.Timer Answer(params Action<Form>[] answers)
		{
			Queue<Action<Form>> qAnswers = new Queue<Action<Form>>(answers);
			List<Form> alAnswered = new List<Form>();
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f.Modal && f.Visible && !alAnswered.Contains(f) && qAnswers.Count > 0)
					{
						alAnswered.Add(f);
						qAnswers.Dequeue()(f);
						return;
					}
				}
			};
			t.Start();
			return t;
		}

		public static readonly Action<Form> Ok = delegate(Form f) { ((Button)f.AcceptButton).PerformClick(); };

		/// <summary>
		/// Types the name into the dialog's text box, then presses OK.
		/// </summary>
		public static Action<Form> Name(string sName)
		{
			return delegate(Form f)
			{
				f.Controls.OfType<TextBox>().Single().Text = sName;
				((Button)f.AcceptButton).PerformClick();
			};
		}

		/// <summary>
		/// Calls a handler or method of the program's that its users reach through the window.
		/// </summary>
		public static object Call(object oTarget, string sMethod, params object[] oaArgs)
		{
			return Method(oTarget, sMethod).Invoke(oTarget, oaArgs);
		}

		public static void Click(object oTarget, string sHandler)
		{
			Call(oTarget, sHandler, null, EventArgs.Empty);
		}

		public static void Key(ipodControl ipc, Keys keys)
		{
			Call(ipc, "ipodGrid_KeyDown", ipc.ipodGrid, new KeyEventArgs(keys));
		}

		public static T Field<T>(object oTarget, string sName)
		{
			return (T)oTarget.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(oTarget);
		}

		public static void Select(ListView lv, string sText)
		{
			foreach (ListViewItem lvi in lv.Items)
			{
				lvi.Selected = lvi.Text == sText;
			}
		}

		private static MethodInfo Method(object oTarget, string sMethod)
		{
			return oTarget.GetType().GetMethod(sMethod, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		}

		public void Dispose()
		{
			Main.Dispose();
			if (Directory.Exists(Root))
			{
				Directory.Delete(Root, true);
			}
		}
	}
}
