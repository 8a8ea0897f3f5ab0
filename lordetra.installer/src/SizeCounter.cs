/*
 * Keeps a running total of bytes; Append(string) adds the length of an existing file and ignores a
 * missing one.
 */
namespace lordetra.installer {
	static class SizeCounter {
		private static long _size = 0;

		public static long Size
		{
			get => _size;
		}

		public static void Append(long size) {
			_size += size;
		}

		public static void Append(string filename) {
			if(File.Exists(filename)) {
				FileInfo info = new FileInfo(filename);
				Append(info.Length);
			}
		}
	}
}
