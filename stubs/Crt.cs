// Stand-in for the C runtime and the C++ standard library that the native half links:
// std::string as std.basic_string with its assign, exit and _time64.
using System;
using System.Runtime.InteropServices;

namespace std
{
	internal struct basic_string
	{
		internal unsafe sbyte* _Ptr;

		internal uint _Mysize;
	}
}

internal static partial class Module1
{
	// std::string::assign(const char*, size_t): copies the bytes, the caller keeps its own buffer
	internal unsafe static std.basic_string* assign(std.basic_string* _this, sbyte* ptr, uint count)
	{
		sbyte* copy = (sbyte*)Marshal.AllocHGlobal((int)count + 1).ToPointer();
		Buffer.MemoryCopy(ptr, copy, count, count);
		copy[count] = 0;
		if (_this->_Ptr != null)
		{
			Marshal.FreeHGlobal(new IntPtr(_this->_Ptr));
		}
		_this->_Ptr = copy;
		_this->_Mysize = count;
		return _this;
	}

	// std::string::c_str(), read back as a managed string (the reverse of MarshalString)
	internal unsafe static string c_str(std.basic_string* _this)
	{
		return (_this->_Ptr == null) ? "" : Marshal.PtrToStringAnsi(new IntPtr(_this->_Ptr), (int)_this->_Mysize);
	}

	// exit(int)
	internal static void exit(int code)
	{
		Environment.Exit(code);
	}

	// _time64(__time64_t*): seconds since 1970
	internal unsafe static long _time64(long* timer)
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (timer != null)
		{
			*timer = now;
		}
		return now;
	}
}
