/*
 * Records a timestamped line tagged with the chosen level, and hands a mail to MailManager.send
 * for each destination enabled for that level. Construction loads setting.xml into the MailManager
 * and the destination list, then has the manager load leftover mails from the program folder;
 * closing saves them back. ConfigForm and MailViewer are opened from its buttons and share the
 * same MailManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SimpleLogger{
	public class MainForm : Form
	{
		private IContainer components;
		private ComboBox _ServiceBox;
		private TextBox _ContentText;
		private Button _RecordButton;
		private ListBox _LogList;
		private Button _ConfigButton;
		private Button _MailButton;
		private NotifyIcon _NotifyIcon;

		//インデックスがMailInfoのenableのビット
		public static readonly string[] Services = new string[]{ "情報", "警告", "エラー" };

		private MailManager _MailManager;
		private List<MailInfo> _MailInfos;
		//プログラムのフォルダ(区切り文字で終わる)
		private string _Path = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null){
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._ServiceBox = new System.Windows.Forms.ComboBox();
			this._ContentText = new System.Windows.Forms.TextBox();
			this._RecordButton = new System.Windows.Forms.Button();
			this._LogList = new System.Windows.Forms.ListBox();
			this._ConfigButton = new System.Windows.Forms.Button();
			this._MailButton = new System.Windows.Forms.Button();
			this._NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.SuspendLayout();
			// 
			// _ServiceBox
			// 
			this._ServiceBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._ServiceBox.Items.AddRange(Services);
			this._ServiceBox.Location = new System.Drawing.Point(2, 5);
			this._ServiceBox.Name = "_ServiceBox";
			this._ServiceBox.Size = new System.Drawing.Size(80, 20);
			this._ServiceBox.TabIndex = 0;
			// 
			// _ContentText
			// 
			this._ContentText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._ContentText.Location = new System.Drawing.Point(88, 5);
			this._ContentText.Name = "_ContentText";
			this._ContentText.Size = new System.Drawing.Size(226, 19);
			this._ContentText.TabIndex = 1;
			// 
			// _RecordButton
			// 
			this._RecordButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._RecordButton.Location = new System.Drawing.Point(320, 3);
			this._RecordButton.Name = "_RecordButton";
			this._RecordButton.Size = new System.Drawing.Size(75, 23);
			this._RecordButton.TabIndex = 2;
			this._RecordButton.Text = "記録";
			this._RecordButton.UseVisualStyleBackColor = true;
			this._RecordButton.Click += new System.EventHandler(this._RecordButton_Click);
			// 
			// _LogList
			// 
			this._LogList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._LogList.Location = new System.Drawing.Point(2, 32);
			this._LogList.Name = "_LogList";
			this._LogList.Size = new System.Drawing.Size(393, 232);
			this._LogList.TabIndex = 3;
			// 
			// _ConfigButton
			// 
			this._ConfigButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._ConfigButton.Location = new System.Drawing.Point(2, 270);
			this._ConfigButton.Name = "_ConfigButton";
			this._ConfigButton.Size = new System.Drawing.Size(79, 40);
			this._ConfigButton.TabIndex = 4;
			this._ConfigButton.Text = "設定";
			this._ConfigButton.UseVisualStyleBackColor = true;
			this._ConfigButton.Click += new System.EventHandler(this._ConfigButton_Click);
			// 
			// _MailButton
			// 
			this._MailButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._MailButton.Location = new System.Drawing.Point(87, 270);
			this._MailButton.Name = "_MailButton";
			this._MailButton.Size = new System.Drawing.Size(130, 40);
			this._MailButton.TabIndex = 5;
			this._MailButton.Text = "メール送信箱";
			this._MailButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._MailButton.UseVisualStyleBackColor = true;
			this._MailButton.Click += new System.EventHandler(this._MailButton_Click);
			// 
			// _NotifyIcon
			// 
			this._NotifyIcon.Icon = System.Drawing.SystemIcons.Application;
			this._NotifyIcon.Text = "SimpleLogger";
			this._NotifyIcon.Visible = true;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(397, 313);
			this.Controls.Add(this._MailButton);
			this.Controls.Add(this._ConfigButton);
			this.Controls.Add(this._LogList);
			this.Controls.Add(this._RecordButton);
			this.Controls.Add(this._ContentText);
			this.Controls.Add(this._ServiceBox);
			this.Name = "MainForm";
			this.Text = "SimpleLogger";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public MainForm(){
			InitializeComponent();
			_ServiceBox.SelectedIndex = 0;
			_MailManager = new MailManager(this);
			// The manager must exist before loadSetting writes its fields, and changeMailIcon
			// reads Enable and MailStack, so it runs after the stack is loaded.
			loadSetting();
			_MailManager.loadMailStack(_Path);
			changeMailIcon();
		}

		public MailManager MailManager{
			get{ return _MailManager; }
		}
		public List<MailInfo> MailInfos{
			get{ return _MailInfos; }
			set{ _MailInfos = value; }
		}

		private void loadSetting(){
			Setting setting = new Setting();
			if(File.Exists(_Path + "setting.xml")) {
				XmlSerializer serializer = new XmlSerializer(typeof(Setting));
				using(FileStream fs = new FileStream(_Path + "setting.xml",FileMode.Open)) {
					setting = (Setting)serializer.Deserialize(fs);
				}
			}
			_MailManager.Address = setting.Address;
			_MailManager.Smtp = setting.Smtp;
			_MailManager.Port = setting.Port;
			_MailManager.SSL = setting.SSL;
			_MailManager.Password = Encrypt.DecryptString(setting.Password);
			_MailInfos = setting.MailInfos;
		}
		public void saveSetting(){
			Setting setting = new Setting();
			setting.Address = _MailManager.Address;
			setting.Smtp = _MailManager.Smtp;
			setting.Port = _MailManager.Port;
			setting.SSL = _MailManager.SSL;
			setting.Password = Encrypt.EncryptString(_MailManager.Password);
			setting.MailInfos = _MailInfos;
			XmlSerializer serializer = new XmlSerializer(typeof(Setting));
			// FileMode.Create truncates an existing file or creates a new one.
			FileStream fs = new FileStream(_Path + "setting.xml",FileMode.Create);
			serializer.Serialize(fs,setting);
			fs.Close();
		}

		public void showBalloon(string title, string text, ToolTipIcon icon){
			_NotifyIcon.BalloonTipTitle = title;
			_NotifyIcon.BalloonTipText = text;
			_NotifyIcon.BalloonTipIcon = icon;
			_NotifyIcon.ShowBalloonTip(10000);
		}

		//送信無効・送信待ちあり・送信待ちなし
		public void changeMailIcon(){
			Icon icon = SystemIcons.Information;
			if(!_MailManager.Enable) {
				// A disabled manager shows the error icon even when mails are waiting.
				icon = SystemIcons.Error;
			}else if(_MailManager.MailStack.Count > 0) {
				icon = SystemIcons.Warning;
			}
			_MailButton.Image = icon.ToBitmap();
		}

		private void _RecordButton_Click(object sender, EventArgs e){
			int index = _ServiceBox.SelectedIndex;
			// For example, level 1 with the text "abc" gives the current time, then " [警告] abc".
			string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " [" + Services[index] + "] " + _ContentText.Text;
			_LogList.Items.Add(line);
			foreach(MailInfo info in _MailInfos) {
				string address = info.getAddress();
				// A destination is skipped when this level's bit is off or its address is empty;
				// the same line goes to every remaining destination as the body.
				if(!info.getEnable(index) || address == "")continue;
				Mail mail = new Mail();
				mail.SendTo = address;
				mail.Content = line;
				mail.Title = "";
				// For example, with both flags set, level 1, text "abc" and footer " (server1)",
				// the title is "[警告] abc (server1)"; with both flags off it is just the footer.
				if(info.IncludeFunction)mail.Title += "[" + Services[index] + "] ";
				if(info.IncludeContent)mail.Title += _ContentText.Text;
				mail.Title += info.TitleFooter;
				_MailManager.send(mail);
			}
		}

		private void _ConfigButton_Click(object sender, EventArgs e){
			// A form shown with ShowDialog is not disposed when it closes, so using disposes it
			// once the dialog returns.
			using(ConfigForm form = new ConfigForm(this)){
				form.ShowDialog(this);
			}
		}

		private void _MailButton_Click(object sender, EventArgs e){
			// Opens a modeless viewer on every click; each new viewer replaces the manager's
			// Viewer.
			new MailViewer(_MailManager).Show(this);
		}

		private void MainForm_FormClosed(object sender, FormClosedEventArgs e){
			// The mail queue is saved before the tray icon is disposed.
			_MailManager.saveMailStack(_Path);
			_NotifyIcon.Dispose();
		}
	}
}
