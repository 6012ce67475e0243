/*
 * xUnit tests that drive MainForm through its private fields by reflection. PATH is extended so
 * that rasdial and netsh are found in the stubs folder first. The tests check the files written
 * beside the program: Ixrovex.pbk, UserInfo.ini, rasdial.state and netsh.dns. Each test starts
 * from deleted user info and state files and a freshly shown form, which Dispose closes. changeDns
 * drives the DNS dialog from Application.Idle, because clicking its button does not return while
 * the dialog is open.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The tests share the files beside the program (UserInfo.ini, Ixrovex.pbk, the stand-ins' state).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainFormTests : IDisposable
{
	private readonly MainForm form;

	static MainFormTests()
	{
		// The stubs folder sits four levels above the test output folder.
		string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
		// Prepended so that Process.Start, with UseShellExecute off, finds these programs before
		// the system's own.
		Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
	}

	public MainFormTests()
	{
		// File.Delete does nothing when the file is absent, so each test begins with no saved user
		// info, no connection record and no DNS record.
		File.Delete(beside("UserInfo.ini"));
		File.Delete(beside("rasdial.state"));
		File.Delete(beside("netsh.dns"));
		form = newMainForm();
	}

	public void Dispose()
	{
		form.Dispose();
	}

	private static string beside(string fileName)
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
	}

	private static T field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
	}

	private static MainForm newMainForm()
	{
		MainForm mainForm = new MainForm();
		// Show raises Load, so saved choices are restored just as in the running program.
		mainForm.Show();
		return mainForm;
	}

	private static string[] serverLines()
	{
		// Same non-blank filter as serverList, so a pServerRealNumber indexes this array.
		return File.ReadAllLines(beside("ServerList.txt")).Where(line => line.Trim().Length != 0).ToArray();
	}

	private string status()
	{
		return field<Label>(form, "labelStatusMessage").Text;
	}

	private ServerData connect(int vpnType, int serverPosition, string userName, string password, bool save)
	{
		field<RadioButton[]>(form, "radioButtonVPNType")[vpnType].Checked = true;
		ComboBox comboBoxServer = field<ComboBox>(form, "comboBoxServer");
		// serverPosition is the position in the list, which can differ from the server's line
		// number; the returned item gives the line number for the checks.
		comboBoxServer.SelectedIndex = serverPosition;
		field<TextBox>(form, "textBoxUserName").Text = userName;
		field<TextBox>(form, "textBoxUserPassword").Text = password;
		field<CheckBox>(form, "checkBoxDefaultSaveData").Checked = save;
		field<Button>(form, "buttonStart").PerformClick();
		return (ServerData)comboBoxServer.SelectedItem;
	}

	[Fact]
	public void StartListsEveryServerOnceAndIsDisconnected()
	{
		// Both sides are sorted because the list order comes from initRandomList.
		var names = field<ComboBox>(form, "comboBoxServer").Items.Cast<ServerData>().Select(item => item.pServerName).OrderBy(name => name);
		Assert.Equal(serverLines().Select(line => line.Split(',')[0]).OrderBy(name => name), names);
		Assert.Equal(new[] { "SSTP", "L2TP", "PPTP" }, field<RadioButton[]>(form, "radioButtonVPNType").Select(radioButton => radioButton.Text));
		Assert.Equal(field<string>(form, "DISCONNECTED"), status());
	}

	[Fact]
	public void ConnectDialsTheChosenServerWithTheChosenType()
	{
		// The quote in the password tests rasdial argument quoting; type 1 maps to
		// vpnStrategies[1], "3".
		ServerData server = connect(1, 2, "alice", "se\"cret", false);
		Assert.Equal(field<string>(form, "CONNECTED"), status());
		Assert.True(field<Button>(form, "buttonStop").Enabled);
		Assert.False(field<Button>(form, "buttonStart").Enabled);
		string pbk = File.ReadAllText(beside("Ixrovex.pbk"));
		Assert.Contains("PhoneNumber=" + serverLines()[server.pServerRealNumber].Split(',')[1] + "\r\n", pbk);
		Assert.Contains("VpnStrategy=3\r\n", pbk);
		// rasdial.state serves as the record of a live connection: present after a dial, gone
		// after a hang-up or a failed dial.
		Assert.Contains("user=alice", File.ReadAllText(beside("rasdial.state")));
	}

	[Fact]
	public void ConnectWithoutPasswordFails()
	{
		connect(0, 0, "alice", "", false);
		Assert.Equal(field<string>(form, "FAILED_CONNECTED"), status());
		Assert.True(field<Button>(form, "buttonStart").Enabled);
		Assert.False(File.Exists(beside("rasdial.state")));
	}

	[Fact]
	public void DisconnectHangsUp()
	{
		connect(0, 0, "alice", "secret", false);
		field<Button>(form, "buttonStop").PerformClick();
		Assert.Equal(field<string>(form, "DISCONNECTED"), status());
		Assert.True(field<Button>(form, "buttonStart").Enabled);
		Assert.False(File.Exists(beside("rasdial.state")));
	}

	[Fact]
	public void TickedChoicesAreRestoredAndUntickedOnesForgotten()
	{
		ServerData server = connect(2, 1, "bob", "pa ss", true);
		// The first form is disposed so the next one learns the choices only from UserInfo.ini.
		form.Dispose();
		// The password must be stored protected, never as typed.
		Assert.DoesNotContain("pa ss", File.ReadAllText(beside("UserInfo.ini")));
		using (MainForm restored = newMainForm())
		{
			Assert.Equal("bob", field<TextBox>(restored, "textBoxUserName").Text);
			Assert.Equal("pa ss", field<TextBox>(restored, "textBoxUserPassword").Text);
			Assert.True(field<RadioButton[]>(restored, "radioButtonVPNType")[2].Checked);
			Assert.Equal(server.pServerRealNumber, field<ComboBox>(restored, "comboBoxServer").SelectedValue);
			Assert.True(field<CheckBox>(restored, "checkBoxDefaultSaveData").Checked);
		}
		using (MainForm forgetting = newMainForm())
		{
			field<CheckBox>(forgetting, "checkBoxDefaultSaveData").Checked = false;
			// Starting with saving unticked blanks all four saved keys.
			field<Button>(forgetting, "buttonStart").PerformClick();
		}
		using (MainForm empty = newMainForm())
		{
			Assert.Equal("", field<TextBox>(empty, "textBoxUserName").Text);
			Assert.Equal("", field<TextBox>(empty, "textBoxUserPassword").Text);
			Assert.False(field<CheckBox>(empty, "checkBoxDefaultSaveData").Checked);
		}
		// A file written in plain text must still restore the password through the fallback in
		// Load.
		File.WriteAllText(beside("UserInfo.ini"), "USERNAME=bob\r\nPASSWORD=pa ss\r\nVPNTYPE=0\r\nSERVER=0\r\n");
		using (MainForm keptInPlainText = newMainForm())
		{
			Assert.Equal("pa ss", field<TextBox>(keptInPlainText, "textBoxUserPassword").Text);
		}
	}

	// Opens 更改DNS from the main window, types the addresses and clicks 確定; a failure message is closed, then 取消.
	private DialogResult changeDns(string preferred, string alternate, out string adapter, out bool failureShown)
	{
		DialogResult result = DialogResult.None;
		string name = null;
		bool messageShown = false;
		EventHandler idle = (sender, e) =>
		{
			// Copied with ToArray because closing a form changes OpenForms during the loop.
			foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
			{
				DnsForm dnsForm = open as DnsForm;
				// name doubles as a done flag, because Idle fires repeatedly but the dialog must
				// be filled and submitted only once.
				if (dnsForm != null && name == null)
				{
					name = field<ComboBox>(dnsForm, "comboBoxAdapter").Text;
					field<TextBox>(dnsForm, "textBoxPreferredDns").Text = preferred;
					field<TextBox>(dnsForm, "textBoxAlternateDns").Text = alternate;
					field<Button>(dnsForm, "buttonOk").PerformClick();
					result = dnsForm.DialogResult;
					if (result != DialogResult.OK)
					{
						// On failure the dialog stays open after 確定, so 取消 closes it and lets the
						// click return.
						field<Button>(dnsForm, "buttonCancel").PerformClick();
					}
				}
				else if (dnsForm == null && !(open is MainForm))
				{
					messageShown = true;
					open.Close();
				}
			}
		};
		Application.Idle += idle;
		try
		{
			field<Button>(form, "buttonActiveDnsForm").PerformClick();
		}
		finally
		{
			// Removed even when the click throws, so later tests get no stray Idle handler.
			Application.Idle -= idle;
		}
		adapter = name;
		failureShown = messageShown;
		return result;
	}

	[Fact]
	public void ChangeDnsSetsBothServersOfTheAdapter()
	{
		Assert.Equal(DialogResult.OK, changeDns("1.1.1.1", "8.8.4.4", out string adapter, out bool failureShown));
		Assert.False(failureShown);
		// netsh.dns is expected to hold one adapter-tab-address line for each address, in the
		// order set.
		Assert.Equal(new[] { adapter + "\t1.1.1.1", adapter + "\t8.8.4.4" }, File.ReadAllLines(beside("netsh.dns")));
	}

	[Fact]
	public void ChangeDnsWithMalformedAddressStaysOpenAndSaysSo()
	{
		// A malformed address must make netsh fail, keep the result from being OK, and show the
		// message.
		Assert.NotEqual(DialogResult.OK, changeDns("300.1.1", "", out string _, out bool failureShown));
		Assert.True(failureShown);
	}
}
