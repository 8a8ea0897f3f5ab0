/*
 * Carries a byte array as a packet payload. GetData writes the original length, a compression flag
 * and the payload with its size; payloads of 1024 bytes or more are LZ4-encoded. Create reads
 * those three fields back in the same order, and GetBuffer decompresses on first access and caches
 * the result.
 */
using lordetra.transport.services;

namespace lordetra.transport.messages
{
	/// <summary>
	/// Пакет отправки массива байт
	/// </summary>
	public class DataBytes : DataPacket
	{
		private byte[] _uncompressed;
		private bool _compressed;
		private byte[] _buffer;
		private int _sourcelength;

		/// <summary>
		/// Создает пакет для отправки
		/// </summary>
		/// <param name="data">Отправляемый пакет</param>
		public DataBytes(byte[] data)
		{
			Header = new PacketHeader { Type = PacketHeader.PacketTypes.ptbytes };
			_uncompressed = data;
		}

		/// <summary>
		/// Возвращает массив байт
		/// </summary>
		public byte[] GetBuffer()
		{
			if (_uncompressed == null)
			{
				if (_compressed)
					_uncompressed = Compress.LZ4Decode(_buffer, _sourcelength);
				else
					_uncompressed = _buffer;
			}

			return _uncompressed;
		}

		/// <summary>
		/// Уничтожение буферов
		/// </summary>
		protected override void OnDispose()
		{
			_buffer = null;
			_uncompressed = null;
		}

		/// <summary>
		/// Строит пакет для передачи
		/// </summary>
		public override byte[] GetData()
		{
			// The wire payload is built once and reused on later GetData calls.
			if (_buffer == null)
			{
				// For example, a 500-byte array is sent raw, while a 2000-byte array goes through
				// LZ4Encode.
				if (_uncompressed.Length < 1024)
				{
					_buffer = _uncompressed;
					_compressed = false;
				}
				else
				{
					_buffer = Compress.LZ4Encode(_uncompressed);
					_compressed = true;
				}
			}

			var binbuffer = new BinaryBuffer(_buffer.Length + 64);
			// On a decoded packet _uncompressed stays null until GetBuffer runs, so the length
			// read from the wire is written instead.
			binbuffer.Add(_uncompressed?.Length ?? _sourcelength);
			binbuffer.Add(_compressed);
			binbuffer.AddWithSize(_buffer);
			binbuffer.Shirk();
			return binbuffer.Data;
		}

		/// <summary>
		/// Распаковывает буффер
		/// </summary>
		internal static DataBytes Create(byte[] data, int offset, int size)
		{
			using (var binbuffer = new BinaryBuffer(data, offset))
			{
				var sourcelength = binbuffer.GetInt();
				var compression = binbuffer.GetBool();

				var rawdata = binbuffer.GetArray();

				// Passing null leaves _uncompressed empty, so the first GetBuffer call decodes
				// _buffer using _sourcelength.
				return new DataBytes(null) { _sourcelength = sourcelength, _buffer = rawdata, _compressed = compression };
			}
		}

		/// <summary>
		/// Возвращает строковое представление
		/// </summary>
		public override string ToString() => base.ToString() + "() " + (_buffer == null ? "" : System.BitConverter.ToString(_buffer, 0, System.Math.Min(_buffer.Length, 32))) + "...";
	}
}
