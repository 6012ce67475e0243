using System;
using System.Collections.Generic;
using System.IO;
using std;

// The native user info file: "key=value" lines in the file named by fileName, beside the program.
internal struct ConfigFile
{
	internal basic_string fileName;
}

internal static partial class Module1
{
	// ConfigFile::getValue(std::string): empty when the key or the file is absent
	internal unsafe static basic_string* getValue(ConfigFile* _this, basic_string* result, basic_string* key)
	{
		string path = besideProgram(c_str(&_this->fileName));
		// The "=" keeps a key from matching a longer key that starts with it: "USER" does not find
		// "USERNAME=bob". The comparison is case-sensitive.
		string prefix = c_str(key) + "=";
		// Only the first matching line is read. A missing file and a missing key both give "".
		string line = File.Exists(path) ? Array.Find(File.ReadAllLines(path), l => l.StartsWith(prefix, StringComparison.Ordinal)) : null;
		return assign(result, (line == null) ? "" : line.Substring(prefix.Length));
	}

	// ConfigFile::setValue(std::string, std::string): keeps the other lines
	internal unsafe static void setValue(ConfigFile* _this, basic_string* key, basic_string* value)
	{
		string path = besideProgram(c_str(&_this->fileName));
		string prefix = c_str(key) + "=";
		List<string> lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
		// Every earlier line of the key is removed, so duplicates collapse into one line, which is
		// added at the end.
		lines.RemoveAll(l => l.StartsWith(prefix, StringComparison.Ordinal));
		// An empty value still writes "KEY=", which getValue reads back as "", the same as an
		// absent key.
		lines.Add(prefix + c_str(value));
		File.WriteAllLines(path, lines);
	}
}
