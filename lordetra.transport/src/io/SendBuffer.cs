using System;
using System.Security.Cryptography;

namespace lordetra.transport.io
{
	/// <summary>
	/// Буффер исходящих данных
	/// </summary>
	public class SendBuffer : IDisposable
	{
		/// <summary>
		/// Используемый провайдер шифрования
		/// </summary>
		private Aes _provider = Aes.Create();

		/// <summary>
		/// Делегат проталкивания данных
		/// </summary>
		/// <param name="buffer">Буфер</param>
		/// <param name="offset">Отступ</param>
		/// <param name="count">Размер</param>
		public delegate void FlushFunction(byte[] buffer, int offset, int count);

		/// <summary>
		/// Синхронизация
		/// </summary>
		private object _lock = new object();

		/// <summary>
		/// Глобальный размер буффера
		/// </summary>
		private int _buffersize = 8192;

		/// <summary>
		/// Делегат проталкивания данных
		/// </summary>
		private FlushFunction _flusher;

		/// <summary>
		/// Буфер
		/// </summary>
		private byte[] _buffer;

		/// <summary>
		/// Текущая позиция заполнения буфера
		/// </summary>
		private int _offset;

		/// <summary>
		/// Шифратор
		/// </summary>
		private ICryptoTransform _encryptor;

		/// <summary>
		/// Признак того, что был прочитан размер перед вызовом Begin
		/// </summary>
		private bool _flushedsize;

		/// <summary>
		/// Конструктор, инициализирующий параметры
		/// </summary>
		/// <param name="size">Начальный размер буфера</param>
		/// <param name="flusher">Делегат проталкивания данных</param>
		/// <param name="key">Ключ шифрования</param>
		/// <param name="iv">Вектор инициализации</param>
		public SendBuffer(int size, FlushFunction flusher, byte[] key, byte[] iv)
		{
			_flusher = flusher;

			_buffersize = size;
			_buffer = new byte[_buffersize];


			_provider.KeySize = 128;
			_provider.Key = key;
			_provider.IV = iv;
			_provider.Mode = CipherMode.CBC;
			_provider.Padding = PaddingMode.Zeros;
			_encryptor = _provider.CreateEncryptor(key, iv);
		}

		/// <summary>
		/// Уничтожает буфер (и все дочерние объекты)
		/// </summary>
		public void Dispose()
		{
			_encryptor.Dispose();
			_provider.Dispose();
			_buffer = null;
		}

		public void SwitchKey(byte[] key, byte[] iv)
		{
			_provider.Key = key;
			_provider.IV = iv;
			_encryptor.Dispose();
			_encryptor = _provider.CreateEncryptor(key, iv);
		}

		protected virtual int GetBeginSize(int size)
		{
			return size;
		}

		/// <summary>
		/// Маркирует начало пакета
		/// </summary>
		/// <param name="size">Размер пакета</param>
		public void Begin(int size)
		{
			_flushedsize = false;
			var data_size = GetBeginSize(size);
			// The length is rounded up to whole cipher blocks. For example, 20 bytes with a
			// 16-byte block gives 32.
			var bytessize = (data_size / _encryptor.InputBlockSize) * _encryptor.InputBlockSize;
			if (bytessize < size) bytessize += _encryptor.InputBlockSize;
			// The 4-byte length goes out unencrypted. Flush and FlushOverflow skip it through
			// _flushedsize.
			Add(BitConverter.GetBytes(bytessize));
			PacketPrefix();
		}

		/// <summary>
		/// Записывает префикс пакета до полезных данных
		/// </summary>
		protected virtual void PacketPrefix()
		{
		}

		/// <summary>
		/// Маркирует конец пакета
		/// </summary>
		public void End()
		{
		}

		/// <summary>
		/// Добавляет данные в буфер
		/// </summary>
		/// <param name="data">Данные для добавления</param>
		public void Add(byte[] data)
		{
			// When a chunk overflows the buffer, whole 16-byte multiples are copied in and flushed
			// until the rest fits.
			if (_offset + data.Length > _buffersize)
			{
				int count = data.Length;
				while (count >= (_buffersize - _offset))
				{
					var part = ((_buffersize - _offset) / 16) * 16;
					if (part > 0)
					{
						Buffer.BlockCopy(data, data.Length - count, _buffer, _offset, part);
						count -= part;
						_offset += part;
					}

					FlushOverflow();
				}

				// The rest goes after any partial block that the flush moved to the front.
				if (count > 0)
				{
					Buffer.BlockCopy(data, data.Length - count, _buffer, _offset, count);
					_offset += count;
				}
			}
			else
			{
				Buffer.BlockCopy(data, 0, _buffer, _offset, data.Length);
				_offset += data.Length;
				// A buffer filled exactly is flushed at once, so _offset never reaches _buffersize
				// on the next Add.
				if (_offset == _buffersize) FlushOverflow();
			}
		}

		/// <summary>
		/// Делегат проталкивания
		/// </summary>
		protected virtual void DoFlush()
		{
			_flusher(_buffer, 0, _offset);
		}

		/// <summary>
		/// Принудительное проталкивание данных в конец пакета
		/// </summary>
		public void Flush()
		{
			// Only the first flush of a packet skips the 4-byte plaintext length.
			int offset = (_flushedsize ? 0 : 4);
			_flushedsize = true;

			//doing padding
			var padded = (_offset - offset) % _encryptor.InputBlockSize;
			// Zero bytes pad the data to a block boundary, matching the receiver's
			// PaddingMode.Zeros.
			if (padded > 0) Add(new byte[_encryptor.InputBlockSize - padded]);

			if (_offset > offset) _encryptor.TransformBlock(_buffer, offset, _offset - offset, _buffer, offset);

			DoFlush();

			_offset = 0;
		}

		/// <summary>
		/// Проталкивания заполненного буфера
		/// </summary>
		private void FlushOverflow()
		{
			if (_offset == 0) return;
			int offset = (_flushedsize ? 0 : 4);
			_flushedsize = true;
			// Only whole blocks are encrypted and sent. The leftover partial block is moved to the
			// front.
			int sendsize = ((_offset - offset) / _encryptor.InputBlockSize) * _encryptor.InputBlockSize;

			if (sendsize > 0) _encryptor.TransformBlock(_buffer, offset, sendsize, _buffer, offset);

			_flusher(_buffer, 0, sendsize + offset);

			if (sendsize + offset < _offset)
			{
				var rest = _offset - offset - sendsize;
				Buffer.BlockCopy(_buffer, offset + sendsize, _buffer, 0, rest);
				_offset = rest;
			}
			else
				_offset = 0;
		}
	}
}
