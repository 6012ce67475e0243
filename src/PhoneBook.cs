using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using std;

// The native phone book: the server list beside the program ("name,host" a line) and the RAS connection dialled from it.
internal struct PhoneBook
{
	internal int connected;
}

internal static partial class Module1
{
	// RAS VpnStrategy of SSTP, L2TP and PPTP, in the order of getVpnTypeObjectArray
	private static readonly string[] vpnStrategies = new string[3] { "5", "3", "1" };

	internal static string besideProgram(string fileName)
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
	}

	private static string[] serverList()
	{
		// Blank lines are skipped, so an index counts only non-blank lines: from "A,h1", "",
		// "B,h2", B is 1. The file is read again on every call.
		return Array.FindAll(File.ReadAllLines(besideProgram("ServerList.txt")), line => line.Trim().Length != 0);
	}

	// std::string::assign of a managed string, as MarshalString does
	internal unsafe static basic_string* assign(basic_string* s, string value)
	{
		IntPtr intPtr = Marshal.StringToHGlobalAnsi(value);
		sbyte* ptr = (sbyte*)intPtr.ToPointer();
		uint num = 0;
		// Counts the bytes up to the terminating zero, so a NUL inside value cuts the string
		// there.
		while (ptr[num] != 0)
		{
			num++;
		}
		assign(s, ptr, num);
		Marshal.FreeHGlobal(intPtr);
		return s;
	}

	// system(): runs a Windows program in the program's folder and waits for it
	internal static int run(string fileName, string arguments, out string output)
	{
		ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
		using (Process process = Process.Start(startInfo))
		{
			// Standard output is read to the end before waiting. Waiting first could block for
			// good once the pipe buffer fills.
			output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return process.ExitCode;
		}
	}

	// one argument of a Windows command line, quoted so that it is read back as it is
	private static string quote(string argument)
	{
		// Backslashes before a quote are doubled and the quote is escaped, and trailing
		// backslashes are doubled so that the closing quote stays a quote: se"cret becomes
		// "se\"cret", and a\ becomes "a\\".
		return "\"" + Regex.Replace(Regex.Replace(argument, "(\\\\*)\"", "$1$1\\\""), "\\\\+$", "$0$0") + "\"";
	}

	// PhoneBook::getServerCount()
	internal unsafe static int getServerCount(PhoneBook* _this)
	{
		return serverList().Length;
	}

	// PhoneBook::getServerName(int)
	internal unsafe static basic_string* getServerName(PhoneBook* _this, basic_string* result, int index)
	{
		// A line without a comma gives the whole trimmed line as the name.
		return assign(result, serverList()[index].Split(',')[0].Trim());
	}

	// PhoneBook::dial(int, int, std::string, std::string): writes Ixrovex.pbk and runs rasdial
	internal unsafe static int dial(PhoneBook* _this, int vpnType, int server, basic_string* userName, basic_string* password)
	{
		string pbk = besideProgram("Ixrovex.pbk");
		// Each line needs a comma, or [1] throws. The phone book is rewritten on every dial.
		File.WriteAllText(pbk, "[Ixrovex]\r\nMEDIA=rastapi\r\nType=2\r\nPhoneNumber=" + serverList()[server].Split(',')[1].Trim() + "\r\nVpnStrategy=" + vpnStrategies[vpnType] + "\r\n");
		// rasdial exiting with 0 counts as connected. hangUp reads that state back.
		_this->connected = ((run("rasdial", "Ixrovex " + quote(c_str(userName)) + " " + quote(c_str(password)) + " /PHONEBOOK:\"" + pbk + "\"", out string _) == 0) ? 1 : 0);
		return _this->connected;
	}

	// PhoneBook::hangUp(): nonzero when nothing stays connected
	internal unsafe static int hangUp(PhoneBook* _this)
	{
		// When nothing is connected, there is nothing to hang up, and 1 is returned.
		if (_this->connected != 0)
		{
			if (run("rasdial", "Ixrovex /DISCONNECT", out string _) != 0)
			{
				// A failed disconnect leaves connected set, so a later hangUp tries again.
				return 0;
			}
			_this->connected = 0;
		}
		return 1;
	}
}
