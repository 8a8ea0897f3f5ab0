/*
 * Exception types the installer raises for failing steps. Each builds its message from fixed
 * Russian text plus the given name, version or file, and none adds state beyond Exception's
 * message and inner exception.
 */
namespace lordetra.installer.Exceptions {
	class InstallDownloadException: Exception {
		public InstallDownloadException(string message, Exception inner) : base(message, inner) {
		}

		/// <summary>
		/// Prefixes the cause's message, so an inner "timeout" becomes "Ошибка загрузки: timeout".
		/// </summary>
		public InstallDownloadException(Exception inner) : base("Ошибка загрузки: " + inner.Message, inner) {
		}
	}

	class InstallBootstrapException: Exception {
		/// <summary>
		/// The parameterless form is for the case where no deploy server answered.
		/// </summary>
		public InstallBootstrapException() : base("Не найден ни один сервер развертывания. Укажите источник установки.") {
		}

		/// <summary>
		/// inner is nullable, so callers can pass a message with or without a cause.
		/// </summary>
		public InstallBootstrapException(string message, Exception? inner) : base(message, inner) {
		}

		public InstallBootstrapException(string message) : base(message) {
		}
	}

	class InstallSilentUIException: Exception {
		public InstallSilentUIException() : base("Запрос к пользователю невозможен в тихом режиме установки") {
		}
	}

	class InstallNetCoreException: Exception {
		public InstallNetCoreException(string version) : base("Ошибка установки пакета .NET " + version) {
		}
	}

	class InstallCPPException: Exception {
		public InstallCPPException(string title) : base("Ошибка установки " + title) {
		}
	}

	class InstallNetframeworkException: Exception {
		public InstallNetframeworkException(string version) : base("Ошибка установки .NET Framework " + version) {
		}
	}

	class InstallServiceException: Exception {
		public InstallServiceException(string name, string message) : base("Служба " + name + ": " + message) {
		}
	}

	class InstallShortcutException: Exception {
		public InstallShortcutException(string file) : base("Не удалось создать ярлык для " + file) {
		}
	}

	class InstallUninstallException: Exception {
		public InstallUninstallException() : base("Не удалось зарегистрировать приложение в системе") {
		}
	}
}
