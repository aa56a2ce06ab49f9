/*
 * Declares reading and writing a text file inside a zip archive with a password, and reading a
 * zipped plist into a dictionary.
 */
using System.Collections.Generic;

namespace AlbeLix.Interfaces {
	public interface IZipHelper {
		string GetZippedTextFileAsString(string fileNameInZip, string password, string pathOfZipFile);

		void WriteTextToZipFile(string textToPutintoZipFile, string fileNameInZip, string password, string pathOfZipFile);

		Dictionary<string, object> PlistFromZipFile(string zippedPath, string fileName, string password);
	}
}
