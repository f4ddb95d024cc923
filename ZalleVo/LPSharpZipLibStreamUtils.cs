/*
 * Static helpers that zip one stream or file into a new MemoryStream and read zip data back out of
 * files or streams. The unzip methods take either the first entry or the first entry whose full
 * name matches, ignoring case. They write it to a stream or a file, or write every file entry flat
 * into a folder. An empty password leaves the library's Password unset; any other value is applied
 * before the first entry is read. All byte copying except in ZipFileToStream goes through
 * CopyStream.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ZalleVo
{
    public sealed class LPSharpZipLibStreamUtils {
		/// <summary>
		/// Writes one entry into pdststream and finishes the archive, leaving pdststream open.
		/// </summary>
		public static MemoryStream AppendStreamToZipStream(Stream psrcstream, MemoryStream pdststream, string pzipentryname) {
			// No level or password is set, so the library defaults apply; the entry is written at
			// pdststream's current Position.
			var vZipstream = new ZipOutputStream(pdststream);

			// psrcstream must be seekable: it is rewound and its Length becomes the entry size.
			psrcstream.Position = 0;

			var vZipEntry = new ZipEntry(pzipentryname);
			vZipEntry.DateTime = DateTime.Now;
			vZipEntry.Size = psrcstream.Length;
			vZipstream.PutNextEntry(vZipEntry);
			CopyStream(psrcstream, vZipstream);
			// Afterwards pdststream's Position is at the end of the written data.
			vZipstream.Finish();
			
			return pdststream;
		}
        
		/// <summary>
		/// Zips the content of pInstream as one entry named pZipEntryname into a new MemoryStream.
		/// </summary>
		public static MemoryStream ZipStreamToStream(Stream pInstream, string pZipEntryname, ZipCompressionLevel pCompressionlevel, string pPassword) {
			var vOutMemStream = new MemoryStream();
			var vZipstream = new ZipOutputStream(vOutMemStream);

			try {
				vZipstream.SetLevel((int) pCompressionlevel);
				if(pPassword != "")
					vZipstream.Password = pPassword;
				pInstream.Position = 0;

				var vZipEntry = new ZipEntry(pZipEntryname);

				vZipEntry.DateTime = DateTime.Now;
				vZipEntry.Size = pInstream.Length;
				vZipstream.PutNextEntry(vZipEntry);

				CopyStream(pInstream, vZipstream);
			} finally {
				// Finish in the finally completes the archive even when the copy fails, and leaves
				// vOutMemStream open.
				vZipstream.Finish();
			}
			// The returned stream's Position is at its end; rewind before reading with Read,
			// though MakeSFX uses WriteTo and needs no rewind.
			return vOutMemStream;
		}
		
		/// <summary>
		/// Same as ZipStreamToStream, but the source is a file loaded into memory first through
		/// LPFunctions.LoadFileToMemoryStream.
		/// </summary>
		public static MemoryStream ZipFileToStream(string pFilename, string pZipEntryname, ZipCompressionLevel pCompressionlevel, string pPassword) {
			var vInputstream = LPFunctions.LoadFileToMemoryStream(pFilename);
			var vOutMemStream = new MemoryStream();
			var vZipstream = new ZipOutputStream(vOutMemStream);

			try {
				vZipstream.SetLevel((int) pCompressionlevel);
				if(pPassword != "")
					vZipstream.Password = pPassword;

				vInputstream.Position = 0;

				var vZipEntry = new ZipEntry(pZipEntryname);

				vZipEntry.DateTime = DateTime.Now;
				vZipEntry.Size = vInputstream.Length;
				vZipstream.PutNextEntry(vZipEntry);

				// MemoryStream.WriteTo sends the whole buffer regardless of Position, so this step
				// does not depend on the rewind above.
				vInputstream.WriteTo(vZipstream);
			} finally {
				vZipstream.Finish();
			}
			return vOutMemStream;
		}
		
		/// <summary>
		/// Copies only the first entry of the zip file to pOutStream; an archive with no entries
		/// writes nothing.
		/// </summary>
		public static void UnzipFileToStream(string pZipFilename, string pPassword, Stream pOutStream) {

			var vInput = (Stream) File.OpenRead(pZipFilename);
			
			var vZipInputstream = new ZipInputStream(vInput);

			try {
				if(pPassword != "")
					vZipInputstream.Password = pPassword;

				var vEntry = vZipInputstream.GetNextEntry();
				if(vEntry != null) {
					CopyStream(vZipInputstream, pOutStream);
				}
			} finally {
				vZipInputstream.Close();
				vZipInputstream = null;
			}
		}
		
		/// <summary>
		/// Copies the first entry whose full name equals pFileToExtract, ignoring case; with no
		/// match nothing is written and no exception is raised, unlike LPSharpZipLib.UnzipFile.
		/// </summary>
		public static void UnzipFileToStream(string pZipFilename, string pPassword, string pFileToExtract, Stream pOutStream) {

			var vInput = (Stream) File.OpenRead(pZipFilename);
			var vZipInputstream = new ZipInputStream(vInput);

			try {
				if(pPassword != "")
					vZipInputstream.Password = pPassword;

				var vEntry = vZipInputstream.GetNextEntry();
				while(vEntry != null) {
					if(vEntry.Name.ToLower() == pFileToExtract.ToLower()) {
						CopyStream(vZipInputstream, pOutStream);
						vZipInputstream.CloseEntry();
						break;
					} else {
						vZipInputstream.CloseEntry();
						vEntry = vZipInputstream.GetNextEntry();
					}
				}
			} finally {
				vZipInputstream.Close();
				vZipInputstream = null;
			}
		}
		
		/// <summary>
		/// Reads from pInStream's current Position and copies just the first entry.
		/// </summary>
		public static void UnzipStreamToStream(Stream pInStream, string pPassword, Stream pOutStream) {

			var vZipInputstream = new ZipInputStream(pInStream);

			try {
				if(pPassword != "")
					vZipInputstream.Password = pPassword;

				var vEntry = vZipInputstream.GetNextEntry();
				if(vEntry != null) {
					CopyStream(vZipInputstream, pOutStream);
				}
			} finally {
				vZipInputstream.Close();
				vZipInputstream = null;
			}
		}
		
		/// <summary>
		/// Same body as the Stream overload; an argument typed as MemoryStream selects this one at
		/// compile time.
		/// </summary>
		public static void UnzipStreamToStream(MemoryStream pInStream, string pPassword, Stream pOutStream) {

			var vZipInputstream = new ZipInputStream(pInStream);

			try {
				if(pPassword != "")
					vZipInputstream.Password = pPassword;

				var vEntry = vZipInputstream.GetNextEntry();
				if(vEntry != null) {
					CopyStream(vZipInputstream, pOutStream);
				}
			} finally {
				vZipInputstream.Close();
				vZipInputstream = null;
			}
		}
		
	    /// <summary>
	    /// Named-entry variant on a stream, with the same matching as the file-based overload.
	    /// </summary>
	    public static void UnzipStreamToStream(Stream pInStream, string pPassword, string pFileToExtract, Stream pOutStream) {

	        var vZipInputstream = new ZipInputStream(pInStream);
	        try {
	            if(pPassword != "")
	                vZipInputstream.Password = pPassword;

	            var vEntry = vZipInputstream.GetNextEntry();
	            while(vEntry != null) {
	                if(vEntry.Name.ToLower() == pFileToExtract.ToLower()) {
	                    CopyStream(vZipInputstream, pOutStream);
	                    vZipInputstream.CloseEntry();
	                    break;
	                } else {
	                    vZipInputstream.CloseEntry();
	                    vEntry = vZipInputstream.GetNextEntry();
	                }
	            }
	        } finally {
	            vZipInputstream.Close();
	            vZipInputstream = null;
	        }
	    }
	    
	    /// <summary>
	    /// Writes the first entry of the zip stream to pFilename after creating its folder;
	    /// pFilename therefore needs a folder part.
	    /// </summary>
	    public static void UnzipStreamToFile(Stream pInStream, string pPassword, string pFilename) {

	        var vZipInputstream = new ZipInputStream(pInStream);

	        try {
	            Directory.CreateDirectory(Path.GetDirectoryName(pFilename));
	            // The file is created and truncated before any entry is read, so zip data without
	            // entries leaves an empty file; FileShare.None blocks other openers while it is
	            // written.
	            FileStream vOutStream = new FileStream(pFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
	            try {
	                if(pPassword != "")
	                    vZipInputstream.Password = pPassword;

	                var vEntry = vZipInputstream.GetNextEntry();
	                if(vEntry != null) {
	                    CopyStream(vZipInputstream, vOutStream);
	                }
	            } finally {
	                vOutStream.Close();
	                vOutStream = null;
	            }
	        } finally {
	            vZipInputstream.Close();
	            vZipInputstream = null;
	        }
	    }
	    
		/// <summary>
		/// Writes every file entry flat into pUnzipDir, skipping folder entries; same-named files
		/// from different folders overwrite each other, and unlike UnzipAllFiles nothing is
		/// recorded or timed.
		/// </summary>
		public static void UnzipStreamToFiles(Stream pInStream, string pPassword, string pUnzipDir) {
			Directory.CreateDirectory(pUnzipDir);

			var vZipInputstream = new ZipInputStream(pInStream);

			try {
				if(pPassword != "")
					vZipInputstream.Password = pPassword;

				FileStream vOutStream;

				ZipEntry vEntry;

				while((vEntry = vZipInputstream.GetNextEntry()) != null) {
					if(vEntry.IsDirectory == false) {
						vOutStream = new FileStream(Path.Combine(pUnzipDir, Path.GetFileName(vEntry.Name)), FileMode.Create, FileAccess.ReadWrite, FileShare.None);

						try {
							CopyStream(vZipInputstream, vOutStream);
						} finally {
							vOutStream.Close();
						}
					}
				}
			} finally {
				vZipInputstream.Close();
			}
		}
	
		/// <summary>
		/// Copies 4096 bytes at a time until Read returns 0, then flushes pOutStream; neither
		/// stream is closed or rewound.
		/// </summary>
		public static void CopyStream(Stream pInStream, Stream pOutStream) {
			const int vBuffersize = 4096;
			var vData = new byte[vBuffersize];
			var rsize = 1;

			while(rsize > 0) {
				rsize = pInStream.Read(vData, 0, vData.Length);
				pOutStream.Write(vData, 0, rsize);
			}
			pOutStream.Flush();
		}
    }
}
