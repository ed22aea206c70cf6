/*
 * Path helpers for the resource catalogue.
 */
namespace QuateVia
{
	public static class ResourceListHelper
	{
		/// <summary>
		/// Forward slashes only, no doubled slashes and no trailing slash: "Sounds\\Animals\\" gives
		/// "Sounds/Animals". Null gives "". A leading slash stays, so rooted paths keep their root.
		/// </summary>
		public static string NormalizeDirectory(string directory)
		{
			if (string.IsNullOrEmpty(directory))
			{
				return string.Empty;
			}
			directory = directory.Replace('\\', '/');
			while (directory.Contains("//"))
			{
				directory = directory.Replace("//", "/");
			}
			return directory.Length > 1 ? directory.TrimEnd('/') : directory;
		}
	}
}
