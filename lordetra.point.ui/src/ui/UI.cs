/*
 * Shows message boxes owned by PrimaryWindow under a fixed caption, and runs actions on that
 * window's thread.
 */
using System;
using System.Windows.Forms;

namespace lordetra.ui
{
	/// <summary>
	/// Окна сообщений и вызовы в потоке главного окна
	/// </summary>
	public static class UI
	{
		private static readonly string Title = "Пример Софт";

		public static Form PrimaryWindow { get; set; }

		/// <summary>
		/// Выполняет действие в потоке главного окна
		/// </summary>
		public static void Invoke(Action action)
		{
			// With no window, or when already on its thread, the action runs inline; otherwise
			// Invoke blocks until the UI thread has run it.
			if (PrimaryWindow != null && PrimaryWindow.InvokeRequired)
				PrimaryWindow.Invoke(action);
			else
				action.Invoke();
		}

		public static void Error(string message)
		{
			MessageBox.Show(PrimaryWindow, message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static bool Question(string message)
		{
			return MessageBox.Show(PrimaryWindow, message, Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// Same as Question but with a warning icon.
		/// </summary>
		public static bool QuestionImportant(string message)
		{
			return MessageBox.Show(PrimaryWindow, message, Title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
		}
	}
}
