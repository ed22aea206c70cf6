/*
 * Data shapes for JSON resource listings. ResourceData maps keys to lists of ResourceVersion
 * entries, and each ResourceVersion pairs a file path with a directory path set at construction.
 */
using System.Collections.Generic;
using UnityEngine;

//for JSON serialization
class ResourceData
{
	public Dictionary<string, List<ResourceVersion>> soundFileNames;
	public Dictionary<string, List<ResourceVersion>> imageFileNames;
}

class ResourceVersions
{
	public List<ResourceVersion> files = new List<ResourceVersion>(0); //so serializes to empty array instead of null
}

public class ResourceVersion {
	public readonly string filePath;
	public readonly string directoryPath;

	public ResourceVersion(string fileName, string directoryName) {
		this.filePath = fileName;
		this.directoryPath = directoryName;
	}
}
