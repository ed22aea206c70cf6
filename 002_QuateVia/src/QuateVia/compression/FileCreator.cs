/*
 * Builds zip archives in three ways. CompressFiles zips whole folders with SharpZipLib FastZip and
 * reports progress; the folders of one archive all go into it. The byte and text CreateZip overloads
 * write one named entry plus optional extra files. The filtered CreateZip walks a folder tree itself.
 * CompressFiles shares its counters, listener and Running flag with ProcessFileMethod, called once
 * per file, and only one CompressFiles run per instance may be active at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using ICSharpCode.SharpZipLib.Core;
using QuateVia.files;

namespace QuateVia.compression
{
	/// <summary>
	/// Receives the fraction, from 0 to 1, of files zipped so far across all archives of one
	/// CompressFiles call.
	/// </summary>
	public delegate void ArchivingProgressDelegate( float progress );
	
	public class ZipFileCreator
	{
		//Used to fix how SharpZipLibrary handles filenames. Without this filenames with unicode characters (ä,ö etc.) will crash SharpZipLibrary
		static ZipFileCreator() { ZipConstants.DefaultCodePage = 65001; }
		
		private int processedFiles;
		private int totalFiles;
		
		/// <summary>
		/// Stays true for the whole CompressFiles run, and clearing it elsewhere requests
		/// cancellation. The request is noticed per file when a listener is set; otherwise it is
		/// noticed only after all archives are written.
		/// </summary>
		public bool Running { get; set; }
		
		private ArchivingProgressDelegate progressListener;		
		
		public ProcessDoneResult CompressFiles( ArchivingProgressDelegate progressMethod, params ArchiveInfo[] archives )
		{
			if ( Running ) 
			{
				throw new System.InvalidOperationException( "ZipFileCreator already running!" );
			}
			
			Running = true;
			
			try
			{
			this.progressListener = progressMethod;		
			
			FastZip fz = null;
			
			//sanity check the target archive path destinations
			for( int i = 0; i < archives.Length; ++i )
			{
				ArchiveInfo archiveSetting = archives[ i ];
				
				FileInfo destinationFile = new FileInfo( ResourceListHelper.NormalizeDirectory( archiveSetting.destinationArchivePath ) );
				DirectoryInfo destinationFolder = destinationFile.Directory;
				
				if (!destinationFolder.Exists)
				{
					destinationFolder.Create();
					destinationFolder.Refresh();
				}
				
				archiveSetting.destinationArchivePath = destinationFile.FullName;
				
				// ArchiveInfo is a struct, so the local copy holding the absolute path must be
				// stored back, or the change would be lost.
				archives[ i ] = archiveSetting;
			}
			
			// Counting needs a full directory walk, so it is done only when someone listens for
			// progress.
			if ( progressListener != null )
			{
				processedFiles = 0;
				totalFiles = 0;
				
				//count the total number of file to process
				for( int i = 0; i < archives.Length; ++i )
				{
					ArchiveInfo archiveSetting = archives[ i ];					
					
					// Each folder in the pipe-separated list is counted separately. For example,
					// "a|b" with 5 and 7 files gives totalFiles 12.
					foreach( string folderPath in archiveSetting.sourceFolderPaths.Split( '|' ) )
					{
						totalFiles += FolderContentsCount( folderPath );
					}
				}
				
				fz = new FastZip( new FastZipEvents( ) { ProcessFile = ProcessFileMethod } );
			}
			else
			{
				fz = new FastZip();
			}

			for( int i = 0; i < archives.Length; ++i )
			{
				ArchiveInfo archiveSetting = archives[ i ];
				bool archiveCreated = false;
				
				foreach( string folderPath in archiveSetting.sourceFolderPaths.Split( '|' ) )
				{	
					DirectoryInfo folder = new DirectoryInfo( folderPath );
					
					if (!folder.Exists)
					{
						// A missing source folder aborts the run with IOException, and archives
						// written earlier in the loop are left in place.
						throw new IOException( "Invalid folder " + folderPath );
					}
					
					fz.CreateEmptyDirectories = false;
					
					try
					{
						if ( !archiveCreated )
						{
							// Recurses into subfolders with no name filter. Empty folders get no
							// entries because CreateEmptyDirectories is false.
							fz.CreateZip( archiveSetting.destinationArchivePath, folder.FullName, true, null );
							archiveCreated = true;
						}
						else
						{
							// FastZip always writes a new archive, so each later folder's files are
							// added to the one already written, named relative to their own folder
							// as FastZip names them, and counted for progress the same way.
							using ( ZipFile zip = new ZipFile( archiveSetting.destinationArchivePath ) )
							{
								zip.BeginUpdate();
								foreach( string file in Directory.GetFiles( folder.FullName, "*", SearchOption.AllDirectories ) )
								{
									if ( progressListener != null ) ProcessFileMethod( this, new ScanEventArgs( file ) );
									zip.Add( file, Path.GetRelativePath( folder.FullName, file ) );
								}
								zip.CommitUpdate();
							}
						}
					}
					catch( Exception e )
					{
						Debug.LogError( "ZipFileCreator.CompressFiles - error compressing " + archiveSetting.destinationArchivePath +
						                " to " + folder.FullName );
						throw e;
					}
				}
			}
			
			// Catches a cancel that arrived after the last per-file callback, or during a run with
			// no listener, since nothing checked Running then.
			if ( !Running ) 
			{
				throw new OperationCanceledException( "Zip creation canceled" );
			}
			
			return ProcessDoneResult.OK;
			}
			finally
			{
				Running = false;
			}
		}
		
		//this gets called when processing each file
		private void ProcessFileMethod( object sender, ScanEventArgs args )
		{
			// The counter is pre-incremented, so the first file reports 1/total and the last
			// reports exactly 1. For example, file 3 of 12 gives 0.25.
			this.progressListener(++processedFiles / ( float )totalFiles );
			
			if ( !Running ) 
			{
				// Checked after reporting, so the listener still sees the file during which the
				// cancel was noticed.
				args.ContinueRunning = false;
				throw new OperationCanceledException( "Zip creation canceled" );
			}
		}
		
		private int FolderContentsCount( string path )
		{
			// Counts files recursively, not folders, to match FastZip's one callback per file. For
			// example, 2 files plus a subfolder holding 3 gives 5.
			int count = Directory.GetFiles( path ).Length;
			
			foreach( string dir in Directory.GetDirectories( path ) )
			{
				count += FolderContentsCount( dir );
			}
			return count;
		}
		
		public static void CreateZip( FileInfo zipFile, string text, string fileName, List<FileInfo> extraFiles = null )
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes( text );
			
			CreateZip( zipFile, bytes, fileName, extraFiles );
		}
		
		public static void CreateZip( FileInfo zipFile, byte[] bytes, string fileName, List<FileInfo> extraFiles = null )
		{
			DirectoryInfo destinationFolder = zipFile.Directory;
			
			// Only the immediate parent is checked, but Create also makes any missing ancestor
			// folders.
			if (!destinationFolder.Exists)
			{
				destinationFolder.Create();
			}
			
			try
			{
				using (MemoryStream memStream = new MemoryStream(bytes, 0 , bytes.Length))
				{
					using (FileStream outputStream = new FileStream(zipFile.FullName, FileMode.Create))
					{
						using (ZipOutputStream zipStream = new ZipOutputStream(outputStream))
						{
							// Level 9 is the strongest deflate setting, trading speed for size.
							zipStream.SetLevel(9);
							
							ZipEntry newEntry = new ZipEntry(fileName);
							newEntry.DateTime = System.DateTime.Now;
							
							zipStream.PutNextEntry(newEntry);
							
							StreamUtils.Copy(memStream, zipStream, new byte[4096]);
							zipStream.CloseEntry();
							
							if ( extraFiles != null )
							{
								foreach( FileInfo file in extraFiles )
								{
									// Extra files go in flat under their bare file name, so two
									// files with the same name produce duplicate entries.
									ZipEntry extraEntry = new ZipEntry( Path.GetFileName( file.FullName ) );
									extraEntry.DateTime = System.DateTime.Now;
									zipStream.PutNextEntry( extraEntry );
									
									using (FileStream fs = file.OpenRead())
									{
										StreamUtils.Copy(fs, zipStream, new byte[4096]);
									}
									zipStream.CloseEntry();
								}
							}
							
							// The FileStream is closed by its own using block, so the zip stream
							// is told not to close it when disposed.
							zipStream.IsStreamOwner = false;
						}
					}
				}
				
				// Updates the caller's FileInfo so that Exists and Length reflect the new archive.
				zipFile.Refresh();
			}
			catch( IOException e )
			{
				// IO errors are handed to FileOperations.CheckDiskFullException, and other
				// exception types pass out unchanged.
				FileOperations.CheckDiskFullException( e );
			}
		}
		
		/// <summary>
		/// Create a ZIP file out of a folder and its contents
		/// </summary>
		/// <param name="zipFileName">The ZIP file to create</param>
		/// <param name="sourceFolder">The folder which is to be zipped</param>
		/// <param name="fileNameFilter">Predicate which returns true if the FileInfo is to go in the ZIP</param>
		/// <param name="folderNameFilter">Predicate which return true if the folder path is to go in the ZIP</param>
		public static bool CreateZip(string zipFileName, string sourceFolder, Predicate<FileInfo> fileNameFilter = null, Predicate<string> folderNameFilter = null )
		{
			// On any failure this logs and returns false instead of throwing, and a partly written
			// file may remain.
			try
			{
				using (FileStream fsOut = File.Create( zipFileName  ))
				{
					using ( ZipOutputStream zipStream = new ZipOutputStream( fsOut ) )
					{
						//Compression level (of 9)
						zipStream.SetLevel( 9);
						
						zipStream.Password = null;
						// The offset strips the source folder prefix. For example, C:\data has
						// length 7, plus 1 for the separator, so C:\data\a\b.txt becomes a\b.txt.
						int folderOffset = sourceFolder.Length + ( sourceFolder.EndsWith("\\") ? 0 : 1 );
						
						CompressFolder( sourceFolder, zipStream, folderOffset, fileNameFilter, folderNameFilter );
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError( "Failed to write ZIP " + zipFileName + ", exception: " + e );
				Debug.LogException( e );
				
				return false;
			}
			
			return true;
		}
		
		private static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset, Predicate<FileInfo> fileNameFilter, Predicate<string> folderNameFilter )
		{
			foreach ( string file in Directory.GetFiles( path ) )
			{
				FileInfo fileInfo = new FileInfo( file );
				
				if ( fileNameFilter == null || fileNameFilter( fileInfo ) )
				{
					// CleanName turns the relative path into zip entry form, with forward slashes.
					ZipEntry entry = new ZipEntry( ZipEntry.CleanName( file.Substring( folderOffset ) ) );
					entry.DateTime = fileInfo.LastWriteTime;
					entry.Size = fileInfo.Length;
					
					zipStream.PutNextEntry( entry );
					
					byte[ ] buffer = new byte[ 4096 ];
					
					using ( FileStream fs = File.OpenRead( file ) )
					{
						// Using a fixed size buffer here makes no noticeable difference for output
						// but keeps a lid on memory usage.
						ICSharpCode.SharpZipLib.Core.StreamUtils.Copy( fs, zipStream, buffer );
					}
					
					zipStream.CloseEntry();
				}
			}
			
			foreach ( string subFolder in Directory.GetDirectories( path ) )
			{
				// A folder that fails the filter is skipped with all its contents, even files that
				// the file filter would accept.
				if ( folderNameFilter == null || folderNameFilter( subFolder ) )
				{
					CompressFolder( subFolder, zipStream, folderOffset, fileNameFilter, folderNameFilter );
				}
			}
		}
	}
}
