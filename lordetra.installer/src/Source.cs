/*
 * Describes one deployment server offered for selection; its EntryPoint becomes Config.Bootstrap.
 */
namespace lordetra.installer {
	class Source {
		public string Title {
			get; set;
		}
		public string Description {
			get; set;
		}
		public string EntryPoint {
			get; set;
		}
		public string Group {
			get; set;
		}

		public bool IsDefault {
			get; set;
		}
	}
}
