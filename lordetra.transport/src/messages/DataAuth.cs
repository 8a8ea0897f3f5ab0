using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using lordetra.transport.helpers;
using lordetra.transport.services;

namespace lordetra.transport.messages
{
	/// <summary>
	/// Идентификация клиента
	/// Примечание: используем собственный класс, чтобы иметь возможность сделать класс, не зависимый от сериализатора, для его полной поддержки
	/// </summary>
	public class DataAuth : DataPacket
	{
		/// <summary>
		/// Содержимое пакета аутентификации
		/// </summary>
		public class SwitchSettings
		{
			/// <summary>
			/// Идентификатор процесса
			/// </summary>
			public int pid { get; set; }
			/// <summary>
			/// Идентификатор сессии пользователя
			/// </summary>
			public int sessionid { get; set; }
			/// <summary>
			/// Является ли сборка динамической
			/// </summary>
			public bool dynamic { get; set; }
			/// <summary>
			/// Содержит ли домен парвоприменения "полное доверие"
			/// </summary>
			public bool trusted { get; set; }
			/// <summary>
			/// Является ли процесс интерактивным
			/// </summary>
			public bool gui { get; set; }
			/// <summary>
			/// Версия сборки
			/// </summary>
			public string version { get; set; }

			/// <summary>
			/// Авто-заполнение пакета
			/// </summary>
			internal void Fill()
			{
				// An entry assembly can be missing or unreadable in some hosts. The fields then
				// keep their defaults.
				try
				{
					var asm = Assembly.GetEntryAssembly();
					assembly = asm?.FullName ?? "";
					runtime = asm?.ImageRuntimeVersion ?? "";
					dynamic = asm?.IsDynamic ?? false;
					trusted = asm?.IsFullyTrusted ?? false;
				}
				catch (Exception)
				{
				}

				// Off Windows the managed Process API is used. On Windows the native calls fill
				// pid, path and session.
				if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					try
					{
						var process = Process.GetCurrentProcess();
						pid = process.Id;
						path = process?.MainModule?.FileName ?? "";
						sessionid = process.SessionId;
					}
					catch { }
				}
				else
				{
					var pid = WinAPI.GetCurrentProcessId();
					if (pid != IntPtr.Zero)
					{
						this.pid = pid.ToInt32();

						var str = new StringBuilder(2048);
						// The size passed in is one more than the StringBuilder capacity of 2048,
						// so it is 2049.
						uint size = (uint) (str.Capacity + 1);
						var handle = WinAPI.OpenProcess(WinAPI.PROCESS_QUERY_LIMITED_INFORMATION,
							false, pid);
						if (WinAPI.QueryFullProcessImageName(handle, 0, str, ref size))
							path = str.ToString();
						WinAPI.CloseHandle(handle);

						var sid = IntPtr.Zero;
						// This overwrites the session set from the process only when the call
						// succeeds. Otherwise sessionid stays 0.
						if (WinAPI.ProcessIdToSessionId(pid, out sid))
							sessionid = sid.ToInt32();
					}
				}

				// When there is no managed entry assembly, the process is treated as native and
				// named by its executable file.
				if (string.IsNullOrEmpty(assembly))
				{
					runtime = "native";
					// If path is still empty, this yields an empty name.
					assembly = Path.GetFileNameWithoutExtension(path).ToLower();
				}

				username = Environment.UserName.ToLower();
				domain = Environment.UserDomainName.ToLower();
				machine = Environment.MachineName.ToLower();
				gui = Environment.UserInteractive;

				// This is the version of this library's assembly, not of the host application.
				version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}

			public byte[] key { get; set; } = new byte[16];
			public byte[] iv { get; set; } = new byte[16];
			public string point { get; set; } = "";
			public Guid clientid { get; set; } = Guid.Empty;
			public string assembly { get; set; } = "";
			public string path { get; set; } = "";
			public string runtime { get; set; } = "";
			public string username { get; set; } = "";
			public string domain { get; set; } = "";
			public string machine { get; set; } = "";
		}


		/// <summary>
		/// Содержимое пакета
		/// </summary>
		public SwitchSettings Settings { get; private set; }


		/// <summary>
		/// Создает заголовок пакета аутентификации
		/// </summary>
		/// <param name="key">Клиентский ключ</param>
		/// <param name="iv">Клиетский IV</param>
		/// <param name="clientid">Идентификатор клиента</param>
		public static DataAuth Create(byte[] key, byte[] iv, string connectionpoint, Guid clientid)
		{
			var data = new DataAuth();
			data.Header = new PacketHeader { Type = PacketHeader.PacketTypes.ptauth };
			data.Settings = new SwitchSettings();
			data.Settings.key = key;
			data.Settings.iv = iv;
			data.Settings.point = connectionpoint;
			data.Settings.clientid = clientid;
			data.Settings.Fill();
			return data;
		}

		/// <summary>
		/// Распаковывает пакет аутентификации
		/// </summary>
		/// <param name="data">Данные пакета</param>
		/// <param name="offset">Отступ размера пакета</param>
		/// <param name="size">Размер пакета</param>
		public static DataAuth Decode(byte[] data, int offset, int size)
		{
			// A null settings object from the JSON gives a DataAuth whose Settings is null. Header
			// is not set here.
			var settings = JsonConvert.DeserializeObject<SwitchSettings>(Encoding.UTF8.GetString(data, offset, size));
			return new DataAuth { Settings = settings };
		}

		/// <summary>
		/// Строит пакет на основе содержимого
		/// </summary>
		public override byte[] GetData()
		{
			var json = JsonConvert.SerializeObject(Settings);
			return Encoding.UTF8.GetBytes(json);
		}
	}

	/// <summary>
	/// Принят клиент
	/// </summary>
	public class DataAuthAccept : DataPacket
	{
		/// <summary>
		/// Создает буффер для нового пакета
		/// </summary>
		public DataAuthAccept(DataAuth auth)
		{
			Header = new PacketHeader();
			// The reply carries the request's index as its answer ID, so the caller can match it
			// to the auth request.
			Header.AnswerID = auth.Header.Index;
			Header.PointID = auth.Header.PointID;
			Header.Type = PacketHeader.PacketTypes.ptauthaccept;
		}

		/// <summary>
		/// Создает буффер для распакованного пакета
		/// </summary>
		/// <param name="data">Данные</param>
		public DataAuthAccept(byte[] data)
		{

		}

		/// <summary>
		/// Создает буффер для распакованного пакета
		/// </summary>
		/// <param name="data">Данные</param>
		/// <param name="offset">Отступ</param>
		/// <param name="size">Размер данных (без учета заголовка пакета)</param>
		public DataAuthAccept(byte[] data, int offset, int size) : this(data)
		{

		}

		/// <summary>
		/// Строит данные пакета
		/// </summary>
		public override byte[] GetData()
		{
			// A one-byte body, always zero.
			return new byte[1];
		}
	}
}
