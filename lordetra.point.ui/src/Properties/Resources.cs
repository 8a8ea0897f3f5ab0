/*
 * Loads images from embedded resources named "lordetra.point.ui.Resources." plus the file name.
 * Each property read opens a new stream and builds a new image.
 */
using System.Drawing;
using System.IO;
using DevExpress.Utils.Svg;

namespace lordetra.point.ui.Properties {
  /// <summary>
  /// Изображения программы (встроенные файлы из Resources)
  /// </summary>
  internal static class Resources {
    static Stream Open(string name) =>
      typeof(Resources).Assembly.GetManifestResourceStream("lordetra.point.ui.Resources." + name);

    internal static SvgImage settings => SvgImage.FromStream(Open("settings.svg"));

    internal static SvgImage posapp => SvgImage.FromStream(Open("posapp.svg"));

    internal static Image noavatar2 => Image.FromStream(Open("noavatar2.png"));
  }
}
