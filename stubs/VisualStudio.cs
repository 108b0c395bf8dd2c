// Stand-ins for the host extension's start-up, logging and Visual Studio command events (the host is not
// served by any registry).
using System;

namespace DevExpress.CodeRush.Platform {
	public interface IStartable {
		void Start();
		void Stop();
		int Order { get; }
	}
}
namespace DevExpress.CodeRush.Platform.Diagnostics {
	public static class Log {
		public static void SendException(Exception exception) {
			Console.Error.WriteLine(exception);
		}
	}
}
namespace DevExpress.CodeRush.VisualStudio {
	public sealed class CommandExecutingEventArgs : EventArgs {
		public CommandExecutingEventArgs(Guid commandGroup, int commandID) {
			CommandGroup = commandGroup;
			CommandID = commandID;
		}
		public Guid CommandGroup { get; }
		public int CommandID { get; }
		public bool CancelDefault { get; set; }
		public bool CancelEvent { get; set; }
	}
	public interface IVSEvents {
		event EventHandler<CommandExecutingEventArgs> CommandExecuting;
	}
}
namespace DevExpress.CodeRush.VisualStudio.Commands {
	public static class VisualStudioCommands {
		public static readonly Guid CMDSETID_StandardCommandSet97 = new Guid("5EFC7975-14BC-11CF-9B2B-00AA00573819");
	}
}
