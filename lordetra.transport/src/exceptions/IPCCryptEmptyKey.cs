/*
 * Exception whose message says an encryption key is required but missing.
 */
namespace lordetra.transport.exceptions
{
	public class IPCCryptEmptyKey : IPCException
	{
		public IPCCryptEmptyKey() : base("Не задан ключ шифрования, что недопустимо настройками безопасности")
		{
		}
	}
}
