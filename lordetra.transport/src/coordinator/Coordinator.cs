using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using lordetra.transport.messages;

namespace lordetra.transport.coordinator
{
    /// <summary>
    /// Ну, блин, реально! Координатор!!!
    /// </summary>
    public class Coordinator : IDisposable
    {
        /// <summary>
        /// Обработчик пошагового действия
        /// </summary>
        /// <param name="source">Источник сообщения</param>
        /// <param name="packet">Пакет</param>
        public delegate void CoordinatorAction(ITransport source, DataClass packet);

        /// <summary>
        /// Обработчик ошибок координатора
        /// </summary>
        /// <param name="source">Источник сообщения</param>
        /// <param name="packet">Пакет</param>
        /// <param name="ex">Ошибка</param>
        public delegate void CoordinatorError(ITransport source, DataPacket packet, Exception ex);

        /// <summary>
        /// Общий обработчик информации
        /// </summary>
        /// <param name="source">Источник данных</param>
        /// <param name="packet">Информация</param>
        public delegate void CoordinatorGeneralAction(ITransport source, DataPacket packet);

        /// <summary>
        /// Ошибка разбора пакета
        /// </summary>
        public event CoordinatorError ParseError;

        /// <summary>
        /// Обработчик входящих пакетов
        /// </summary>
        internal event PacketHandler InPacket;

        /// <summary>
        /// Список действий
        /// </summary>
        private Dictionary<string, CoordinatorEntry> _entries = new Dictionary<string, CoordinatorEntry>();
        /// <summary>
        /// Механизм синхронизации списка
        /// </summary>
        private ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();

        /// <summary>
        /// Очередь сообщений
        /// </summary>
        private PacketQueue _queue;
        /// <summary>
        /// Количество потоков парсинга
        /// </summary>
        private int _workers;
        /// <summary>
        /// Признак удаления
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Признак запрета на смену настроек
        /// </summary>
        private bool _readonly = false;

        /// <summary>
        /// Состояния
        /// </summary>
        private bool _realtime;

        /// <summary>
        /// Перевод в режим реального времени
        /// </summary>
        public void SwithToRealtime()
        {
            // Once set, this is never cleared, and packets already waiting in the queue are still
            // processed by its workers.
            _realtime = true;
        }

        /// <summary>
        /// Ну, блин, реально! Координатор
        /// </summary>
        public Coordinator(int workers = 5)
        {
            _workers = workers;
        }

        /// <summary>
        /// Длина очереди
        /// </summary>
        public int QueueLength
        {
            get
            {
                return _queue?.Length ?? 0;
            }
        }

        /// <summary>
        /// Признак удаления
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _disposed;
            }
        }

        /// <summary>
        /// Удаление из памяти
        /// </summary>
        public void Dispose()
        {
            // The flag is set first so that Parse and Remove return early; this is a plain field
            // with no lock.
            _disposed = true;
            _queue?.Dispose();
            // The write lock waits for a Parse or Remove still holding the read lock.
            _sync.EnterWriteLock();
            _entries.Clear();
            _sync.ExitWriteLock();
            _sync.Dispose();
        }

        /// <summary>
        /// Добавление обработчика для указанного типа
        /// </summary>
        /// <param name="basename">Родительский класс</param>
        /// <param name="classname">Полное имя класса</param>
        /// <param name="action">Обработчик</param>
        public void Add(string basename, string classname, CoordinatorAction action)
        {
            if (string.IsNullOrEmpty(basename) && string.IsNullOrEmpty(classname))
            {
                throw new Exception("Оба значения не могут быть неопределенными");
            }

            // Handlers are keyed as "base_class", so "Msg" with base "Base" gives "Base_Msg",
            // base-only gives "Base_" and class-only gives "_Msg"; Parse looks up exactly these
            // three forms.
            var key = basename + "_" + classname;

            _sync.EnterWriteLock();
            if (!_entries.ContainsKey(key))
            {
                _entries.Add(key, new CoordinatorEntry());
            }
            var entry = _entries[key];
            _sync.ExitWriteLock();

            // Adding to the entry is guarded by the entry's own lock.
            entry.Add(action);
        }

        /// <summary>
        /// Добавление обработчика для указанного базового класса
        /// </summary>
        /// <param name="basename">Родительский класс</param>
        /// <param name="action">Обработчика</param>
        public void AddBase(string basename, CoordinatorAction action)
        {
            Add(basename, "", action);
        }

        /// <summary>
        /// Добавление обработчика для указанного класса
        /// </summary>
        /// <param name="classname">Имя класса</param>
        /// <param name="action">Обработчика</param>
        public void AddClass(string classname, CoordinatorAction action)
        {
            Add("", classname, action);
        }

        /// <summary>
        /// Добавление обработчика для указанного типа
        /// </summary>
        /// <param name="type">Тип обработчика</param>
        /// <param name="action">Обработчика</param>
        public void Add(Type type, CoordinatorAction action)
        {
            // A type whose base is Object is stored under "_Name", the same key AddClass uses, so
            // both kinds of registration reach the same handlers.
            var parentname = type.BaseType.Name;
            if (parentname == "Object")
            {
                parentname = "";
            }
            Add(parentname, type.Name, action);
        }

        /// <summary>
        /// Проверка создания очереди
        /// </summary>
        private void CheckQueue()
        {
            if (_queue == null)
            {
                _queue = new PacketQueue(_workers);
                _queue.Parser = (source, packet) =>
                {
                    Parse(source, packet);
                };
            }
        }

        /// <summary>
        /// Добавление в очередь обработки
        /// </summary>
        internal void Enqueue(ITransport source, DataPacket packet)
        {
            // Outside realtime mode the queue is created on the first packet, so the worker count
            // from the constructor applies only from that point on.
            if (_realtime == false)
            {
                CheckQueue();
                _queue.Enqueue(source, packet);
                return;
            }

            // In realtime mode each packet runs on its own task, so delivery order between packets
            // is not kept; an exception rethrown in debug mode ends only that task.
            Task.Run(() =>
            {
                try
                {
                    Parse(source, packet);
                }
                catch
                {
                    if (Config.Debug)
                    {
                        throw;
                    }
                }
            });
        }

        /// <summary>
        /// Разбор сообщения
        /// </summary>
        /// <param name="packet">Сообщение</param>
        /// <returns>Признак обработки</returns>
        public bool Parse(ITransport source, DataPacket packet)
        {
            if (_disposed)
            {
                return false;
            }

            if (packet == null)
            {
                return false;
            }

            if (source == null)
            {
                return false;
            }

            if (source.IsConnected == false)
            {
                return false;
            }

            var parsed = false;
            // Only class packets reach handlers; any other packet type returns false without a
            // lookup.
            if (packet.Header.Type == PacketHeader.PacketTypes.ptclass)
            {
                var item = (DataClass)packet;

                // Matching entries are collected under the read lock and run after it is released,
                // so a handler can call Add without waiting on this lock.
                var entries = new List<CoordinatorEntry>();

                _sync.EnterReadLock();
                // A message can match up to three keys (base only, class only, both), and the
                // entries run in that order; a handler registered under more than one key runs
                // once per key.
                if (_entries.ContainsKey(item.BaseName + "_"))
                {
                    entries.Add(_entries[item.BaseName + "_"]);
                }
                if (_entries.ContainsKey("_" + item.ClassName))
                {
                    entries.Add(_entries["_" + item.ClassName]);
                }
                if (_entries.ContainsKey(item.BaseName + "_" + item.ClassName))
                {
                    entries.Add(_entries[item.BaseName + "_" + item.ClassName]);
                }

                _sync.ExitReadLock();

                if (entries.Count > 0)
                {
                    // True means that at least one key matched, even if its entry has no handlers
                    // left or every handler threw.
                    parsed = true;
                    foreach (var entry in entries)
                    {
                        entry.Run(source, item);
                    }

                    entries.Clear();
                }
                entries = null;
            }

            return parsed;
        }

        /// <summary>
        /// Удаление всех обработчиков
        /// </summary>
        /// <param name="action">Обработчик</param>
        public void Remove(CoordinatorAction action)
        {
            if (_disposed)
            {
                return;
            }
            // A read lock is enough because the dictionary itself is not changed; each entry takes
            // its own write lock while it removes the handler.
            _sync.EnterReadLock();
            foreach (var current in _entries.Values)
            {
                current.Remove(action);
            }
            _sync.ExitReadLock();
        }

        /// <summary>
        /// Удаление обработчика из списка
        /// </summary>
        /// <param name="type">Тип вызова</param>
        /// <param name="action">Обработчик</param>
        public void Remove(Type type, CoordinatorAction action)
        {
            if (_disposed)
            {
                return;
            }
            _sync.EnterReadLock();
            // These keys mirror those in Parse, but a type whose base is Object is looked up as
            // "Object_..." here, while Add(Type) stored it under "_Name".
            if (_entries.ContainsKey(type.BaseType.Name + "_"))
            {
                _entries[type.BaseType.Name + "_"].Remove(action);
            }
            if (_entries.ContainsKey("_" + type.Name))
            {
                _entries["_" + type.Name].Remove(action);
            }
            if (_entries.ContainsKey(type.BaseType.Name + "_" + type.Name))
            {
                _entries[type.BaseType.Name + "_" + type.Name].Remove(action);
            }
            _sync.ExitReadLock();
        }
    }
}
