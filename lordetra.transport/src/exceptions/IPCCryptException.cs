using System;

namespace lordetra.transport.exceptions
{
	/// <summary>
	/// Исключение, возникающее при ошибках шифрования (преимущественно рассинхронхизации ключей)
	/// </summary>
	internal class IPCCryptException : IPCException
	{
		/// <summary>
		/// The same title is shared by both constructors, so all crypt failures read the same way.
		/// </summary>
		private static readonly string _title = "Ошибка шифрования. Возможно, предоставлены не верные ключи шифрования или данные были повреждены";
		public IPCCryptException() : base(_title)
		{
		}
		public IPCCryptException(Exception ex) : base(_title, ex)
		{

		}
	}
}
