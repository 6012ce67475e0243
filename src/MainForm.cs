/*
 * Builds and drives a fixed-size window that starts and stops a VPN connection through native
 * Module1 helpers that act on the unmanaged PhoneBook pointer pb. InitializeComponent lays out
 * four steps: a connection-type choice, a server list, name and password fields, and
 * Start/Stop/Exit buttons. It also adds a DNS tool button and status labels. Stop, Exit and
 * disposal all hang up through pb, and GetInstance hands out one shared form.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using std;

public partial class MainForm : Form
{
	private unsafe PhoneBook* pb;

	private unsafe ConfigFile* configFile;

	private double currentVersion;

	private string CONNECTED;

	private string DISCONNECTED;

	private string CONNECTING;

	private string DISCONNECTING;

	private string FAILED_CONNECTED;

	private string userInfoFileName;

	private string USERNAME;

	private string PASSWORD;

	private Icon applicationIcon;

	private GroupBox groupBoxVPNType;

	private RadioButton[] radioButtonVPNType;

	private GroupBox groupBoxServer;

	private ComboBox comboBoxServer;

	private GroupBox groupBoxUserInfo;

	private Label labelUserName;

	private Label labelPassword;

	private Label labelDefaultSaveData;

	private TextBox textBoxUserName;

	private TextBox textBoxUserPassword;

	private CheckBox checkBoxDefaultSaveData;

	private GroupBox groupBoxButton;

	private Button buttonStart;

	private Button buttonStop;

	private Button buttonExit;

	private Label labelStep1;

	private Label labelStep2;

	private GroupBox groupBoxTool;

	private Button buttonActiveDnsForm;

	private Label labelStatusTitle;

	private Label labelStatusMessage;

	private Label labelSoftwareVersion;

	private FontFamily timesNewRomanFontFamily;

	private Assembly _assembly;

	private Stream _imageStream;

	private int vpnTypeSize;

	private int serverSize;

	private static MainForm m_DefaultInstance;

	private unsafe void releaseConnection()
	{
		Module1.hangUp(pb);
	}

	/// <summary>
	/// getVpnTypeObjectArray yields three types, so radioButtonVPNType[0] exists to be checked. The
	/// buttons sit at y = 35, 65 and 95, inside the 120-pixel-high group box.
	/// </summary>
	private unsafe void InitializeComponent()
	{
		string[] vpnTypeObjectArray = getVpnTypeObjectArray();
		vpnTypeSize = vpnTypeObjectArray.Length;
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		ResourceManager resourceManager = new ResourceManager(executingAssembly.GetName().Name + ".Resource", executingAssembly);
		serverSize = Module1.getServerCount(pb);
		radioButtonVPNType = new RadioButton[vpnTypeSize];
		buttonStart = new Button();
		buttonStop = new Button();
		buttonExit = new Button();
		buttonActiveDnsForm = new Button();
		labelStep1 = new Label();
		labelStep2 = new Label();
		labelStatusTitle = new Label();
		labelStatusMessage = new Label();
		labelSoftwareVersion = new Label();
		Font groupFont = new Font(timesNewRomanFontFamily, 13f, FontStyle.Bold, GraphicsUnit.Pixel);
		Font choiceFont = new Font(timesNewRomanFontFamily, 13f, FontStyle.Regular, GraphicsUnit.Pixel);
		groupBoxVPNType = new GroupBox
		{
			Size = new Size(130, 120),
			Location = new Point(2, 0),
			Text = "步驟一",
			Font = groupFont,
			ForeColor = Color.Blue
		};
		labelStep1.BorderStyle = BorderStyle.None;
		labelStep1.Text = "(以下任選一種)";
		labelStep1.UseMnemonic = true;
		labelStep1.TextAlign = ContentAlignment.TopLeft;
		labelStep1.Location = new Point(5, 15);
		labelStep1.Size = new Size(120, 15);
		labelStep1.Font = new Font(timesNewRomanFontFamily, 12f, FontStyle.Bold, GraphicsUnit.Pixel);
		labelStep1.ForeColor = Color.Red;
		int num = 0;
		if (0 < vpnTypeSize)
		{
			int y = 35;
			do
			{
				radioButtonVPNType[num] = new RadioButton();
				radioButtonVPNType[num].Location = new Point(30, y);
				radioButtonVPNType[num].Size = new Size(90, 20);
				radioButtonVPNType[num].Text = vpnTypeObjectArray[num];
				radioButtonVPNType[num].Font = choiceFont;
				radioButtonVPNType[num].ForeColor = Color.Black;
				num++;
				y += 30;
			}
			while (num < vpnTypeSize);
		}
		radioButtonVPNType[0].Checked = true;
		groupBoxVPNType.Controls.Add(labelStep1);
		groupBoxVPNType.Controls.AddRange(radioButtonVPNType);
		groupBoxServer = new GroupBox();
		groupBoxServer.Size = new Size(130, 120);
		groupBoxServer.Location = new Point(2, 122);
		groupBoxServer.Text = "步驟二";
		groupBoxServer.Font = groupFont;
		groupBoxServer.ForeColor = Color.Blue;
		labelStep2.BorderStyle = BorderStyle.None;
		labelStep2.Text = "(任選一台伺服器)";
		labelStep2.UseMnemonic = true;
		labelStep2.TextAlign = ContentAlignment.TopLeft;
		labelStep2.Location = new Point(3, 15);
		labelStep2.Size = new Size(125, 40);
		labelStep2.Font = new Font(timesNewRomanFontFamily, 12f, FontStyle.Bold, GraphicsUnit.Pixel);
		labelStep2.ForeColor = Color.Red;
		ArrayList randomServerData = getRandomServerData();
		comboBoxServer = new ComboBox();
		comboBoxServer.Location = new Point(5, 55);
		comboBoxServer.Size = new Size(120, 35);
		comboBoxServer.Font = choiceFont;
		comboBoxServer.ForeColor = Color.Black;
		comboBoxServer.DataSource = randomServerData;
		comboBoxServer.DisplayMember = "pServerName";
		comboBoxServer.ValueMember = "pServerRealNumber";
		groupBoxServer.Controls.Add(labelStep2);
		groupBoxServer.Controls.Add(comboBoxServer);
		groupBoxUserInfo = new GroupBox();
		groupBoxUserInfo.Size = new Size(200, 100);
		groupBoxUserInfo.Location = new Point(134, 0);
		groupBoxUserInfo.Text = "步驟三";
		groupBoxUserInfo.Font = groupFont;
		groupBoxUserInfo.ForeColor = Color.Blue;
		labelUserName = new Label();
		labelUserName.BorderStyle = BorderStyle.None;
		labelUserName.Text = "使用者名稱:";
		labelUserName.UseMnemonic = true;
		labelUserName.TextAlign = ContentAlignment.MiddleRight;
		labelUserName.Location = new Point(1, 20);
		labelUserName.Size = new Size(85, 25);
		labelPassword = new Label();
		labelPassword.BorderStyle = BorderStyle.None;
		labelPassword.Text = "密碼:";
		labelPassword.UseMnemonic = true;
		labelPassword.TextAlign = ContentAlignment.MiddleRight;
		labelPassword.Location = new Point(1, 50);
		labelPassword.Size = new Size(85, 25);
		labelDefaultSaveData = new Label();
		labelDefaultSaveData.BorderStyle = BorderStyle.None;
		labelDefaultSaveData.Text = "選項、帳、密碼 儲存:";
		labelDefaultSaveData.UseMnemonic = true;
		labelDefaultSaveData.TextAlign = ContentAlignment.MiddleRight;
		labelDefaultSaveData.Location = new Point(1, 72);
		labelDefaultSaveData.Size = new Size(150, 25);
		textBoxUserName = new TextBox();
		textBoxUserName.Location = new Point(87, 20);
		textBoxUserName.Size = new Size(110, 23);
		textBoxUserPassword = new TextBox();
		textBoxUserPassword.PasswordChar = '*';
		textBoxUserPassword.Location = new Point(87, 50);
		textBoxUserPassword.Size = new Size(110, 23);
		checkBoxDefaultSaveData = new CheckBox();
		checkBoxDefaultSaveData.Text = "";
		checkBoxDefaultSaveData.Location = new Point(153, 72);
		checkBoxDefaultSaveData.Size = new Size(20, 25);
		groupBoxUserInfo.Controls.Add(labelUserName);
		groupBoxUserInfo.Controls.Add(labelPassword);
		groupBoxUserInfo.Controls.Add(labelDefaultSaveData);
		groupBoxUserInfo.Controls.Add(textBoxUserName);
		groupBoxUserInfo.Controls.Add(textBoxUserPassword);
		groupBoxUserInfo.Controls.Add(checkBoxDefaultSaveData);
		groupBoxButton = new GroupBox();
		groupBoxButton.Size = new Size(200, 92);
		groupBoxButton.Location = new Point(134, 100);
		groupBoxButton.Text = "步驟四";
		groupBoxButton.Font = groupFont;
		groupBoxButton.ForeColor = Color.Blue;
		Font buttonFont = new Font(timesNewRomanFontFamily, 11f, FontStyle.Regular);
		buttonStart.Location = new Point(58, 7);
		buttonStart.Size = new Size(82, 35);
		buttonStart.Name = "buttonStart";
		buttonStart.TabIndex = 3;
		buttonStart.Text = "連接";
		buttonStart.Font = buttonFont;
		buttonStart.ForeColor = Color.Black;
		buttonStart.Click += buttonStart_Click;
		buttonStart.ImageAlign = ContentAlignment.MiddleLeft;
		buttonStart.Image = (Bitmap)resourceManager.GetObject("connected");
		buttonStart.TextAlign = ContentAlignment.MiddleRight;
		buttonStop.Location = new Point(3, 50);
		buttonStop.Size = new Size(80, 35);
		buttonStop.Name = "buttonStop";
		buttonStop.TabIndex = 3;
		buttonStop.Text = "斷開";
		buttonStop.Font = buttonFont;
		buttonStop.ForeColor = Color.Black;
		buttonStop.Enabled = false;
		buttonStop.Click += buttonStop_Click;
		buttonStop.MouseDown += buttonStop_MouseDown;
		buttonStop.FlatStyle = FlatStyle.Standard;
		buttonStop.ImageAlign = ContentAlignment.MiddleLeft;
		buttonStop.Image = (Bitmap)resourceManager.GetObject("disconnected");
		buttonStop.TextAlign = ContentAlignment.MiddleRight;
		buttonExit.Location = new Point(87, 50);
		buttonExit.Size = new Size(105, 35);
		buttonExit.Name = "buttonExit";
		buttonExit.Text = "離開程式";
		buttonExit.Font = buttonFont;
		buttonExit.ForeColor = Color.Black;
		buttonExit.Click += buttonExit_Click;
		buttonExit.ImageAlign = ContentAlignment.MiddleLeft;
		buttonExit.Image = (Bitmap)resourceManager.GetObject("exit");
		buttonExit.TextAlign = ContentAlignment.MiddleRight;
		groupBoxButton.Controls.Add(buttonStart);
		groupBoxButton.Controls.Add(buttonStop);
		groupBoxButton.Controls.Add(buttonExit);
		groupBoxTool = new GroupBox();
		groupBoxTool.Size = new Size(200, 48);
		groupBoxTool.Location = new Point(134, 194);
		groupBoxTool.Text = "工具";
		groupBoxTool.Font = groupFont;
		groupBoxTool.ForeColor = Color.Blue;
		buttonActiveDnsForm.Location = new Point(45, 9);
		buttonActiveDnsForm.Size = new Size(115, 35);
		buttonActiveDnsForm.Name = "buttonActiveDnsForm";
		buttonActiveDnsForm.Text = "更改DNS";
		buttonActiveDnsForm.Font = buttonFont;
		buttonActiveDnsForm.ForeColor = Color.Black;
		buttonActiveDnsForm.Click += buttonActiveDnsForm_Click;
		buttonActiveDnsForm.ImageAlign = ContentAlignment.MiddleLeft;
		buttonActiveDnsForm.Image = (Bitmap)resourceManager.GetObject("tool");
		buttonActiveDnsForm.TextAlign = ContentAlignment.MiddleRight;
		groupBoxTool.Controls.Add(buttonActiveDnsForm);
		Font statusTitleFont = new Font(timesNewRomanFontFamily, 16f, FontStyle.Bold, GraphicsUnit.Pixel);
		labelStatusTitle.BorderStyle = BorderStyle.None;
		labelStatusTitle.Text = "狀態 : ";
		labelStatusTitle.UseMnemonic = true;
		labelStatusTitle.TextAlign = ContentAlignment.TopRight;
		labelStatusTitle.Location = new Point(2, 244);
		labelStatusTitle.Size = new Size(60, 40);
		labelStatusTitle.Font = statusTitleFont;
		Font statusMessageFont = new Font(timesNewRomanFontFamily, 16f, FontStyle.Regular, GraphicsUnit.Pixel);
		labelStatusMessage.BorderStyle = BorderStyle.None;
		labelStatusMessage.Text = DISCONNECTED;
		labelStatusMessage.UseMnemonic = true;
		labelStatusMessage.TextAlign = ContentAlignment.TopLeft;
		labelStatusMessage.Location = new Point(64, 245);
		labelStatusMessage.Size = new Size(150, 20);
		labelStatusMessage.Font = statusMessageFont;
		labelStatusMessage.ForeColor = Color.Black;
		labelSoftwareVersion.BorderStyle = BorderStyle.None;
		labelSoftwareVersion.Text = "版本 : V" + string.Format("{0:F1}", currentVersion);
		labelSoftwareVersion.UseMnemonic = true;
		labelSoftwareVersion.TextAlign = ContentAlignment.TopRight;
		labelSoftwareVersion.Location = new Point(250, 245);
		labelSoftwareVersion.Size = new Size(80, 20);
		labelSoftwareVersion.Font = new Font(timesNewRomanFontFamily, 13f, FontStyle.Regular, GraphicsUnit.Pixel);
		base.ClientSize = new Size(335, 269);
		CenterToScreen();
		base.Controls.AddRange(new Control[8]
		{
			groupBoxVPNType,
			groupBoxServer,
			groupBoxUserInfo,
			groupBoxButton,
			groupBoxTool,
			labelStatusTitle,
			labelStatusMessage,
			labelSoftwareVersion
		});
		base.Name = "MainForm";
		base.Text = "Ixrovex連線版";
		base.FormBorderStyle = FormBorderStyle.FixedSingle;
		Load += MainForm_Load;
		base.MaximizeBox = false;
		applicationIcon = Icon.FromHandle(((Bitmap)resourceManager.GetObject("ixrovex")).GetHicon());
		base.Icon = applicationIcon;
	}

	private void buttonStop_Click(object A_0, EventArgs A_1)
	{
		closeVPN();
	}

	/// <summary>
	/// MouseDown fires before Click, so the label shows DISCONNECTING while closeVPN runs.
	/// </summary>
	private void buttonStop_MouseDown(object A_0, MouseEventArgs A_1)
	{
		labelStatusMessage.Text = DISCONNECTING;
		labelStatusMessage.ForeColor = Color.Blue;
	}

	private void buttonExit_Click(object A_0, EventArgs A_1)
	{
		closeVPN();
		Module1.exit(0);
	}

	private void buttonActiveDnsForm_Click(object A_0, EventArgs A_1)
	{
		DnsForm dnsForm = new DnsForm();
		dnsForm.ShowDialog(this);
	}

	private string[] getVpnTypeObjectArray()
	{
		return new string[3] { "SSTP", "L2TP", "PPTP" };
	}

	private unsafe void closeVPN()
	{
		if (Module1.hangUp(pb) == 0)
		{
			buttonStart.Enabled = true;
			labelStatusMessage.Text = CONNECTED;
			labelStatusMessage.ForeColor = Color.Green;
			return;
		}
		// A nonzero hangUp result puts the buttons back in the disconnected layout: Start enabled,
		// Stop disabled and grey.
		buttonStart.Enabled = true;
		buttonStart.ForeColor = Color.Black;
		buttonStop.Enabled = false;
		buttonStop.ForeColor = Color.Gray;
		buttonActiveDnsForm.Enabled = true;
		buttonActiveDnsForm.ForeColor = Color.Black;
		labelStatusMessage.Text = DISCONNECTED;
		labelStatusMessage.ForeColor = Color.Black;
	}

	/// <summary>
	/// The string is copied into ANSI memory, and the loop walks to the NUL to count bytes without
	/// the terminator. For example, "abc" gives 3 and "" gives 0. The block is freed only after
	/// assign has read it.
	/// </summary>
	private unsafe void MarshalString(string s, basic_string* os)
	{
		IntPtr intPtr = Marshal.StringToHGlobalAnsi(s);
		sbyte* ptr = (sbyte*)intPtr.ToPointer();
		sbyte* ptr2 = ptr;
		if (*ptr != 0)
		{
			do
			{
				ptr2++;
			}
			while (*ptr2 != 0);
		}
		uint num = (uint)(ptr2 - ptr);
		Module1.assign(os, ptr, num);
		Marshal.FreeHGlobal(intPtr);
	}

	/// <summary>
	/// size must be at least 1, because the final indexList[0] needs one entry left. For size 3, an
	/// index is drawn from 3 entries, then from 2, and the last one is appended, giving a
	/// permutation of 0..2.
	/// </summary>
	private unsafe ArrayList initRandomList(int size)
	{
		ArrayList indexList = new ArrayList();
		ArrayList randomList = new ArrayList();
		int num = 0;
		if (0 < size)
		{
			do
			{
				indexList.Add(num);
				num++;
			}
			while (num < size);
		}
		// Calls that get the same _time64 value produce the same order.
		Random random = new Random((int)Module1._time64(null));
		int remaining = size;
		if (size > 1)
		{
			do
			{
				int index = random.Next(0, remaining);
				randomList.Add(indexList[index]);
				indexList.RemoveAt(index);
				remaining--;
			}
			while (remaining > 1);
		}
		randomList.Add(indexList[0]);
		return randomList;
	}

	/// <summary>
	/// The check is repeated inside the lock, so two threads can't both build a new form; a
	/// disposed form is also replaced.
	/// </summary>
	internal static MainForm GetInstance
	{
		get
		{
			if (m_DefaultInstance == null || m_DefaultInstance.IsDisposed)
			{
				Monitor.Enter(typeof(MainForm));
				try
				{
					if (m_DefaultInstance == null || m_DefaultInstance.IsDisposed)
					{
						m_DefaultInstance = new MainForm();
					}
				}
				finally
				{
					Monitor.Exit(typeof(MainForm));
				}
			}
			return m_DefaultInstance;
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
	{
		// The finally still runs after the return, so base disposal happens even if
		// releaseConnection throws.
		if (A_0)
		{
			try
			{
				releaseConnection();
				return;
			}
			finally
			{
				base.Dispose(disposing: true);
			}
		}
		base.Dispose(disposing: false);
	}
}
