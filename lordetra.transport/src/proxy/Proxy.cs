using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using lordetra.transport.messages;

namespace lordetra.transport.proxy
{
	/// <summary>
	/// Базовый класс прокси-сервера
	/// </summary>
	public abstract class Proxy : IDisposable
	{
		/// <summary>
		/// Направления
		/// </summary>
		public enum Directions
		{
			/// <summary>
			/// От сервера
			/// </summary>
			server,
			/// <summary>
			/// От клиента
			/// </summary>
			client,
			/// <summary>
			/// Оба
			/// </summary>
			both
		}

		/// <summary>
		/// Guards Rules for AddRule and match. Rules is also a public list, and writes made
		/// straight to it bypass this lock.
		/// </summary>
		private ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();


		/// <summary>
		/// Информация, предоставляемая обработчикам событий
		/// </summary>
		public class ProxyInformation
		{
			/// <summary>
			/// Пакет
			/// </summary>
			public DataPacket Packet { get; internal set; }
			/// <summary>
			/// Направление
			/// </summary>
			public Directions Direction { get; internal set; }
			/// <summary>
			/// Возвращает строковое представление
			/// </summary>
			public override string ToString() => $"{Direction}: {Packet}";
		}

		/// <summary>
		/// Обработчик события перехвата прокси-сервером
		/// </summary>
		public delegate void ProxyInformationHandler(ProxyInformation e);
		/// <summary>
		/// Событие, возникающее при соответствии пакета (на нем) какой-либо записи в <see cref="Rules"/>
		/// </summary>
		public event ProxyInformationHandler ProxyMatched;
		/// <summary>
		/// Событие, возникающее при перехвате любого пакета (на нем)
		/// </summary>
		public event ProxyInformationHandler ProxyNotMatched;

		/// <summary>
		/// Правила
		/// </summary>
		public List<ProxyEntry> Rules { get; } = new List<ProxyEntry>();
		/// <summary>
		/// Пропускать пакеты дальше
		/// </summary>
		public bool Passthrough { get; set; } = true;
		/// <summary>
		/// Фильтровать только данные, направленные в определенную сторону
		/// </summary>
		public Directions Direction { get; set; } = Directions.both;

		/// <summary>
		/// Добавляет запись правил
		/// </summary>
		public void AddRule(ProxyEntry entry)
		{
			// The write lock keeps Add from resizing the list while match is enumerating it under
			// the read lock.
			_sync.EnterWriteLock();
			Rules.Add(entry);
			_sync.ExitWriteLock();
		}
		/// <summary>
		/// Обрабатывает полученные пакеты
		/// </summary>
		/// <param name="packet">Пакет</param>
		/// <param name="direction">Направление пакета</param>
		protected bool OnPacket(DataPacket packet, Directions direction)
		{
			// Packets whose direction the proxy does not filter skip both events and are never
			// forwarded here.
			if (Direction == direction || Direction == Directions.both)
			{
				if (match(packet, direction))
				{
					// The event is raised before forwarding, so a handler sees the packet before
					// toclient or toserver handles it.
					ProxyMatched?.Invoke(new ProxyInformation { Direction = direction, Packet = packet });

					// A packet coming from the server goes on to the client, and any other
					// direction goes on to the server.
					if (direction == Directions.server)
						toclient(packet);
					else
						toserver(packet);

					// True means the packet matched and was forwarded. False means the caller
					// still has to deal with it.
					return true;
				}
				else
				{
					ProxyNotMatched?.Invoke(new ProxyInformation { Direction = direction, Packet = packet });
				}
			}
			return false;
		}

		/// <summary>
		/// Остановка прокси
		/// </summary>
		protected abstract void Stop();

		/// <summary>
		/// Returns true if any rule matches. Any stops at the first match, so later rules are not
		/// evaluated.
		/// </summary>
		private bool match(DataPacket packet, Directions direction)
		{
			// This count is read outside the lock. An empty list gives no match without taking the
			// read lock.
			if (Rules.Count == 0) return false;
			_sync.EnterReadLock();
			try
			{
				return Rules.Any(i => i.Match(packet, this, direction));
			}
			finally
			{
				_sync.ExitReadLock();
			}
		}

		/// <summary>
		/// Обработка данных от клиента к серверу
		/// </summary>
		/// <param name="packet">Пакет</param>
		protected abstract void toserver(DataPacket packet);

		/// <summary>
		/// Обработка данных от сервера к клиенту
		/// </summary>
		/// <param name="packet">Пакет</param>
		protected abstract void toclient(DataPacket packet);

		/// <summary>
		/// Уничтожение
		/// </summary>
		public void Dispose()
		{
			// Dispose only calls Stop. The lock itself is not disposed.
			Stop();
		}
	}
}
