/*
 * Declares callback signatures and argument types for pass, sector, completion and error
 * notifications, plus enums naming the system areas a cleanup can target and a three-state run
 * status. The event argument classes carry no data, so a handler learns only that the event fired.
 */
using System;
using System.IO;
using System.Web;
using System.Net.Http;
using System.Windows.Forms;
using log4net.Core;
using log4net.Layout;
using log4net;
using log4net.Appender;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using System.Security.Cryptography;
using System.ServiceProcess;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System.Net.Http.Headers;
using System.Diagnostics.CodeAnalysis;


namespace Obrevik
{
	/// <summary>
	/// Takes a single string reply, unlike the other handlers, which each take an event-args
	/// object.
	/// </summary>
	public delegate void DelegateMessage(string Reply);
	public delegate void PassInfoEventHandler(PassInfoEventArgs e);
	public delegate void PrvInfoEventHandler(PrvInfoEventArgs e);
	public delegate void SectorInfoEventHandler(SectorInfoEventArgs e);
	public delegate void WipeDoneEventHandler(WipeDoneEventArgs e);
	public delegate void WipeErrorEventHandler(WipeErrorEventArgs e);
	public class PassInfoEventArgs : EventArgs { }
	public class SectorInfoEventArgs : EventArgs { }
	public class WipeDoneEventArgs : EventArgs { }
	public class WipeErrorEventArgs : EventArgs { }

	#region MiniSW
	public enum clearSystem {
		RecycleBin,				// Recycle Bin
		TemporaryFiles,			// Temporary Files
		Clipboard,				// Clipboard
		MemoryDumps,			// Memory Dumps
		LogFile,				// Log File
		WindowsErrorReporting,	// Windows Error Reporting
		Prefetch,				// Prefetch
		Recent,					// Recent
		Thumbnail,				// Thumbnail
		Edge,					// Microsoft Edge
		Explorer,				// Windows Explorer
		Chrome,					// Google Chrome
		Firefox,				// Mozilla Firefox
		End,
		Stop,
	}
	/// <summary>
	/// running is pinned to 0, so a zero-initialized field of this type starts as running.
	/// </summary>
	public enum prvStatus {         //private status
		running = 0,
		pendingStop,
		stop,
	}
	#endregion

}
