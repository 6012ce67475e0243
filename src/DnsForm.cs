/*
 * Dialog that lets the user set DNS servers for one network adapter by running netsh. The
 * constructor lists every non-loopback interface by name and builds the controls. 確定 runs netsh
 * once to set the preferred address as a static DNS, and a second time to add the alternate
 * address if one was typed. The dialog closes with OK only when every netsh run exits with 0.
 * Otherwise it shows netsh's output and stays open, while 取消 closes it with Cancel.
 */
using System;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;

public class DnsForm : Form
{
	private ComboBox comboBoxAdapter;

	private TextBox textBoxPreferredDns;

	private TextBox textBoxAlternateDns;

	private Button buttonOk;

	private Button buttonCancel;

	public DnsForm()
	{
		FontFamily timesNewRomanFontFamily = new FontFamily("Times New Roman");
		Font font = new Font(timesNewRomanFontFamily, 13f, FontStyle.Regular, GraphicsUnit.Pixel);
		comboBoxAdapter = new ComboBox { Location = new Point(95, 12), Size = new Size(150, 23), DropDownStyle = ComboBoxStyle.DropDownList };
		foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			{
				// Items are the interface names, which buttonOk_Click passes to netsh unchanged as
				// name=.
				comboBoxAdapter.Items.Add(networkInterface.Name);
			}
		}
		// With no adapter found nothing is selected, so comboBoxAdapter.Text stays "" and 確定 would
		// send name="".
		if (comboBoxAdapter.Items.Count != 0)
		{
			comboBoxAdapter.SelectedIndex = 0;
		}
		textBoxPreferredDns = new TextBox { Location = new Point(95, 42), Size = new Size(150, 23) };
		textBoxAlternateDns = new TextBox { Location = new Point(95, 72), Size = new Size(150, 23) };
		buttonOk = new Button { Location = new Point(50, 105), Size = new Size(75, 30), Text = "確定" };
		buttonOk.Click += buttonOk_Click;
		// Setting DialogResult on the button closes the dialog as Cancel without any click
		// handler.
		buttonCancel = new Button { Location = new Point(135, 105), Size = new Size(75, 30), Text = "取消", DialogResult = DialogResult.Cancel };
		base.Controls.AddRange(new Control[8]
		{
			new Label { Location = new Point(5, 12), Size = new Size(88, 23), Text = "網路介面卡:", TextAlign = ContentAlignment.MiddleRight },
			new Label { Location = new Point(5, 42), Size = new Size(88, 23), Text = "慣用DNS:", TextAlign = ContentAlignment.MiddleRight },
			new Label { Location = new Point(5, 72), Size = new Size(88, 23), Text = "其他DNS:", TextAlign = ContentAlignment.MiddleRight },
			comboBoxAdapter,
			textBoxPreferredDns,
			textBoxAlternateDns,
			buttonOk,
			buttonCancel
		});
		base.Font = font;
		base.ForeColor = Color.Black;
		base.ClientSize = new Size(255, 145);
		base.Text = "更改DNS";
		base.FormBorderStyle = FormBorderStyle.FixedDialog;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.StartPosition = FormStartPosition.CenterParent;
		// Enter clicks 確定 and Esc clicks 取消.
		base.AcceptButton = buttonOk;
		base.CancelButton = buttonCancel;
	}

	private void buttonOk_Click(object A_0, EventArgs A_1)
	{
		// The adapter name is quoted so that a name with spaces stays one netsh argument; the
		// trailing space separates it from the next word.
		string name = "name=\"" + comboBoxAdapter.Text + "\" ";
		int exitCode = Module1.run("netsh", "interface ip set dns " + name + "static " + textBoxPreferredDns.Text, out string output);
		// The alternate address is added only after the preferred one was set successfully; an
		// empty alternate box leaves just the preferred server.
		if (exitCode == 0 && textBoxAlternateDns.Text.Length != 0)
		{
			exitCode = Module1.run("netsh", "interface ip add dns " + name + textBoxAlternateDns.Text + " index=2", out output);
		}
		if (exitCode == 0)
		{
			// Setting DialogResult closes the dialog with OK.
			base.DialogResult = DialogResult.OK;
			return;
		}
		// output holds the standard output of whichever netsh run came last, the failed one.
		MessageBox.Show(this, "更改DNS失敗:\n" + output, base.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
	}
}
