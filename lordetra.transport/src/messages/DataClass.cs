using System;
using System.Text;
using Newtonsoft.Json;
using lordetra.transport.exceptions;
using lordetra.transport.services;

namespace lordetra.transport.messages
{
	/// <summary>
	/// Пакет отправки класса
	/// </summary>
	public class DataClass : DataPacket
	{
		private byte[] _object;
		private bool _compressed;
		private int _sourceSize;
		/// <summary>
		/// Возвращает имя класса, который содержится в данном пакете
		/// </summary>
		public string ClassName { get; private set; }
		/// <summary>
		/// Возвращает имя базового класса, который содержится в данном пакете
		/// </summary>
		public string BaseName { get; private set; }

		/// <summary>
		/// Конструктор, инициализирующий пакет на основании входных данных
		/// </summary>
		/// <param name="data">Данные</param>
		/// <param name="offset">Отступ</param>
		/// <param name="size">Размер</param>
		public DataClass(byte[] data, int offset, int size)
		{
			using (var bin = new BinaryBuffer(data, offset))
			{
				ClassName = bin.GetString();
				BaseName = bin.GetString();
				_compressed = bin.GetBool();
				if (_compressed)
				{
					_sourceSize = bin.GetInt();
					// The object bytes take up whatever is left of the packet after the names, the
					// flag and the optional length.
					var remain = size - (bin.Position - offset);
					_object = bin.GetTail(remain);
				}
				else
					_object = bin.GetTail(size - (bin.Position - offset));
			}
		}
		/// <summary>
		/// Создает пакет для передачи
		/// </summary>
		/// <param name="obj">Объект</param>
		public DataClass(object obj)
		{
			if (obj == null)
				throw new Exception("Нельзя сформировать пакет на основании null");

			Header = new PacketHeader { Type = PacketHeader.PacketTypes.ptclass };

			var t = obj.GetType();

			ClassName = t.Name;
			if (t.BaseType != null)
				BaseName = t.BaseType.Name;

			_object = Encoding.UTF8.GetBytes(SerializeJson(obj));

			// JSON larger than 1024 bytes is compressed. The original length is kept for decoding.
			if (_object.Length > 1024 && !_compressed)
			{
				_compressed = true;
				_sourceSize = _object.Length;
				_object = Compress.LZ4Encode(_object);
			}
			else
				_compressed = false;
		}

		/// <summary>
		/// Формирует пакет для передачи
		/// </summary>
		public override byte[] GetData()
		{
			if (_object == null)
				throw new Exception("Объект не может быть неопределенным");

			// The size is computed ahead of time: a 4-byte length plus bytes for each name, 1 for
			// the flag, 4 for the source size when compressed, then the body.
			int size = 0;

			var classname = Encoding.UTF8.GetBytes(ClassName);
			size += 4;
			size += classname.Length;

			// When the type had no base, BaseName is null and GetBytes on it throws.
			var basename = Encoding.UTF8.GetBytes(BaseName);
			size += 4;
			size += basename.Length;

			size++;

			if (_compressed)
				size += 4;

			size += _object.Length;

			var data = new byte[size];

			using (var bin = new BinaryBuffer(data, 0))
			{
				bin.AddWithSize(classname);
				bin.AddWithSize(basename);
				bin.Add(_compressed);
				if (_compressed) bin.Add(_sourceSize);
				bin.Add(_object);
				bin.Dispose();

				return data;
			}
		}

		/// <summary>
		/// Проверяет, относится ли результат к данному типу
		/// </summary>
		/// <param name="type">Тип класса</param>
		public bool Is(Type type)
		{
			// Throws when the given type has no base type.
			return type.Name == ClassName && type.BaseType.Name == BaseName;
		}

		/// <summary>
		/// Проверяет, относится ли результат к данному типу по имени
		/// </summary>
		/// <param name="classname">Имя класса</param>
		public bool Is(string classname)
		{
			return classname == ClassName;
		}

		/// <summary>
		/// Проверяет, относится ли результат к данному типу по имени
		/// </summary>
		/// <param name="basename">Имя БАЗОВОГО класса</param>
		/// <param name="classname">Имя класса</param>
		public bool Is(string basename, string classname)
		{
			return classname == ClassName && basename == BaseName;
		}

		/// <summary>
		/// Возвращает строковое представление
		/// </summary>
		public override string ToString()
		{
			var data = "";
			if (_object != null)
				data = $"({ClassName}:{BaseName} / {Header.DataLength} bytes)";
			else
				data = "NULL";

			return GetType().Name + "() " + data;
		}

		/// <summary>
		/// Производит десериализацию
		/// </summary>
		/// <typeparam name="T">Тип десериализуемого</typeparam>
		public T Deserialize<T>()
		{
			// The buffer is decompressed in place once, so later calls skip LZ4.
			if (_compressed)
			{
				_object = Compress.LZ4Decode(_object, _sourceSize);
				_compressed = false;
			}
			var json = Encoding.UTF8.GetString(_object);

			return DeserializeJson<T>(json);
		}

		/// <summary>
		/// Метод, производящий десериализацию
		/// </summary>
		/// <typeparam name="T">Тип десериализуемого</typeparam>
		protected virtual T DeserializeJson<T>(string json)
		{
			// This parses _object, not the json argument, so an override must not rely on the two
			// being the same.
			return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(_object));
		}

		/// <summary>
		/// Метод, производящий сериализацию
		/// </summary>
		protected virtual string SerializeJson(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		/// <summary>
		/// Уничтожение буферов
		/// </summary>
		protected override void OnDispose()
		{
			BaseName = null;
			_object = null;
			ClassName = null;
		}
	}
}
