/*
 * Builds an in-memory catalogue of bundled sound and image files from a text asset named
 * "resources", which lists one path per line. It then answers lookups and loads through Unity's
 * Resources API. The constructor sorts each listed path by extension and files it in the sound or
 * image dictionary under its name without extension, so each name maps to every ResourceVersion
 * that shares it across folders. FindImage, GetRandomSound, the directory listings and
 * ExistsSoundResource search those version lists by folder. GetSound, GetText, GetSprite and
 * GetResource first normalise the path with TrimResourcePath and then call Resources.Load.
 * Instance stays null until ForceInit runs, so ForceInit must come before any lookup.
 */
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using QuateVia.files;
using QuateVia.sound;

namespace QuateVia {
	/// <summary>
	/// Single shared catalogue; the private constructor means instances come only from ForceInit.
	/// </summary>
	public class ResourceList {
		/// <summary>
		/// Holds the two name-to-versions dictionaries; a new ResourceData replaces it each time
		/// LoadResourceList runs.
		/// </summary>
		private ResourceData resourceData;

		/// <summary>
		/// Set only by ForceInit and cleared by DeInit; the Instance getter never creates one.
		/// </summary>
		private static ResourceList instance;
		/// <summary>
		/// Counts every AddToSoundMap call, including both entries a $ name produces; being static,
		/// it is not reset by ForceInit or DeInit.
		/// </summary>
		private static int totalLinkCount;
		public static ResourceList Instance {
			get { return instance; }
		}


		private ResourceList () {
			LoadResourceList();
		}

		/// <summary>
		/// Reinitialize the resource list.
		/// </summary>
		public static void ForceInit() {
			// Cleared first so that if the constructor throws, Instance is left null rather than
			// still pointing at the old list.
			instance = null;
			instance = new ResourceList();
		}

		/// <summary>
		/// Deinitialize the resource list. It will be reinitialized on next Instance access. May be needed when new resources are exported but the game is not restarted.
		/// </summary>
		public static void DeInit() {
			instance = null;
		}

		/// <summary>
		/// Dictionaries are built only when the "resources" text asset exists; otherwise they are
		/// not assigned here and lookups see whatever ResourceData starts with.
		/// </summary>
		private void LoadResourceList() {

			resourceData = new ResourceData();

			// Read a preformed list of words generated beforehand
			TextAsset textAsset = (TextAsset)Resources.Load ("resources");

			if(textAsset != null)
			{
				List<string> allLines = FileOperations.ReadTextLinesList(textAsset.bytes);
				// Keys compare with OrdinalIgnoreCase, so "Cat" and "cat" share one entry;
				// capacities come from the line count (plus 100 for sounds, half of it for images)
				// to limit rehashing.
				resourceData.soundFileNames = new Dictionary<string, List<ResourceVersion>>(allLines.Count+ 100, StringComparer.OrdinalIgnoreCase);
				resourceData.imageFileNames = new Dictionary<string, List<ResourceVersion>>(allLines.Count/2, StringComparer.OrdinalIgnoreCase);

				for(int i = 0; i < allLines.Count; ++i)
				{
					string line = allLines[i];
					ExtensionType type = GetExtensionType(line);

					// Lines without any dot are skipped here; lines with an unrecognised extension
					// (OTHER) get past this check but are added to neither dictionary.
					if(type == ExtensionType.NONE)
					{
						continue;
					}

					ResourceStruct resource = ParseResourceStruct(line);

					if(type == ExtensionType.SOUND)
					{
						AddTo(resourceData.soundFileNames, resource);
					}
					else if(type == ExtensionType.IMAGE)
					{
						AddTo(resourceData.imageFileNames, resource);
					}
				}
				// The text asset is released once parsed; from here on only the dictionaries hold
				// the data.
				Resources.UnloadAsset(textAsset);
			}
		}

		/// <summary>
		/// Keys have no extension, so "cat" finds an entry and "cat.png" does not. With no folder,
		/// the first registered version is returned. Otherwise it returns the first version whose
		/// directory starts with imageFolder; because no slash is appended, "ui" also matches
		/// "ui_old/". Returns null when nothing matches.
		/// </summary>
		public string FindImage (string imageFolder, string image)
		{
			List<ResourceVersion> images;

			if(resourceData.imageFileNames.TryGetValue(image, out images) && images.Count > 0)
			{
				if(String.IsNullOrEmpty(imageFolder))
				{
					return images[0].filePath;
				}

				for(int i = 0; i < images.Count; ++i)
				{
					if(images[i].directoryPath.StartsWith(imageFolder, StringComparison.OrdinalIgnoreCase))
					{
						return images[i].filePath;
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Calls to this method are compiled away unless USE_EXTERNAL_RES is defined; when it does
		/// run, it registers only .wav and .png names from ExternalResourceLoader.
		/// </summary>
		[System.Diagnostics.Conditional("USE_EXTERNAL_RES")]
		private void LoadExternalResources() {
			List<string> allLines = ExternalResourceLoader.instance.GetAvailableResources();

			if(allLines != null)
			{
				for(int i = 0; i < allLines.Count; ++i)
				{
					string line = allLines[i];
					ResourceStruct resource = ParseResourceStruct(line);

					if(resource.resourceName.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
					{
						AddTo(resourceData.soundFileNames, resource);
					}
					else if(resource.resourceName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
					{
						AddTo(resourceData.imageFileNames, resource);
					}
				}
			}
		}



		/// <summary>
		/// The directory is the normalised folder part plus a trailing slash, so folder comparisons
		/// elsewhere end on a whole folder name. Interning makes all files in one folder share a
		/// single string instance.
		/// </summary>
		private ResourceStruct ParseResourceStruct (string line)
		{
			ResourceStruct resi;

			resi.resourceName = line;
			resi.nameWithoutExtension = Path.GetFileNameWithoutExtension(line);

			//Intern for memory and speed
			resi.directory = String.Intern(ResourceListHelper.NormalizeDirectory(Path.GetDirectoryName(line)) + "/");

			return resi;
		}


		private struct ResourceStruct {
			public string resourceName;
			public string nameWithoutExtension;
			public string directory;
		}

		/// <summary>
		/// NONE means the name has no dot at all; OTHER means a dot followed by an extension not
		/// listed below.
		/// </summary>
		private enum ExtensionType {
			NONE = 0,
			SOUND,
			IMAGE,
			OTHER
		}

		private static ExtensionType GetExtensionType(string filename) {
			// Everything from the last dot is taken as the extension. For example, "clip.old.ogg"
			// gives ".ogg" and is SOUND, while "readme" has no dot and is NONE.
			int lastDot = filename.LastIndexOf(".");
			if(lastDot < 0)
			{
				return ExtensionType.NONE;
			}
			string extension = filename.Substring(lastDot);

			if(extension.EqualsIgnoreCase(".mp3") || extension.EqualsIgnoreCase(".ogg") || extension.EqualsIgnoreCase(".wav"))
			{
				return ExtensionType.SOUND;
			}
			else if(extension.EqualsIgnoreCase(".png") || extension.EqualsIgnoreCase(".jpg") || extension.EqualsIgnoreCase(".psd") || extension.EqualsIgnoreCase(".tiff") || extension.EqualsIgnoreCase(".gif"))
			{
				return ExtensionType.IMAGE;
			}

			return ExtensionType.OTHER;
		}

		/// <summary>
		/// A name containing $ is registered twice, pointing to the same ResourceVersion: once
		/// lower-cased up to the first $ and once under the full name in its original case. For
		/// example, "Cat$2" goes under "cat" and "Cat$2", so a lookup of "cat" returns every $
		/// variant alongside a plain cat file.
		/// </summary>
		private void AddTo(Dictionary<string, List<ResourceVersion>> mapToAddFileNames, ResourceStruct resi)
		{
			ResourceVersion res = new ResourceVersion(resi.resourceName, resi.directory);

			//Add with name without extension
			string fname = resi.nameWithoutExtension;
			fname = fname.ToLower();

			//It might have $ notation, parse...
			int commasign = fname.IndexOf('$');
			if(commasign >= 0)
			{
				fname = fname.Substring(0, commasign);
				AddToSoundMap(mapToAddFileNames, res, fname);
				AddToSoundMap(mapToAddFileNames, res, resi.nameWithoutExtension);
			}
			else
			{
				AddToSoundMap(mapToAddFileNames, res, fname);
			}
		}

		/// <summary>
		/// Serves both the sound and image dictionaries. Paths are not checked for duplicates, so a
		/// line listed twice appears twice in its version list.
		/// </summary>
		private static void AddToSoundMap(Dictionary<string, List<ResourceVersion>> mapToAddFileNames, ResourceVersion res, string fileName)
		{
			List<ResourceVersion> list;

			mapToAddFileNames.TryGetValue(fileName, out list);
			if(list == null)
			{
				list = new List<ResourceVersion>(1);
				mapToAddFileNames[fileName] = list;
			}

			++totalLinkCount;
			list.Add(res);
		}


		/// <summary>
		/// Return the path in a format loadable with resource load -call.
		/// </summary>
		/// <param name="resourcePath">Resource path.</param>
		/// <param name="removeExtension">If set to <c>true</c> remove extension. Default = true</param>
		public static string TrimResourcePath(string resourcePath, bool removeExtension = true) {

			// disable backslash for linux compatibility
			while(resourcePath.Contains("\\")) {
				// Backslashes become forward slashes, runs of slashes collapse to one, and a
				// single leading slash is dropped. For example, \Sounds\\cat.wav becomes
				// /Sounds//cat.wav, then /Sounds/cat.wav, then Sounds/cat.wav, and finally
				// Sounds/cat once the extension is removed.
				resourcePath = resourcePath.Replace("\\", "/");
			}

			while(resourcePath.Contains("//")) {
				resourcePath = resourcePath.Replace("//", "/");
			}

			if(resourcePath.StartsWith("/")) {
				resourcePath = resourcePath.Substring(1);
			}

			if(removeExtension) {
				int dotInd = resourcePath.LastIndexOf(".");
				int lastSlash = resourcePath.LastIndexOf("/");

				// The dot must come after the last slash, so "my.folder/cat" keeps its folder name
				// and is returned unchanged.
				if(dotInd >= 0 && dotInd > lastSlash) {
					resourcePath = resourcePath.Substring(0, dotInd);
				}
			}

			return resourcePath;
		}


		/// <summary>
		/// Loads whatever asset type lives at the trimmed path, not only audio; returns null after
		/// logging a warning when nothing is there.
		/// </summary>
		public UnityEngine.Object GetSound(string resourcePath) {
			resourcePath = TrimResourcePath(resourcePath);
			UnityEngine.Object retu = Resources.Load<UnityEngine.Object>(resourcePath);

			if(retu == null)
			{
				Debug.LogWarning("File \"" + resourcePath + "\" (resource path: "+ resourcePath +") does not exist");
			}

			return retu;
		}

		/// <summary>
		/// Returns null when the asset is missing; GetTextAsset has already logged the warning.
		/// </summary>
		public string GetText(string resourcePath) {
			TextAsset ta = GetTextAsset(resourcePath);
			if(ta != null) {
				return ta.text;
			}
			return null;
		}

		private TextAsset GetTextAsset(string resourcePath) {
			resourcePath = TrimResourcePath(resourcePath);
			TextAsset retu = Resources.Load<TextAsset>(resourcePath);

			if(retu == null)
			{
				Debug.LogWarning("File \"" + resourcePath + "\" (resource path: "+ resourcePath +") does not exist");
			}

			return retu;
		}

		/// <summary>
		/// Worked example: with soundFolder "sounds" and soundName "Animals/Cat.wav", the name is
		/// lower-cased to "animals/cat.wav". Its folder part then moves over to give
		/// "sounds/animals", and the extension is dropped, leaving "cat". This assumes
		/// NormalizeDirectory keeps these forms.
		/// </summary>
		public RandomSound GetRandomSound(string soundFolder, string soundName) {
			// case insesitive resource loading!
			soundName = soundName.ToLower();

			//Normalize
			soundFolder = ResourceListHelper.NormalizeDirectory(soundFolder);
			soundName = ResourceListHelper.NormalizeDirectory(soundName);

			// If the soundName contains paths (subfolders), move them to soundFolder.
			int lastSlash = soundName.LastIndexOf('/');

			if(lastSlash >= 0)
			{
				if(soundFolder.Length > 0)
				{
					soundFolder += "/";
				}

				soundFolder += soundName.Substring(0, lastSlash);
				soundName = soundName.Substring(lastSlash + 1);
			}

			if(!soundName.EndsWith(".")) { // OBS: handle the case when this method is called with some weird optimized soundName ending with a dot. In this case, do not remove the dot... :/
				// remove file extension, if any
				try {
					// On an invalid name the error is logged and the lookup goes on with the name
					// as it stood.
					soundName = Path.GetFileNameWithoutExtension(soundName);
				}
				catch(ArgumentException ae) {
					Debug.LogError("Invalid sound name: '" + soundName + "', is the item/level defined correctly?");
					Debug.LogException(ae);
				}
			}

			// The folder itself or any folder below it matches. The added slash stops
			// "sounds/anim" from matching versions stored under "sounds/animals/".
			string soundFolder_slash = soundFolder + "/";
			List<ResourceVersion> versions;
			List<string> allVersions = new List<string>();

			if(resourceData.soundFileNames.TryGetValue(soundName, out versions)) {

				// Case insensitive folder selection: the folder itself or any of its subfolders.
				foreach(ResourceVersion version in versions) {
					if(version.directoryPath.StartsWith(soundFolder_slash, StringComparison.OrdinalIgnoreCase)
						|| version.directoryPath.Equals(soundFolder, StringComparison.OrdinalIgnoreCase)) {
						allVersions.Add(version.filePath);
					}
				}

			}

			// Returns null rather than an empty RandomSound when the name is unknown or no version
			// lies in the folder.
			if(allVersions.Count > 0) {
				return new RandomSound(allVersions.ToArray());
			}

			return null;
		}

		/// <summary>
		/// Lists the files in directory. Note that the returned data may include audio resources as well as text resources etc. The current implementation actually lists only sound files.
		/// </summary>
		/// <returns>The sounds in directory.</returns>
		/// <param name="directory">Path to the directory. Subfolders optionally included.</param>
		/// <param name="includeSubDirectories">If set to <c>true</c> include sub directories recursively.</param>
		/// <param name="removeExtensions">If set to true, remove the file extension from each file name.</param>
		public List<string> ListSoundsInDirectory(string directory, bool includeSubDirectories = false, bool removeExtensions = false) {

			//Normalize directory path
			directory = ResourceListHelper.NormalizeDirectory(directory);
			// Stored directories end in a slash, so one is added here to make the exact and prefix
			// comparisons in listDirectoryContents compare like with like.
			if(!directory.EndsWith("/")) {
				directory += "/";
			}

			List<string> files = new List<string>();
			listDirectoryContents(directory, resourceData.soundFileNames, files, includeSubDirectories);

			if(removeExtensions) {
				for(int i = 0; i < files.Count; ++i) {
					string file = files[i];
					// Cuts at the last dot of the whole path, for example "sounds/cat.wav" becomes
					// "sounds/cat".
					int dotIndex = file.LastIndexOf('.');
					if(dotIndex >= 0) {
						files[i] = file.Substring(0, dotIndex);
					}
				}
			}

			return files;
		}

		/// <summary>
		/// Lists the image files in directory. The current implementation lists only image files.
		/// </summary>
		/// <returns>The images in directory.</returns>
		/// <param name="directory">Path to the directory. Subfolders optionally included.</param>
		/// <param name="includeSubDirectories">If set to <c>true</c> include sub directories recursively.</param>
		/// <param name="removeExtensions">If set to true, remove the file extension from each file name.</param>
		public List<string> ListImagesInDirectory(string directory, bool includeSubDirectories = false, bool removeExtensions = false) {

			//Normalize directory path
			directory = ResourceListHelper.NormalizeDirectory(directory);
			// Same steps as ListSoundsInDirectory, run over the image dictionary.
			if(!directory.EndsWith("/")) {
				directory += "/";
			}

			List<string> files = new List<string>();
			listDirectoryContents(directory, resourceData.imageFileNames, files, includeSubDirectories);

			if(removeExtensions) {
				for(int i = 0; i < files.Count; ++i) {
					string file = files[i];
					int dotIndex = file.LastIndexOf('.');
					if(dotIndex >= 0) {
						files[i] = file.Substring(0, dotIndex);
					}
				}
			}

			return files;
		}

		/// <summary>
		/// Scans every version of every name, so the cost grows with the whole catalogue, and
		/// results come in dictionary order. A $ file is stored under two keys and therefore
		/// appears twice. Without includeSubDirectories, only an exact folder match counts.
		/// </summary>
		private void listDirectoryContents(string directory, Dictionary<string, List<ResourceVersion>> resources, List<string> files, bool includeSubDirectories) {

			foreach(List<ResourceVersion> versions in resources.Values) {
				foreach(ResourceVersion version in versions) {
						if((includeSubDirectories && version.directoryPath.StartsWith(directory, StringComparison.OrdinalIgnoreCase))
							 || version.directoryPath.Equals(directory, StringComparison.OrdinalIgnoreCase)) {

							//Add resource path
							files.Add(version.filePath);
						}
				}
			}
		}

		/// <summary>
		/// Empty or null names give null without a warning; anything else goes through GetSound, so
		/// any asset type at the path is returned.
		/// </summary>
		private UnityEngine.Object GetSoundResource(string fileName) {
			if(fileName == null || fileName.Length == 0) {
				return null;
			}


			return GetSound(fileName);
		}

		/// <summary>
		/// Only names with a sound extension are checked; any other name logs an error and returns
		/// false.
		/// </summary>
		public bool Exists(string fileName) {
			if(fileName == null || fileName.Length == 0) {
				return false;
			}

			ExtensionType exType = GetExtensionType(fileName);
			if(exType == ExtensionType.SOUND) {
				return ExistsSoundResource(fileName);
			}
			Debug.LogError("Only sound file names are stored in the resource list");

			return false;
		}


		/// <summary>
		/// Unlike the listings, the folder must match exactly, using string.Equals, which is
		/// ordinal and case-sensitive. A file in a subfolder of the requested folder therefore does
		/// not count. For example, "sounds/cat.wav" looks up key "cat" and then needs a version
		/// whose directory equals the normalised "sounds" plus "/".
		/// </summary>
		public bool ExistsSoundResource(string resourcePath) {
			if(string.IsNullOrEmpty(resourcePath)) {
				return false;
			}

			// remove extension from resource name before lookup
			string nameOnly = Path.GetFileNameWithoutExtension(resourcePath);

			if(!resourceData.soundFileNames.ContainsKey(nameOnly)) {
				return false;
			}

			// Find matching directory from the list - there may be many files with the same name in different directories..
			List<ResourceVersion> versions = resourceData.soundFileNames[nameOnly];

			string reqDir = ResourceListHelper.NormalizeDirectory(Path.GetDirectoryName(resourcePath)) + "/";

			foreach(ResourceVersion version in versions) {

				if(version.directoryPath.Equals(reqDir)) {
					return true;
				}
			}

			return false;
		}

		public Sprite GetSprite(string resourcePath) {

			if(resourcePath == null || resourcePath.Length == 0) {
				// Unlike the other loaders, empty input throws instead of returning null.
				throw new ArgumentException("No sprite file name given");
			}

			//If resource attribute points to the image file, instead of the imported
			// asset (sprite), change to path to asset.
			string path = resourcePath;
			// Dropping four characters removes a three-letter extension such as ".png". For
			// "pic.tiff" it leaves "pic.", and TrimResourcePath then strips the trailing dot to
			// give "pic".
			if(IsImageResource(path)) {
				// Slightly better than Path.GetFileNameWithoutExtension, doesn't create new string for the path...
				path = path.Substring(0, path.Length - 4);
			}

			path = TrimResourcePath(path);
			Sprite retu = Resources.Load<Sprite>(path);

			if(retu == null)
			{
				Debug.LogWarning("Sprite \"" + resourcePath + "\" (resource path: "+ path +") does not exist");
			}

			return retu;
		}

		private static float ParsePixelsPerUnit(string metaFile) {
			return 100f;
		}

		/// <summary>
		/// Extension checks only; the file need not be in the catalogue.
		/// </summary>
		public static bool IsSoundResource(string resourcePath) {
			return GetExtensionType(resourcePath) == ExtensionType.SOUND;
		}

		public static bool IsImageResource(string resourcePath) {
			return GetExtensionType(resourcePath) == ExtensionType.IMAGE;
		}


		/// <summary>
		/// Loads through GetSoundResource. complainIfNotFound only controls this extra log line,
		/// because GetSound has already warned on a miss.
		/// </summary>
		public UnityEngine.Object GetResource(string resourcePath, bool complainIfNotFound = true) {

			if(resourcePath == null || resourcePath.Length == 0) {
				return null;
			}

			UnityEngine.Object retu = GetSoundResource(resourcePath);

			if(retu == null && complainIfNotFound) {
				Debug.Log("--------------ResourceLoader cannot find resource: " + resourcePath);
			}

			return retu;

		}
	}
}
