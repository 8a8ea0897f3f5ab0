using System.Text;
using System.Xml;

namespace lordetra.transport.messages
{
	/// <summary>
	/// Пакет отправки XML-документа
	/// </summary>
	public class DataXML : DataPacket
	{
		private XmlDocument _doc;

		/// <summary>
		/// Создает пакет для отправки на основе XML-документа
		/// </summary>
		/// <param name="doc">XML-документ</param>
		public DataXML(XmlDocument doc)
		{
			Header = new PacketHeader { Type = PacketHeader.PacketTypes.ptxml };
			_doc = doc;
		}

		/// <summary>
		/// Создает XML-документ на основе массива байт
		/// </summary>
		/// <param name="data">Массив байт</param>
		public DataXML(byte[] data)
		{
			_doc = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities.
			_doc.XmlResolver = null;
			_doc.LoadXml(Encoding.Unicode.GetString(data));
		}

		/// <summary>
		/// Создает XML-документ на основе массива байт
		/// </summary>
		/// <param name="data">Массив байт</param>
		/// <param name="offset">Отступ</param>
		/// <param name="size">Размер</param>
		public DataXML(byte[] data, int offset, int size)
		{
			_doc = new XmlDocument();
			_doc.XmlResolver = null;
			_doc.LoadXml(Encoding.Unicode.GetString(data, offset, size));
		}

		/// <summary>
		/// Формирует пакет
		/// </summary>
		public override byte[] GetData()
		{
			// The encoding is UTF-16, the same as both decoding constructors.
			return Encoding.Unicode.GetBytes(_doc.InnerXml);
		}

		/// <summary>
		/// Возвращает строковое представление
		/// </summary>
		public override string ToString() => base.ToString() + "() " + _doc?.InnerXml;
	}
}
