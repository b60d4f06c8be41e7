/*
 * Central folder names, data paths and limits. The database and thumbnails live under a folder in
 * roaming application data. A separate folder under local application data keeps the legacy name.
 * Undo/redo is capped at ten steps.
 */
using System;
using System.IO;

namespace Ixnetec.SignPro.Common
{
	public static class Constants
	{
		public const string SignProFolderName = "SignProPDF";
		public const string CertificatesFolderName = "Certificates";
		public static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ixnetec.SignPro/data");
		public static readonly string ThumbnailsFolder = Path.Combine(DataFolder, "_thumbnails");
		public static readonly string DatabasePath = Path.Combine(DataFolder, "lite.db");
		public static readonly string LegacyDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnetec/data");
		public const int UndoRedoCapacity = 10;

	}
}
