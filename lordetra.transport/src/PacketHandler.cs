namespace lordetra.transport
{
    /// <summary>
    /// Обработчик входящего пакета
    /// </summary>
    /// <param name="source">Источник</param>
    /// <param name="e">Аргументы</param>
    public delegate void PacketHandler(ITransport source, PacketArgs e);
}
