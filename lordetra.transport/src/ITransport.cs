namespace lordetra.transport
{
    /// <summary>
    /// Сетевой транспортный интерфейс
    /// </summary>
    public interface ITransport
    {
        /// <summary>
        /// Признак установленного соединения
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Отправка сообщения на сервер
        /// </summary>
        /// <param name="obj">Объект для отправки</param>
        bool Send(object obj);

        /// <summary>
        /// Отправка пакета
        /// </summary>
        bool Send(DataPacket packet);
    }
}
