/*
 * Drives the real forms through their named controls and runs a local aiosmtpd process as the SMTP
 * server, reading delivered mails from its mailbox folder. Each test starts and ends with no
 * setting.xml or leftmails.xml in the program folder, so MainForm starts from default settings.
 * waitFor pumps window messages while it polls, so timers and UI-thread work keep running during
 * the wait. onShown handles modal dialogs: a timer ticks inside the ShowDialog loop and acts on
 * the dialog once it is visible.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SimpleLogger.Tests{
	/// <summary>
	/// Debian's aiosmtpd on loopback; the Mailbox handler stores each mail as a file under Dir/new.
	/// </summary>
	class Smtpd : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system choose a free loopback port, which is then released for the
		/// server to bind.
		/// </summary>
		public int Port = MailTests.freePort();
		public string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private Process _Process;

		public Smtpd(){
			// -n skips the setuid step, -l sets the listen address, and -c names the handler
			// class, with Dir as its argument.
			_Process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
				"-m aiosmtpd -n -l 127.0.0.1:" + Port + " -c aiosmtpd.handlers.Mailbox " + Dir){ UseShellExecute = false });
			// Waits up to ten seconds for a TCP connect to succeed; the result is ignored.
			MailTests.waitFor(() => { try{ new TcpClient("127.0.0.1", Port).Close(); return true; }catch(SocketException){ return false; } }, 10000);
		}
		public string[] Mails{
			// The new folder appears only after the first delivery, so before that the result is
			// an empty array.
			get{ return Directory.Exists(Dir + "/new") ? Directory.GetFiles(Dir + "/new").Select(File.ReadAllText).ToArray() : new string[0]; }
		}
		public void Dispose(){
			Process.GetProcessById(_Process.Id).Kill();
			if(Directory.Exists(Dir))Directory.Delete(Dir, true);
		}
	}

	public class MailTests : IDisposable
	{
		static string _Path = AppDomain.CurrentDomain.BaseDirectory + "/";

		/// <summary>
		/// xUnit builds a new instance for each test and disposes it afterwards, so the files are
		/// removed both before and after each test; File.Delete does not throw for a missing file.
		/// </summary>
		public MailTests(){ Dispose(); }
		public void Dispose(){
			File.Delete(_Path + "setting.xml");
			File.Delete(_Path + "leftmails.xml");
		}

		public static int freePort(){
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
		/// <summary>
		/// Returns false once more than ms milliseconds have passed. A condition that is always
		/// false makes this a plain message-pumping pause.
		/// </summary>
		public static bool waitFor(Func<bool> done, int ms){
			Stopwatch watch = Stopwatch.StartNew();
			while(!done()){
				if(watch.ElapsedMilliseconds > ms)return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}
		/// <summary>
		/// Searches child controls recursively; it throws if no control has the name.
		/// </summary>
		static T find<T>(Form form, string name) where T : Control{
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// A Windows Forms timer ticks on the UI thread, even inside ShowDialog's loop. Disposing
		/// it before act runs means the action fires only once.
		/// </summary>
		static void onShown<T>(Action<T> act) where T : Form{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += (s, e) => {
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if(form == null)return;
				timer.Dispose();
				act(form);
			};
			timer.Start();
		}
		/// <summary>
		/// The SendForm is shown modelessly, so it is open right after the click; Single requires
		/// that the earlier SendForm was closed by OK or Cancel.
		/// </summary>
		static SendForm openSendForm(ConfigForm config){
			find<Button>(config, "_AddButton").PerformClick();
			return Application.OpenForms.OfType<SendForm>().Single();
		}
		static MailInfo destination(string address, int service){
			MailInfo info = new MailInfo();
			info.setAddress(address);
			info.setEnable(service, true);
			return info;
		}
		/// <summary>
		/// The sender address is set after construction, so it overrides the empty default. Smtp
		/// stays empty until pointAt, and the tests expect mails to stay queued until then.
		/// </summary>
		static MainForm start(){
			MainForm main = new MainForm();
			main.Show();
			main.MailManager.Address = "logger@example.com";
			return main;
		}
		static void pointAt(MainForm main, int port){
			main.MailManager.Smtp = "127.0.0.1";
			main.MailManager.Port = port;
		}
		static void record(MainForm main, int service, string text){
			find<ComboBox>(main, "_ServiceBox").SelectedIndex = service;
			find<TextBox>(main, "_ContentText").Text = text;
			find<Button>(main, "_RecordButton").PerformClick();
		}

		[Fact]
		public void RecordMailsEachDestinationEnabledForTheService(){
			using(Smtpd smtpd = new Smtpd()){
				MainForm main = start();
				pointAt(main, smtpd.Port);
				// Of the four destinations, level 0 and the empty address are skipped, leaving two
				// queued; the invalid address is expected to stay queued after the valid one is
				// delivered.
				main.MailInfos.Add(destination("not-an-address", 1));
				MailInfo info = destination("a@example.com", 1);
				info.IncludeFunction = true;
				info.IncludeContent = true;
				info.TitleFooter = " (server1)";
				main.MailInfos.Add(info);
				main.MailInfos.Add(destination("b@example.com", 0));
				main.MailInfos.Add(destination("", 1));
				record(main, 1, "ディスク残量わずか");

				Assert.Equal(2, main.MailManager.MailStack.Count);
				Assert.True(waitFor(() => smtpd.Mails.Length == 1 && main.MailManager.MailStack.Count == 1, 10000));
				Assert.Equal("not-an-address", main.MailManager.MailStack[0].SendTo);
				string mail = smtpd.Mails[0];
				// The subject is Q-encoded UTF-8; replacing '=' with '%' lets UnescapeDataString
				// decode it, and the body is Base64.
				string subject = Regex.Match(mail, @"Subject: =\?utf-8\?Q\?(.*)\?=").Groups[1].Value;
				string body = Regex.Split(mail, @"\r?\n\r?\n")[1];
				Assert.Contains("To: a@example.com", mail);
				Assert.Equal("[警告] ディスク残量わずか (server1)", Uri.UnescapeDataString(subject.Replace('=', '%')));
				Assert.EndsWith(" [警告] ディスク残量わずか", Encoding.UTF8.GetString(Convert.FromBase64String(body)));
				Assert.Single(find<ListBox>(main, "_LogList").Items);
				main.Close();
			}
		}

		[Fact]
		public void ConfigFormSetsSendingAndDestinationsThatSurviveARestart(){
			MainForm main = start();
			onShown<ConfigForm>(config => {
				find<TextBox>(config, "_SmtpText").Text = "127.0.0.1";
				// The mail in the second SendForm is canceled, so only the first destination
				// should be saved.
				find<NumericUpDown>(config, "_PortNum").Value = 2525;
				find<CheckBox>(config, "_SSLCheck").Checked = true;
				find<TextBox>(config, "_PasswordText").Text = "secret-pass";
				SendForm send = openSendForm(config);
				find<TextBox>(send, "_AddressText").Text = "ops@example.com";
				find<TextBox>(send, "_TitleText").Text = " [web]";
				ListView services = find<ListView>(send, "_ServiceList");
				services.Items[0].Checked = true;
				services.Items[2].Checked = true;
				find<Button>(send, "_OKButton").PerformClick();
				send = openSendForm(config);
				find<TextBox>(send, "_AddressText").Text = "other@example.com";
				find<Button>(send, "_CancelButton").PerformClick();
				find<Button>(config, "_OKButton").PerformClick();
			});
			find<Button>(main, "_ConfigButton").PerformClick();
			main.Close();

			string file = File.ReadAllText(_Path + "setting.xml");
			// The file should hold neither the password nor the address in plain text.
			Assert.DoesNotContain("secret-pass", file);
			Assert.DoesNotContain("ops@example.com", file);
			main = start();
			Assert.Equal("127.0.0.1", main.MailManager.Smtp);
			Assert.Equal(2525, main.MailManager.Port);
			Assert.True(main.MailManager.SSL);
			Assert.Equal("secret-pass", main.MailManager.Password);
			MailInfo info = Assert.Single(main.MailInfos);
			Assert.NotEqual("ops@example.com", info.Address);
			Assert.Equal("ops@example.com", info.getAddress());
			Assert.Equal(" [web]", info.TitleFooter);
			// Checking level rows 0 and 2 sets bits 0 and 2, so 1 + 4 = 5.
			Assert.Equal(5, info.Enables);

			onShown<ConfigForm>(config => {
				SendForm send = openSendForm(config);
				find<TextBox>(send, "_AddressText").Text = "other@example.com";
				find<Button>(send, "_OKButton").PerformClick();
				Assert.Equal(2, find<ListBox>(config, "_MailList").Items.Count);
				find<Button>(config, "_CancelButton").PerformClick();
			});
			find<Button>(main, "_ConfigButton").PerformClick();
			// The second dialog showed two rows but was canceled, so MainForm still holds one
			// destination.
			Assert.Single(main.MailInfos);
			main.Close();
		}

		[Fact]
		public void FailuresSwitchSendingOffAndTheOutboxResumesIt(){
			using(Smtpd smtpd = new Smtpd()){
				MainForm main = start();
				main.MailInfos.Add(destination("a@example.com", 2));
				record(main, 2, "停止");
				// Pumps for 500 ms while Smtp is empty; the mail should stay queued with sending
				// still enabled.
				waitFor(() => false, 500);
				Assert.Single(main.MailManager.MailStack);
				Assert.True(main.MailManager.Enable);

				// A port that was just freed has no listener, so sending should fail and Enable
				// should turn off.
				pointAt(main, freePort());
				Assert.True(waitFor(() => !main.MailManager.Enable, 20000));
				NotifyIcon notify = (NotifyIcon)typeof(MainForm).GetField("_NotifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
				Assert.Equal("メール送信エラー", notify.BalloonTipTitle);
				// Compares one center pixel of the button image with the error icon.
				Assert.Equal(SystemIcons.Error.ToBitmap().GetPixel(16, 16), ((Bitmap)find<Button>(main, "_MailButton").Image).GetPixel(16, 16));
				Assert.Single(main.MailManager.MailStack);

				find<Button>(main, "_MailButton").PerformClick();
				MailViewer viewer = Application.OpenForms.OfType<MailViewer>().Single();
				ListView list = find<ListView>(viewer, "_MailList");
				Assert.Equal("a@example.com", Assert.Single(list.Items.Cast<ListViewItem>()).Text);
				main.MailManager.Port = smtpd.Port;
				// Checking the box re-enables sending; the mail should be delivered and the viewer
				// list should empty.
				find<CheckBox>(viewer, "_EnableCheck").Checked = true;
				Assert.True(waitFor(() => smtpd.Mails.Length == 1 && list.Items.Count == 0, 10000));
				viewer.Close();
				main.Close();
			}
		}

		[Fact]
		public void MailsLeftAtExitAreSentAtTheNextStart(){
			using(Smtpd smtpd = new Smtpd()){
				MainForm main = start();
				main.MailInfos.Add(destination("a@example.com", 0));
				record(main, 0, "left");
				// Smtp is still empty, so the mail is left queued and closing writes
				// leftmails.xml.
				main.Close();
				Assert.True(File.Exists(_Path + "leftmails.xml"));

				main = start();
				// The next start loads the queue and the file is expected to be gone.
				Assert.False(File.Exists(_Path + "leftmails.xml"));
				Assert.Single(main.MailManager.MailStack);
				pointAt(main, smtpd.Port);
				Assert.True(waitFor(() => smtpd.Mails.Length == 1, 10000));
				Assert.Contains("To: a@example.com", smtpd.Mails[0]);
				main.Close();
			}
		}
	}
}
