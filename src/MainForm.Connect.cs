/*
 * Main window logic for connecting. The constructor sets the status texts and saved-setting key
 * names. It then allocates the unmanaged PhoneBook and ConfigFile structs, zeroes them, and copies
 * the user info file name into the ConfigFile. Load restores the last saved choices when a user
 * name was saved. Start saves the choices, or blanks them, before dialing through Module1.dial
 * with the same VPN type index and server number. On success it switches the buttons to the
 * connected state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using std;

public partial class MainForm : Form
{
	public unsafe MainForm()
	{
		CONNECTED = "已連線";
		DISCONNECTED = "未連線";
		CONNECTING = "連線中...";
		DISCONNECTING = "斷線中...";
		FAILED_CONNECTED = "連線失敗";
		currentVersion = 1.0;
		userInfoFileName = "UserInfo.ini";
		USERNAME = "USERNAME";
		PASSWORD = "PASSWORD";
		timesNewRomanFontFamily = new FontFamily("Times New Roman");
		// AllocHGlobal returns uninitialised memory, so each struct is zeroed next; a zeroed
		// basic_string has a null _Ptr, which assign treats as nothing to free and c_str reads as
		// "".
		pb = (PhoneBook*)Marshal.AllocHGlobal(sizeof(PhoneBook)).ToPointer();
		*pb = default(PhoneBook);
		configFile = (ConfigFile*)Marshal.AllocHGlobal(sizeof(ConfigFile)).ToPointer();
		*configFile = default(ConfigFile);
		// fileName has to hold the file name before any getConfigValue or setConfigValue call,
		// including the ones Load makes.
		MarshalString(userInfoFileName, &configFile->fileName);
		InitializeComponent();
	}

	[STAThread]
	private static void Main()
	{
		Application.Run(GetInstance);
	}

	private unsafe ArrayList getRandomServerData()
	{
		ArrayList arrayList = new ArrayList();
		// Each item keeps the index from initRandomList next to the name read at that index, so
		// the server's line number survives whatever order the items come in.
		foreach (int index in initRandomList(serverSize))
		{
			basic_string name = default(basic_string);
			arrayList.Add(new ServerData(Module1.c_str(Module1.getServerName(pb, &name, index)), index));
		}
		return arrayList;
	}

	private unsafe string getConfigValue(string key)
	{
		basic_string keyString = default(basic_string);
		basic_string valueString = default(basic_string);
		MarshalString(key, &keyString);
		// getValue writes into valueString and yields "" when the key or the file is absent.
		return Module1.c_str(Module1.getValue(configFile, &valueString, &keyString));
	}

	private unsafe void setConfigValue(string key, string value)
	{
		basic_string keyString = default(basic_string);
		basic_string valueString = default(basic_string);
		MarshalString(key, &keyString);
		MarshalString(value, &valueString);
		Module1.setValue(configFile, &keyString, &valueString);
	}

	private void MainForm_Load(object A_0, EventArgs A_1)
	{
		string userName = getConfigValue(USERNAME);
		// Start writes all four keys as "" when saving is unticked, so an empty user name means
		// nothing was saved and nothing else is read.
		if (userName.Length != 0)
		{
			textBoxUserName.Text = userName;
			string password = getConfigValue(PASSWORD);
			try
			{
				// Saved passwords are base64 of DPAPI-protected UTF-8 bytes; they are decoded in
				// the reverse order of buttonStart_Click.
				password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.CurrentUser));
			}
			catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
			{
				// kept in plain text before it was protected, or protected for another Windows user: used as it is
			}
			textBoxUserPassword.Text = password;
			// VPNTYPE is an index into radioButtonVPNType; SERVER is matched through SelectedValue
			// against a server's line number, not its position in the list.
			radioButtonVPNType[int.Parse(getConfigValue("VPNTYPE"))].Checked = true;
			comboBoxServer.SelectedValue = int.Parse(getConfigValue("SERVER"));
			checkBoxDefaultSaveData.Checked = true;
		}
	}

	private unsafe void buttonStart_Click(object A_0, EventArgs A_1)
	{
		labelStatusMessage.Text = CONNECTING;
		labelStatusMessage.ForeColor = Color.Blue;
		// This index is both saved as VPNTYPE and passed to dial, which picks the VpnStrategy with
		// it.
		int vpnType = Array.FindIndex(radioButtonVPNType, radioButton => radioButton.Checked);
		int server = (int)comboBoxServer.SelectedValue;
		bool save = checkBoxDefaultSaveData.Checked;
		// Saving happens before dialing, so the choices are kept or cleared even when the dial
		// fails.
		setConfigValue(USERNAME, save ? textBoxUserName.Text : "");
		setConfigValue(PASSWORD, save ? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(textBoxUserPassword.Text), null, DataProtectionScope.CurrentUser)) : "");
		setConfigValue("VPNTYPE", save ? vpnType.ToString() : "");
		setConfigValue("SERVER", save ? server.ToString() : "");
		basic_string userName = default(basic_string);
		basic_string password = default(basic_string);
		MarshalString(textBoxUserName.Text, &userName);
		MarshalString(textBoxUserPassword.Text, &password);
		// dial yields 1 only when rasdial exits with 0; on 0 the buttons stay as they are, so
		// Start can be clicked again.
		if (Module1.dial(pb, vpnType, server, &userName, &password) == 0)
		{
			labelStatusMessage.Text = FAILED_CONNECTED;
			labelStatusMessage.ForeColor = Color.Red;
			return;
		}
		buttonStart.Enabled = false;
		buttonStart.ForeColor = Color.Gray;
		buttonStop.Enabled = true;
		buttonStop.ForeColor = Color.Black;
		// The DNS dialog is unavailable while connected.
		buttonActiveDnsForm.Enabled = false;
		buttonActiveDnsForm.ForeColor = Color.Gray;
		labelStatusMessage.Text = CONNECTED;
		labelStatusMessage.ForeColor = Color.Green;
	}
}

// An item of comboBoxServer: the server's name and its line in the server list.
public class ServerData
{
	public string pServerName { get; }

	/// <summary>
	/// The index into the non-blank lines of the server list that getServerName and dial use.
	/// </summary>
	public int pServerRealNumber { get; }

	public ServerData(string name, int realNumber)
	{
		pServerName = name;
		pServerRealNumber = realNumber;
	}
}
