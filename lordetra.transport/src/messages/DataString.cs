using System.Text;

namespace lordetra.transport.messages
{
	/// <summary>
	/// Пакет отправки строки
	/// </summary>
	public class DataString : DataPacket
	{
		/// <summary>
		/// Возвращает сохраненную строку
		/// </summary>
		public string Value { get; } = "";

		/// <summary>
		/// Создает пакет для отправки на основе строки
		/// </summary>
		/// <param name="data">Строка</param>
		public DataString(string data)
		{
			Header = new PacketHeader { Type = PacketHeader.PacketTypes.ptstring };
			Value = data;
		}

		/// <summary>
		/// Создает строку на основе массива байт
		/// </summary>
		/// <param name="data">Массив байт</param>
		public DataString(byte[] data)
		{
			// Strings are UTF-16 (Encoding.Unicode), matching GetData. Header is left unset on
			// decode.
			Value = Encoding.Unicode.GetString(data);
		}
		/// <summary>
		/// Создает строку на основе массива байт
		/// </summary>
		/// <param name="data">Массив байт</param>
		/// <param name="offset">Отступ</param>
		/// <param name="size">Размер</param>
		public DataString(byte[] data, int offset, int size)
		{
			Value = Encoding.Unicode.GetString(data, offset, size);
		}

		/// <summary>
		/// Формирует пакет
		/// </summary>
		public override byte[] GetData()
		{
			// An empty Value gives a zero-length body.
			return Encoding.Unicode.GetBytes(Value);
		}

		/// <summary>
		/// Возвращает строковое представление
		/// </summary>
		public override string ToString() => base.ToString() + "() " + Value;
	}
}
