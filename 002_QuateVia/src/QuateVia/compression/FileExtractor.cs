/*
 * Unpacks zip archives into folders with SharpZipLib FastZip, and reads a single entry of an
 * archive as text. ExtractFiles shares the listener, counters and Running flag with
 * ProcessFileMethod, which FastZip calls for each entry. Clearing Running from outside cancels a
 * run, and only one run per instance may be active at a time.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using UnityEngine;

namespace QuateVia.compression
{
	public delegate void ExtractionProgressDelegate( float progress );
	
	public class ZipFileExtractor
	{
		//Used to fix how SharpZipLibrary handles filenames. Without this filenames with unicode characters (ä,ö etc.) will crash SharpZipLibrary
		static ZipFileExtractor() { ZipConstants.DefaultCodePage = 65001; }
		
		private ExtractionProgressDelegate progressListener;		
		private long totalFiles;
		private long processedFiles;
		
		/// <summary>
		/// Cleared by other code to cancel. A second ExtractFiles call made while it is true
		/// throws.
		/// </summary>
		public bool Running { get; set; }
		
		public void ExtractFiles( ExtractionProgressDelegate progressListener, params ExtractInfo[] extractInfos )
		{
			if ( Running ) 
			{
				throw new System.InvalidOperationException( "ZipFileExtractor already running!" );
			}
			
			Running = true;
			try
			{
			
			totalFiles = 0;
			processedFiles = 0;
			
			this.progressListener = progressListener;
			
			FastZip fz = null;
			
			if ( progressListener != null )
			{
				fz = new FastZip( new FastZipEvents( ) { ProcessFile = ProcessFileMethod } );				
				
				//racalculate how many zip entries our operations will process
				foreach( ExtractInfo extractInfo in extractInfos )
				{
					// Each archive is opened here just to read its entry count. For example,
					// archives of 4 and 6 entries give a totalFiles of 10.
					ZipFile zip = new ZipFile( extractInfo.archiveFile );
					
					totalFiles += zip.Count;
					zip.Close();
				}
			}
			else
			{
				fz = new FastZip();
			}
			
			foreach( ExtractInfo extractInfo in extractInfos )
			{
				//create destination folder if it doesn't exist
				if (!Directory.Exists( extractInfo.destinationDir ) )
				{
					Directory.CreateDirectory( extractInfo.destinationDir );
				}
				
				fz.ExtractZip( extractInfo.archiveFile, extractInfo.destinationDir, null );
			}
			
			// Catches a cancel set after the last entry callback, or during a run with no
			// listener, since such a run never checks Running.
			if ( !Running ) 
			{
				throw new OperationCanceledException( "Zip extraction canceled" );
			}
			
			Running = false;
			}
			catch
			{
				Running = false;
				throw;
			}
		}
		
		//this gets called when processing each individual zip entry
		private void ProcessFileMethod( object sender, ScanEventArgs args )
		{
			// Pre-incremented, so the fifth of 10 entries reports 0.5.
			this.progressListener(++processedFiles / ( float )totalFiles );
			
			if ( !Running ) 
			{
				args.ContinueRunning = false;
				throw new OperationCanceledException( "Zip extraction canceled" );
			}
		}
		
		/// <summary>
		/// Reads the content of a single zip entry to a string
		/// </summary>
		/// <param name="file">the zipfile</param>
		/// <param name="entryName">name of the zip entry to read as a string</param>
		/// <returns>the content of the zip entry as a string</returns>
		public static string ReadZipAsString( FileInfo file, string entryName )
		{
			string contents = null;
			
			// The finally block closes the archive and its file even when the entry lookup or the
			// read throws.
			ZipFile zipFile = new ZipFile( file.FullName );
			try
			{
				zipFile.IsStreamOwner = false;
				ZipEntry zipEntry = zipFile.GetEntry( entryName );
				
				using (Stream listProgressStream = zipFile.GetInputStream( zipEntry ) )
				{
					// StreamReader decodes as UTF-8 by default and honours a byte order mark.
					using (StreamReader sr = new StreamReader( listProgressStream ) )
					{
						contents = sr.ReadToEnd();
						sr.Close();
					}
				}
			}
			finally
			{
				zipFile.IsStreamOwner = true; // Makes close also shut the underlying stream
				zipFile.Close(); // Ensures we release resources
				zipFile = null;
			}
			
			return contents;
		}
	}
}
