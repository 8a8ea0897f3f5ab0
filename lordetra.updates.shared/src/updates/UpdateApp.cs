/*
 * Holds one updatable app's identity, source, display data and available and installed versions,
 * and defines equality on display data alone.
 */
using System;

namespace lordetra.updates.shared.updates {
    public class UpdateApp {
        public string ID { get; set; }
        public string CDN { get; set; }
        public string Title { get; set; }
        public byte[] Logo { get; set; }
        public Version Version { get; set; }
        public Version Installed { get; set; }
        public string Type { get; set; }
        public bool Toolbar { get; set; }
        public string MainFile { get; set; }

        public override string ToString() {
            return $"{ID}, {Version}";
        }

        /// <summary>
        /// Ignores ID, CDN, both versions and MainFile. Logo is compared by array reference, so
        /// equal bytes in separate arrays differ. Two nulls are equal, but null never equals an
        /// instance, because the null from a?.Toolbar can't match a real bool.
        /// </summary>
        public static bool operator ==(UpdateApp a, UpdateApp b) {
            if ( a?.Title != b?.Title ) { return false; }
            if ( a?.Type != b?.Type ) { return false; }
            if ( a?.Toolbar != b?.Toolbar ) { return false; }
            if ( a?.Logo != b?.Logo ) { return false; }
            return true;
        }
        public static bool operator !=(UpdateApp a, UpdateApp b) {
            return !( a == b );
        }


        /// <summary>
        /// Applies the same checks as the UpdateApp overload, except that Title is matched against
        /// b's Name.
        /// </summary>
        public static bool operator ==(UpdateApp a, UpdateProjectSate b) {
            if ( a?.Title != b?.Name ) { return false; }
            if ( a?.Type != b?.Type ) { return false; }
            if ( a?.Toolbar != b?.Toolbar ) { return false; }
            if ( a?.Logo != b?.Logo ) { return false; }
            return true;
        }
        public static bool operator !=(UpdateApp a, UpdateProjectSate b) {
            return !( a == b );
        }
    }
}
