using System;
using System.Security.Cryptography;
using System.Threading;

namespace lordetra.transport.io
{
	/// <summary>
	/// Reads length-prefixed AES-CBC frames from a stream and passes each decrypted payload to
	/// Handler.
	/// </summary>
	public class ReceiveBuffer : IDisposable
	{
		/// <summary>
		/// Используемый провайдер шифрования
		/// </summary>
		private Aes _provider = Aes.Create();

		/// <summary>
		/// Делегат чтения из сокета
		/// </summary>
		/// <param name="buffer">Буфера</param>
		/// <param name="offset">Отступ</param>
		/// <param name="count">Размер</param>
		/// <returns>Количество прочитанных байтов</returns>
		public delegate int ReceiveDelegate(byte[] buffer, int offset, int count);

		/// <summary>
		/// Обработчик полностью полученного пакета
		/// </summary>
		/// <param name="buffer">Полученный буфер</param>
		/// <param name="offset">Отступ полезных данных в пакете</param>
		/// <param name="count">Длина данных полезной нагрузки</param>
		public delegate void PacketHandler(byte[] buffer, int offset, int count);

		/// <summary>
		/// Делегат чтения из сокета
		/// </summary>
		private ReceiveDelegate _reader = null;

		/// <summary>
		/// Изначальный размер буфера
		/// </summary>
		private int _originalsize;

		/// <summary>
		/// Текущий размер буфера
		/// </summary>
		private int _buffersize;

		/// <summary>
		/// Серверный буфер
		/// </summary>
		private byte[] _buffer;

		/// <summary>
		/// Дешифратор
		/// </summary>
		private ICryptoTransform _decryptor;

		/// <summary>
		/// Признак того, что получение остановлено
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Обработчик полностью полученного пакета
		/// </summary>
		public PacketHandler Handler;

		/// <summary>
		/// Конструктор, инициализирующий параметры
		/// </summary>
		/// <param name="size">Начальный размер буфера</param>
		/// <param name="reader">Делегат чтения из сокета</param>
		/// <param name="key">Ключ шифрования</param>
		/// <param name="iv">Вектор инициализации</param>
		public ReceiveBuffer(int size, ReceiveDelegate reader, byte[] key, byte[] iv)
		{
			// The buffer is never smaller than 1 MiB, whatever size was requested.
			var length = Math.Max(size, 1048576);
			_buffersize = length;
			_originalsize = length;
			_buffer = new byte[_buffersize];
			_reader = reader;

			_provider.KeySize = 128;
			_provider.Key = key;
			_provider.IV = iv;
			_provider.Mode = CipherMode.CBC;
			// Zero padding does not record the real length, so the count handed to Handler
			// includes the pad bytes.
			_provider.Padding = PaddingMode.Zeros;
			_decryptor = _provider.CreateDecryptor(key, iv);
		}

		/// <summary>
		/// Уничтожает объекты
		/// </summary>
		public void Dispose()
		{
			_disposed = true;
			_decryptor?.Dispose();
			_provider?.Dispose();
			_buffer = null;
		}

		/// <summary>
		/// The new transform takes effect from the next frame on. Frames already decrypted are not
		/// touched.
		/// </summary>
		public void SwitchKey(byte[] key, byte[] iv)
		{
			_provider.Key = key;
			_provider.IV = iv;
			_decryptor.Dispose();
			_decryptor = _provider.CreateDecryptor(key, iv);
		}

		/// <summary>
		/// Запускает процесс получения данных
		/// </summary>
		public void Start()
		{
			new Thread(ReaderLoop) { IsBackground = true, Name = "reader_loop" }.Start();
		}

		/// <summary>
		/// Метод цикла получения данных
		/// </summary>
		private void ReaderLoop()
		{
			int read = 0; //сколько прочитано в настоящий момент
			int packetsize = 0; //размер ожидаемого пакета
			int offset = 0; //смещение

			while (!_disposed)
			{
				// A reader that returns 0 ends the loop and disposes this object.
				var count = _reader(_buffer, read, _buffersize - read);
				if (count == 0) break;  //нет данных. Разрыв соединения

				read += count;

				//обработка прочитанных данных
				while (!_disposed)
				{
					if (packetsize == 0)    //если размер пакета не определен, мы ожидаем получения его размера
					{
						if (read - offset >= 4) //получили его
						{
							packetsize = BitConverter.ToInt32(_buffer, offset); //читаем размер
							// Calling the reader with null signals that the stream is unusable.
							// Parsing stops at that point.
							if (packetsize <= 0)
							{
								//размер меньше нуля
								_reader(null, 0, 0);
								break;
							}
							// Frames up to 50 MiB grow the buffer to fit. Larger frames end
							// parsing.
							if (packetsize > _buffersize)
							{
								//размер пакета превышает внутренний буфер
								if (packetsize <= 52428800 /* 50mb*/)
								{
									_buffersize = packetsize;
									Array.Resize(ref _buffer, _buffersize);
								}
								else
								{
									//размер пакета превышает 50 мб
									_reader(null, 0, 0);
									break;
								}
							}

							offset += 4;    //и перезаписываем позицию начала пакета
							// When the rest of the frame cannot fit after offset, unparsed bytes
							// move to the front, so offset 0 has packetsize bytes free.
							if (packetsize > (_buffersize - offset))
							{
								//если пакет не влезает в хвост буфера, копируем необработанный остаток в начало и
								//перезаписываем смещение
								var leftdata = read - offset;
								if (read - offset > 0)
									Buffer.BlockCopy(_buffer, offset, _buffer, 0, read - offset);
								offset = 0;
								read = leftdata;
							}
						}
						else //не получили по причине не дочитанного пакета
						{
							//в буфере отсутствует достаточное место для записи размера пакета
							//копируем необработанный остаток в начало
							if (_buffersize - offset < 4)
							{
								var remaining = read - offset;
								if (read - offset > 0)
								{
									Buffer.BlockCopy(_buffer, offset, _buffer, 0, remaining);
									offset = 0;
									read = remaining;
								}
								else
								{
									offset = 0;
									read = 0;
								}
							}
							break;
						}
					}

					//пакет полон
					if (packetsize != 0 && read - offset >= packetsize)
					{
						if (Handler != null)
						{
							// Decryption overwrites the ciphertext in place, and the CBC chain
							// carries over from frame to frame.
							int decryptcount = _decryptor.TransformBlock(_buffer, offset, packetsize, _buffer, offset);
							try
							{
								// If the handler throws, the stream is reported unusable, as
								// for a bad frame size, and parsing stops.
								Handler(_buffer, offset, decryptcount);
							}
							catch
							{
								_reader(null, 0, 0);
								break;
							}
						}

						// The buffer shrinks back once it is more than 10% over its original size.
						// Any bytes past that point are cut off.
						if (_buffersize > _originalsize * 1.1)
						{
							//если внутренний буфер стал чересчур большим, то уменьшаем
							_buffersize = _originalsize;
							Array.Resize(ref _buffer, _buffersize);
						}

						offset += packetsize;
						packetsize = 0;
					}
					else
						break;
				}
			}
			Dispose();
		}
	}
}
