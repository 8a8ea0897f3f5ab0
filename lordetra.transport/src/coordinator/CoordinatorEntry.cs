using System;
using System.Collections.Generic;
using System.Threading;
using lordetra.transport.messages;

namespace lordetra.transport.coordinator
{
    /// <summary>
    /// Holds the handlers for one key and runs them in the order they were added; the same delegate
    /// may be added more than once.
    /// </summary>
    public class CoordinatorEntry
    {
        /// <summary>
        /// Блокировка
        /// </summary>
        private ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();
        /// <summary>
        /// Список обработчиков
        /// </summary>
        private List<Coordinator.CoordinatorAction> _actions = new List<Coordinator.CoordinatorAction>();

        /// <summary>
        /// Количество зарегистрированных обработчиков
        /// </summary>
        public int Count
        {
            get
            {
                return _actions.Count;
            }
        }

        /// <summary>
        /// Удаление всех экземпляров одного звонка
        /// </summary>
        /// <param name="action">Удаляемый обработчик</param>
        public void Remove(Coordinator.CoordinatorAction action)
        {
            _sync.EnterWriteLock();
            // Walks backwards so that RemoveAt does not shift items that have not been checked
            // yet; every copy of the delegate is removed.
            for (int i = _actions.Count - 1; i >= 0; i--)
            {
                if (_actions[i] == action)
                {
                    _actions.RemoveAt(i);
                }
            }
            _sync.ExitWriteLock();
        }

        /// <summary>
        /// Добавление обработчика в список
        /// </summary>
        /// <param name="action">Добавляемый экземпляр обработчика</param>
        public void Add(Coordinator.CoordinatorAction action)
        {
            _sync.EnterWriteLock();
            _actions.Add(action);
            _sync.ExitWriteLock();
        }

        /// <summary>
        /// Последовательный вызов всех обработчиков
        /// </summary>
        /// <param name="source">Отправитель</param>
        /// <param name="packet">Необработанная строка</param>
        public void Run(ITransport source,  DataClass packet)
        {
            // The handlers run on a copy taken under the read lock, so a handler may add or remove
            // handlers of this entry.
            _sync.EnterReadLock();
            var actions = _actions.ToArray();
            _sync.ExitReadLock();
            foreach (var action in actions)
            {
                try
                {
                    action.Invoke(source, packet);
                }
                catch (Exception)
                {
                    if (Config.Debug)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
