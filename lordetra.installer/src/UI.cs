/*
 * Routes message boxes and cross-thread calls through one place that honours silent mode. Alert
 * and Error show nothing when Silent is set, while the two questions throw
 * InstallSilentUIException because they need an answer. Invoke runs the action on PrimaryWindow's
 * thread, or directly on the caller's thread in silent mode.
 */
using lordetra.installer.Exceptions;

namespace lordetra.installer {
	static class UI {
		private static readonly string Title = "Пример Софт";
		public static bool Silent { get; set; } = false;

		public static Form? PrimaryWindow {
			get; private set;
		}

		public static void SetInvoker(Form form) {
			PrimaryWindow = form;
		}

		public static void Alert(string message, Form? parent = null) {
			if(!Silent) {
				MessageBox.Show(parent, message, Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		public static bool Question(string message, Form? parent = null) {
			if(Silent) {
				throw new InstallSilentUIException();
			}
			return MessageBox.Show(parent, message, Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public static bool QuestionImportant(string message, Form? parent = null) {
			if(Silent) {
				throw new InstallSilentUIException();
			}
			return MessageBox.Show(parent, message, Title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
		}

		public static void Error(string message, Form? parent = null) {
			if(!Silent) {
				MessageBox.Show(parent, message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		public static void Error(Exception ex, Form? parent = null) {
			if(!Silent) {
				Error(ex.Message, parent);
			}
		}

		/// <summary>
		/// Interactive mode needs SetInvoker to have been called first; Control.Invoke blocks until
		/// the action has run.
		/// </summary>
		public static void Invoke(Action action) {
			if(!Silent) {
				PrimaryWindow!.Invoke(action);
			} else {
				action.Invoke();
			}
		}
	}
}
