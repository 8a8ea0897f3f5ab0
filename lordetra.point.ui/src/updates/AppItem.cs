using lordetra.point.ui.controls;
using lordetra.updates.shared.updates;
using DevExpress.XtraGrid.Views.Base;
using System;
using System.Drawing;
using System.IO;
using DevExpress.XtraEditors;
using DevExpress.Utils.Svg;

namespace lordetra.point.ui.updates
{
	/// <summary>
	/// Элемент списка приложений
	/// </summary>
	internal class AppItem : IDetailedItem
	{
		/// <summary>
		/// Класс обновления
		/// </summary>
		UpdateApp _app;

		/// <summary>
		/// Holds null when the app has no logo; Draw then leaves the logo out.
		/// </summary>
		SvgImage _image;

		/// <summary>
		/// Shared by every item and created on the first Draw, so the DPI scale of that first call
		/// applies to all later rows.
		/// </summary>
		static Font _title;
		static Font _version;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="app">Класс обновления</param>
		public AppItem(UpdateApp app)
		{
			_app = app;
			if(_app.Logo !=  null)
			{
				_image = SvgImage.FromStream(new MemoryStream(_app.Logo));
			}
			else
			{
				_image = null;
			}
		}

		/// <summary>
		/// Краткое описание
		/// </summary>
		public string Title => _app.Title;
	
		/// <summary>
		/// Полное описание
		/// </summary>
		public string Description => "";

		/// <summary>
		/// Иконка
		/// </summary>
		public SvgImage Image => _image;

		/// <summary>
		/// Версия
		/// </summary>
		public string Version => _app.Version.ToString();

		public string Path { get; }
	
		/// <summary>
		/// Any non-null Installed value counts as installed.
		/// </summary>
		public bool Installed => _app.Installed != null;

		/// <summary>
		/// Группировка
		/// </summary>
		public string Group => "Приложения";

		/// <summary>
		/// Отрисовка ячейки в списке
		/// </summary>
		/// <param name="e">Аргументы отрисовщика</param>
		public bool Draw(RowCellCustomDrawEventArgs e)
		{
			Graphics g = e.Graphics;

			//шрифты в DPI
			if (_title == null)
			{
				// Point sizes are scaled by the vertical DPI factor and rounded away from zero,
				// e.g. 10 at 1.25 gives 12.5, rounded to 13.
				_title = new Font(WindowsFormsSettings.DefaultFont.Name,
					(float)Math.Round(10 * e.Cache.ScaleDPI.ScaleFactor.Height, MidpointRounding.AwayFromZero),
					FontStyle.Bold);
				_version = new Font(WindowsFormsSettings.DefaultFont.Name,
					(float)Math.Round(9 * e.Cache.ScaleDPI.ScaleFactor.Height, MidpointRounding.AwayFromZero),
					FontStyle.Regular);
			}

			//логотип приложения
			Image logo = _image?.Render(null);

			//отступы и позиция иконки
			int indent = (e.Bounds.Height - (logo?.Height ?? 0)) / 2;
			// Text starts after the logo plus the same margin on both sides of it.
			int textLeft = e.Bounds.Left + indent + (logo?.Width ?? 0) + indent;
			int top = e.Bounds.Top + indent;
			
			// The logo's x is the margin from the cell's left edge; the rendered bitmap is released after drawing.
			if (logo != null) g.DrawImageUnscaled(logo, e.Bounds.Left + indent, top);
			logo?.Dispose();

			SizeF titleSz = g.MeasureString(Title, _title);
			SizeF versionSz = g.MeasureString(Version, _version);

			// Centres the combined title and version height vertically within the cell.
			top = e.Bounds.Top + (int)((e.Bounds.Height / 2) - ((titleSz.Height + versionSz.Height) / 2));

			//писать название приложения
			g.DrawString(Title, _title, Brushes.DimGray, textLeft, top + 2);

			//писать версию приложения
			g.DrawString(Version, _version, Brushes.Gray, textLeft, top + titleSz.Height - 2);
			
			// Returning true reports the cell as drawn by this item.
			return true;
		}
	}
}
