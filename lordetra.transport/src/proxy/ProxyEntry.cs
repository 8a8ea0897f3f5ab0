using System.Text.RegularExpressions;
using lordetra.transport.messages;

namespace lordetra.transport.proxy
{
	/// <summary>
	/// Базовый класс записи правила проксирования
	/// </summary>
	public abstract class ProxyEntry
	{
		/// <summary>
		/// Направление пактов
		/// </summary>
		public virtual Proxy.Directions Direction { get; set; } = Proxy.Directions.both;
		/// <summary>
		/// Приоритет выполнения правила
		/// </summary>
		public virtual int Priority { get; protected set; } = 100;

		/// <summary>
		/// Определяет, подходит ли пакет к записи
		/// </summary>
		/// <param name="direction">Направление пакета</param>
		public abstract bool Match(DataPacket packet, Proxy proxy, Proxy.Directions direction);
	}


	/// <summary>
	/// Правило чтения классов
	/// </summary>
	public class ProxyEntryClass : ProxyEntry
	{
		/// <summary>
		/// Базовое имя класса
		/// </summary>
		public string BaseName { get; set; }
		/// <summary>
		/// Имя класса
		/// </summary>
		public string ClassName { get; set; }
		/// <summary>
		/// Направление пактов
		/// </summary>
		public override Proxy.Directions Direction { get; set; } = Proxy.Directions.both;

		/// <summary>
		/// Only the string constructor sets this flag. The Type-based constructors and property
		/// setters use exact comparison.
		/// </summary>
		private bool _regex;
		private bool UseRegexp => _regex;

		/// <summary>
		/// Возвращает, подходит ли пакет к записи
		/// </summary>
		/// <param name="direction">Направление пакета</param>
		public override bool Match(DataPacket packet, Proxy proxy, Proxy.Directions direction)
		{
			if (packet is DataClass oc)
			{
				// A rule set to both accepts either direction. Otherwise the packet direction must
				// equal the rule's.
				if (Direction != Proxy.Directions.both && direction != Direction)
					return false;

				if (UseRegexp)
				{
					// In regex mode an empty pattern counts as unset. A null pattern is compared
					// with "" as not equal, so it reaches Regex.IsMatch.
					if (ClassName != "" && BaseName != "")
						return Regex.IsMatch(oc.ClassName, ClassName) && Regex.IsMatch(oc.BaseName, BaseName);
					else if (ClassName != "")
						return Regex.IsMatch(oc.ClassName, ClassName);
					else if (BaseName != "")
						return Regex.IsMatch(oc.BaseName, BaseName);
					return false;
				}
				else
				{
					// In exact mode only null counts as unset, so an empty string must match an
					// empty name.
					if (ClassName != null && BaseName != null)
						return oc.ClassName == ClassName && oc.BaseName == BaseName;
					else if (ClassName != null)
						return oc.ClassName == ClassName;
					else if (BaseName != null)
						return oc.BaseName == BaseName;
					else
						return false;
				}
			}
			else
				return false;
		}
		public ProxyEntryClass()
		{

		}
		/// <summary>
		/// Throws if the type has no base type, for example object or an interface.
		/// </summary>
		public ProxyEntryClass(System.Type type)
		{
			BaseName = type.BaseType.Name;
			ClassName = type.Name;
		}
		public ProxyEntryClass(System.Type type, Proxy.Directions direction)
		{
			BaseName = type.BaseType.Name;
			ClassName = type.Name;

			Direction = direction;
		}
		public ProxyEntryClass(string basename, string classname, Proxy.Directions direction)
		{
			// Both names are treated as regular expressions, not literal class names.
			_regex = true;
			BaseName = basename;
			ClassName = classname;

			Direction = direction;
		}
	}
}
