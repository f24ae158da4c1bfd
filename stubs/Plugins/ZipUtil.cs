// Stand-in for the native zip plug-in (ZipUtil), handing on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

public class ZipUtil
{
	public static void Zip(string zipFileName, params string[] files)
	{
		if (File.Exists(zipFileName)) { File.Delete(zipFileName); }
		using (ZipArchive archive = System.IO.Compression.ZipFile.Open(zipFileName, ZipArchiveMode.Create))
		{
			foreach (string file in files)
			{
				archive.CreateEntryFromFile(file, Path.GetFileName(file));
			}
		}
	}

	public static void Unzip(string zipFilePath, string location)
	{
		Directory.CreateDirectory(location);
		System.IO.Compression.ZipFile.ExtractToDirectory(zipFilePath, location, true);
	}
}
