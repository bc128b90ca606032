/*
 * Queues outgoing mail and sends one message per timer tick over SMTP. send appends to the queue
 * and starts a WinForms timer whose first tick comes after 100 ms and later ticks every 5 s. The
 * tick handler stops the timer when sending is disabled or the queue is empty. A failed send moves
 * the mail to the end of the queue, and three failures in a row turn Enable off and show a balloon
 * on MainForm. Unsent mail can be written to leftmails.xml and loaded again later, which restarts
 * the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SimpleLogger{
	public class Mail{
		private string _SendTo;
		private bool _isHTML;
		private string _Title;
		private string _Content;

		public string SendTo{
			get{ return _SendTo; }
			set{ _SendTo = value; }
		}
		public bool isHTML{
			get{ return _isHTML; }
			set{ _isHTML = value; }
		}
		public string Title{
			get{ return _Title; }
			set{ _Title = value; }
		}
		public string Content{
			get{ return _Content; }
			set{ _Content = value; }
		}
	}

	public class MailManager{
		private List<Mail> _MailStack = new List<Mail>();

		private string _MailAdd;
		private string _MailSmtp;
		private string _MailPassword;
		private bool _MailSSL;
		private int _MailPort;
		private bool _Enable = true;
		private Timer _Timer;
		/// <summary>
		/// Failures in a row; a successful send resets it to 0.
		/// </summary>
		private uint _ErrorCount;

		private MainForm _MainForm;
		private MailViewer _Viewer;

		/// <summary>
		/// Set while the handler runs, so a tick arriving before it finishes returns at once.
		/// </summary>
		private bool _Ticking;

		public MailManager(MainForm main){ _MainForm = main; }

		public string Address{
			get { return _MailAdd; }
			set { _MailAdd = value; }
		}
		public string Smtp{
			get { return _MailSmtp; }
			set { _MailSmtp = value; }
		}
		public string Password{
			get { return _MailPassword; }
			set { _MailPassword = value; }
		}
		public bool SSL{
			get { return _MailSSL; }
			set { _MailSSL = value; }
		}
		public int Port{
			get{ return _MailPort; }
			set{ _MailPort = value; }
		}

		public List<Mail> MailStack{ get{ return _MailStack; } }

		public bool Enable{
			set{
				// A change from false to true restarts the timer only when mail is waiting.
				if(!_Enable){
					if(value && _MailStack.Count > 0)setTimer();
				}
				_Enable = value;
				updateIcon();
			}
			get { return _Enable; }
		}
		
		public MailViewer Viewer{
			set{ _Viewer = value; }
		}

		public void send(Mail mail){
			_MailStack.Add(mail);
			updateViewer();
			setTimer();
		}
		
		private void setTimer(){
			// Only one timer exists, so repeated send calls do not add more ticks.
			if(_Timer == null){
				_Timer = new Timer();
				_Timer.Interval = 100;
				_Timer.Tick += tick;
				_Timer.Enabled = true;
				updateIcon();
			}
		}
		private void offTimer(){
			_Timer.Enabled = false;
			_Timer.Dispose();
			_Timer = null;
		}

		public bool isEnableSendMail{
			get{ return !string.IsNullOrEmpty(_MailSmtp) && !string.IsNullOrEmpty(_MailAdd); }
		}
		private void tick(Object sender,EventArgs e){
			// The first mail goes out about 100 ms after setTimer, each later one about 5 s after
			// the one before.
			if(_Timer != null)_Timer.Interval = 5000;
			if(!_Ticking) {
				_Ticking = true;
				if(!_Enable || _MailStack.Count == 0) {
					offTimer();
					_Ticking = false;
					updateIcon();
					return;
				}
				// With no SMTP server or sender address nothing is sent, the mail stays queued and
				// the timer keeps ticking.
				if(isEnableSendMail) {
					Mail mail = _MailStack[0];
					// Removed before sending and added again at the end on failure, so a failing
					// mail falls behind the others.
					_MailStack.RemoveAt(0);
					try {
						using(MailMessage msg = new MailMessage(_MailAdd,mail.SendTo,mail.Title,mail.Content))
						using(SmtpClient c = new SmtpClient(_MailSmtp)) {
							msg.IsBodyHtml = mail.isHTML;
							c.EnableSsl = _MailSSL;
							c.Port = _MailPort;
							if(!string.IsNullOrEmpty(_MailPassword)) {
								c.Credentials = new NetworkCredential(_MailAdd,_MailPassword);
							}
							c.Send(msg);
						}
						updateViewer();
						_ErrorCount = 0;
					}
					catch(Exception) {
						_MailStack.Add(mail);
						_ErrorCount++;
						// On the third failure Enable is set false, which refreshes the icon, and
						// the timer stops. The mail stays queued until Enable is set true again.
						if(_ErrorCount >= 3) {
							Enable = false;
							offTimer();
							_MainForm.showBalloon("メール送信エラー",
								"メールの送信に失敗しました。\n" +
								"メール送信機能を一時無効にします。\n" +
								"メール設定やインターネットの状態を確認後、" +
								"メール送信箱から有効化してください。",ToolTipIcon.Error);
						}
						updateViewer();
					}
				}
				// Stops the timer right after the last mail is sent, without waiting for another
				// tick.
				if(_MailStack.Count == 0) {
					updateIcon();
					offTimer();
				}
				_Ticking = false;
			}
		}
		private void updateViewer(){
			if(_Viewer != null)_Viewer.updateList();
		}
		
		public void updateIcon(){ _MainForm.changeMailIcon(); }

		public void loadMailStack(string path) {
			// The file name is appended directly to path, so path must end with a directory
			// separator.
			if(File.Exists(path + "leftmails.xml")) {
				XmlSerializer serializer = new XmlSerializer(typeof(List<Mail>));
				using(FileStream fs = new FileStream(path + "leftmails.xml",FileMode.Open)) {
					// The loaded list replaces the current queue rather than merging into it. The
					// file is then deleted so the same mail is not loaded twice.
					_MailStack = (List<Mail>)serializer.Deserialize(fs);
				}
				File.Delete(path + "leftmails.xml");
				setTimer();
			}
		}
		public void saveMailStack(string path) {
			// With an empty queue no file is written, and an older leftmails.xml is left as it is.
			if(_MailStack.Count > 0) {
				XmlSerializer serializer = new XmlSerializer(typeof(List<Mail>));
				FileStream fs = new FileStream(path + "leftmails.xml",FileMode.Create);
				serializer.Serialize(fs,_MailStack);
				fs.Close();
			}
		}
	}
}
