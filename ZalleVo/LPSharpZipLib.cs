/*
 * Wraps SharpZipLib for zip, BZip2 and GZip work on files and in-memory streams. Static helpers
 * test whether a file or stream opens as a zip, and call FastZip. Others build a self-extracting
 * stream by putting the bytes of ZipSFX.ZipSFX_old in front of zip bytes, and mail that result as
 * an attachment. An instance first collects paths through the Add methods. Zip then writes them
 * flat into ZipFilename with the shared CompressionLevel and Password, while UnzipFile and
 * UnzipAllFiles read ZipFilename into UnzipToDirectory and record each written path. ZipFilename,
 * and UnzipToDirectory for extracting, must be set before those methods run.
 */
using System;
using System.IO;
using System.Collections;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Tar;
using ZalleVo;

using LZSharpLibPakkers;

namespace ZalleVo
{

    public class LPSharpZipLib {
	
	    /// <summary>
	    /// Reports whether the first entry header of the file can be read, with pPassword applied
	    /// when it is not empty; any exception from that read yields false.
	    /// </summary>
	    public static bool IsZipFile(string pZipFilename, string pPassword) {
	        // Opened outside the try, so a missing or locked file throws to the caller instead of
	        // returning false.
	        var vInput = File.OpenRead(pZipFilename);
	
	        var vZipInputstream = new ZipInputStream(vInput);
	
	        try {
	            if(pPassword != "")
	                vZipInputstream.Password = pPassword;
	
	            vZipInputstream.GetNextEntry();
	            return true;
	        } catch(Exception ex) {
	            return false;
	        } finally {
	            vZipInputstream.Close();
	            vZipInputstream = null;
	        }
	    }
	    
	    /// <summary>
	    /// Same test on a caller's stream, read from its current Position; the ZipInputStream is
	    /// not closed, so the stream stays open but its Position has moved on and it must be
	    /// rewound before reuse.
	    /// </summary>
	    public static bool IsZipFile(MemoryStream inputStream, string pPassword) {

	        var vZipInputstream = new ZipInputStream(inputStream);
	
	        try {
	            if(pPassword != "")
	                vZipInputstream.Password = pPassword;
	
	            vZipInputstream.GetNextEntry();
	            return true;
	        } catch(Exception ex) {
	            return false;
	        } 
	    }
	    
		/// <summary>
		/// Zips the files of pSourceDir into pZipFilename through FastZip; pFileFilter follows
		/// FastZip's filter syntax, not the wildcard form that AddDirectoryToZip takes.
		/// </summary>
		public static void FastZip(string pZipFilename, string pSourceDir, bool pRecurseDir, string pFileFilter) {
			FastZip v_FastZip = new FastZip();
			v_FastZip.CreateZip(pZipFilename, pSourceDir, pRecurseDir, pFileFilter);
		}
		
		public static void FastUnzip(string pZipFilename, string pTargetDir, string pFileFilter) {
			var v_Fastzip = new FastZip();
			v_Fastzip.ExtractZip(pZipFilename, pTargetDir, pFileFilter);
		}

		/// <summary>
		/// Builds one in-memory stream holding the bytes of ZipSFX.ZipSFX_old first and the zip
		/// bytes after them.
		/// </summary>
		public static MemoryStream MakeSFX(MemoryStream pZipStream) {
			var v_Reader = new MemoryStream(ZipSFX.ZipSFX_old);
			// Capacity is preset to the sum of both lengths, e.g. 40,000 + 12,000 = 52,000 bytes,
			// so the two writes below need no regrowth; both lengths must fit in an int.
			var v_ResultStream = new MemoryStream(((int) v_Reader.Length + (int) pZipStream.Length));

			// MemoryStream.WriteTo copies the whole buffer whatever the Position, so pZipStream
			// need not be rewound after it was written.
			v_Reader.WriteTo(v_ResultStream);
			pZipStream.WriteTo(v_ResultStream);
			v_Reader.Close();
			
			// The returned stream's Position is at its end; rewind it before reading it with Read.
			return v_ResultStream;
		}

		/// <summary>
		/// Zips one file into memory under pZipEntryname, wraps it with MakeSFX, and sends it as
		/// attachment pSFXattachmentname to one main recipient through LPBasicSmtp at server.
		/// </summary>
		public static void SendSFXasEmail(string server, string pInputFilename, string pZipEntryname, string pSFXattachmentname, ZipCompressionLevel pCompressionlevel, string pPassword,  string pToName, string pToAddress, string pFromName, string pFromAddress, string pSubject,  string pBody) {
			var v_AttachmentMs = LPSharpZipLibStreamUtils.ZipFileToStream(pInputFilename, pZipEntryname, pCompressionlevel, pPassword);

			var v_ResultStream = MakeSFX(v_AttachmentMs);

			try {
				var v_Mailer = new LPBasicSmtp();
				v_Mailer.Server = server;

				v_Mailer.Subject = pSubject;
				v_Mailer.Body = pBody;

				v_Mailer.SetSenderInfo(pFromName, pFromAddress);
				v_Mailer.AddRecipient(pToName,pToAddress, LPBasicSmtp.LPRecipient.Main);

				v_Mailer.AddAttachment(v_ResultStream, pSFXattachmentname, false); 
				
				v_Mailer.SendMail();
			} finally {
				if(v_AttachmentMs != null)
					v_AttachmentMs.Close();

				if(v_ResultStream != null)
					v_ResultStream.Close();
			}
		}
		
		#region  Variables...

		/// <summary>
		/// When true, CopyStream routes through CopyStreamBuffered.
		/// </summary>
		protected bool FUseBufferedStreams;
		protected ZipCompressionLevel FCompressionlevel;
		
		/// <summary>
		/// Paths queued by the Add methods and read by ZipFiles; duplicates are not filtered out.
		/// </summary>
		protected ArrayList FListOfFilesToZip;
		protected ArrayList FListOfFilesExtracted;
		
		protected string FZipFilename;
		protected string FUnzipToDirectory;
		protected string FPassword;
		
		protected bool FDeleteSourceFiles;
		/// <summary>
		/// Whole seconds, truncated; see SetExecutionTime.
		/// </summary>
		protected double FExecutionTime;
		#endregion

		#region  Properties...
		public bool UseBufferedStreams {
			get { return this.FUseBufferedStreams; } 
			set { this.FUseBufferedStreams = value; }
		}
		
		public double ExecutionTime {
			get { return this.FExecutionTime; }
		}

		public bool DeleteSourceFilesAfterZipping {
			get { return this.FDeleteSourceFiles; }
			set { this.FDeleteSourceFiles = value; }
			}

		public ZipCompressionLevel CompressionLevel {
			get { return this.FCompressionlevel; }
			set { this.FCompressionlevel = value; }
			}
		
		public string ZipFilename {
			get { return this.FZipFilename; }
			set { this.FZipFilename = value; }
			}

		public string UnzipToDirectory {
			get { return this.FUnzipToDirectory; }
			set { 
				this.FUnzipToDirectory = value;
				// Appends a trailing backslash when it is missing, so C:\out becomes C:\out\; an
				// empty or null value throws here because Substring needs at least one character.
				if(this.FUnzipToDirectory.Substring(this.FUnzipToDirectory.Length - 1, 1) != @"\")
					this.FUnzipToDirectory = this.FUnzipToDirectory + @"\";
			}
		}

		public string Password {
			get { return this.FPassword; }
			set { 
			// A blank or whitespace-only value stores null, which ZipFiles passes on as no
			// password; other values are stored untrimmed, and a null value throws on Trim.
			if(value.Trim()=="") {
					this.FPassword = null;
				} else {
					this.FPassword = value;
				}
			}
		}

		public static string GetWebRootDir {
			// AppDomain base directory with every forward slash turned into a backslash.
			get { return System.AppDomain.CurrentDomain.BaseDirectory.Replace(@"/",@"\"); }
		}

		/// <summary>
		/// Returns a copy, so changes the caller makes to it do not reach the internal list.
		/// </summary>
		public ArrayList ListOfFilesExtracted {
			get {
				var arr = new ArrayList();

				foreach(string s in this.FListOfFilesExtracted) {
					arr.Add(s);
				}
				return arr;
			}
		}

		/// <summary>
		/// Also a copy of the internal list.
		/// </summary>
		public ArrayList ListOfFilesToZip {
			get {
				var arr = new ArrayList();

				foreach(string s in this.FListOfFilesToZip) {
					arr.Add(s);
				}
				return arr;
			}
		}

		public double ZipFilesize { 
			get { 
				// Size in whole kilobytes: Length is a long, so /1024 truncates before the
				// conversion to double, e.g. 5,000 bytes gives 4; a missing file gives 0.
				if(File.Exists(this.FZipFilename) == true)
					return LPFunctions.GetFileInfo(this.FZipFilename).Length / 1024;
				else
					return 0;
			} 
		}
		#endregion
		
		#region  Methods...

		/// <summary>
		/// Defaults: Low compression, no password, source files kept, unbuffered copying, and two
		/// empty lists.
		/// </summary>
		public LPSharpZipLib() {
			this.FListOfFilesToZip = new ArrayList();
			this.FListOfFilesExtracted = new ArrayList();
			
			this.FCompressionlevel = ZipCompressionLevel.Low;
			
			this.FPassword = null;
			
			this.FListOfFilesToZip.Clear();
			this.FDeleteSourceFiles = false;
			this.FUseBufferedStreams = false;
		}
		
		public void AddFileToZip(string pFilename) {
			this.FListOfFilesToZip.Add(pFilename);
		}
		
		public void AddFilesToZip(string[] pListOfFiles) {
			foreach(string v_s in pListOfFiles) {
				this.FListOfFilesToZip.Add(v_s);
			}
		}
		
		public void AddFilesToZip(ArrayList pListOfFiles) {
			foreach(string s in pListOfFiles) {
				this.FListOfFilesToZip.Add(s);
			}
		}
		
		/// <summary>
		/// Queues the files directly in pDirectoryName, without subfolders; an empty pWildcard
		/// takes every file, otherwise it is passed to Directory.GetFiles as a search pattern such
		/// as *.txt.
		/// </summary>
		public void AddDirectoryToZip(string pDirectoryName, string pWildcard) {
			string[] vFileArray;

			if(pWildcard == "")
				vFileArray = Directory.GetFiles(pDirectoryName);
			else
				vFileArray = Directory.GetFiles(pDirectoryName, pWildcard);
			
			foreach(string vSingleFilename in vFileArray) {
				this.FListOfFilesToZip.Add(vSingleFilename);
			}
		}

		public void ClearListOfFilesToZip() {
			this.FListOfFilesToZip.Clear();
		}
		public void ClearListOfFilesExtracted() {
			this.FListOfFilesExtracted.Clear();
		}
		public void ClearPassword() {
			this.FPassword = null;
		}
		
		private void SetExecutionTime(long pStartTicks) {
			var vEndTicks = DateTime.Now.Ticks;

			// Tick difference divided by TicksPerSecond (10,000,000) in long arithmetic, so
			// 25,000,000 ticks gives 2 seconds and anything under one second gives 0.
			this.FExecutionTime = (vEndTicks - pStartTicks) / TimeSpan.TicksPerSecond;
		}

		/// <summary>
		/// Checks the name and the queue, writes the archive, and deletes the sources only after
		/// ZipFiles has succeeded.
		/// </summary>
		public void Zip() {
			// Both checks run before anything is created, so a failure here leaves no file behind.
			if(ZipFilename == "")
				throw new Exception(GetType().Name + ": Der er ikke angivet et navn på Zipfilen");

			if(FListOfFilesToZip.Count == 0)
				throw new Exception(GetType().Name + ": Der er ingen filer at pakke");

			// Creates the target folder first; ZipFilename therefore needs a folder part, since a
			// bare name gives an empty directory name that CreateDirectory rejects.
			Directory.CreateDirectory(Path.GetDirectoryName(this.FZipFilename));

			try {

				// The timer covers only ZipFiles, not the deletes.
				var vStart = DateTime.Now.Ticks;

				ZipFiles();

				SetExecutionTime(vStart);

				// Each delete failure is swallowed, so some sources may remain while the call
				// still succeeds.
				if(this.FDeleteSourceFiles == true) {
					foreach(string s in this.FListOfFilesToZip) {
						try {
							File.Delete(s);
						} catch(Exception ex) {
							//Do nothing at this time...
						}
					}
				}
			} catch(Exception ex) {
				// Any failure removes the partly written archive, if one exists, before
				// rethrowing.
				if(File.Exists(FZipFilename) == true)
					File.Delete(FZipFilename);
				throw ex;
			}
		}
		
		/// <summary>
		/// Writes each queued file as one entry into a new file at ZipFilename, overwriting any
		/// existing file there.
		/// </summary>
		private void ZipFiles() {
			FileStream inputStream = null;

			var vOutputFile = new ZipOutputStream(File.Create(this.FZipFilename));

			try {
				// The enum value is cast straight to the library's level number.
				vOutputFile.SetLevel((int)FCompressionlevel);
				// Null, the default, leaves the entries unencrypted.
				vOutputFile.Password = this.FPassword;
				ZipEntry vEntry;

				foreach(string vFile in this.FListOfFilesToZip) {
					inputStream = null;
					try {
						inputStream = File.OpenRead(vFile);
						inputStream.Position = 0;
					
						// Only the file name becomes the entry name, so folders are dropped:
						// C:\a\x.txt and C:\b\x.txt would both be stored as x.txt.
						vEntry = new ZipEntry(System.IO.Path.GetFileName(vFile));
						vEntry.DateTime = System.IO.File.GetLastWriteTime(vFile);
						// Copies the file's attributes and, above, its last write time onto the
						// entry.
						vEntry.ExternalFileAttributes = (int)System.IO.File.GetAttributes(vFile);
						vEntry.Size = inputStream.Length;

						vOutputFile.PutNextEntry(vEntry);
						CopyStream(inputStream, vOutputFile);
					} finally {
						if(inputStream != null)
							inputStream.Close();

						inputStream = null;
						vEntry = null;
					}
				}
			} finally {
				// Finish writes the archive's closing directory; it sits in the finally, so it
				// also runs after a failed entry, and Close then releases the file.
				vOutputFile.Finish();
				vOutputFile.Close();
			}
		}
		

		/// <summary>
		/// Extracts the first entry whose full name matches pFileToExtract, ignoring case, into
		/// UnzipToDirectory, and throws when none matches.
		/// </summary>
		public void UnzipFile(string pFileToExtract) {
			ZipEntry vEntry;
			string v_UnzipFilename;

			long vStart = 0;
			Directory.CreateDirectory(this.FUnzipToDirectory);
			// The list is cleared first, so afterwards it holds 0 or 1 paths and the Count check
			// below can tell success from a miss.
			this.ClearListOfFilesExtracted();
			var vZipInputstream = new ZipInputStream(File.OpenRead(this.FZipFilename));

			try {
				vZipInputstream.Password = this.FPassword;
				vEntry = vZipInputstream.GetNextEntry();
				while(vEntry != null) {
					// Matches the whole entry name including any folder part, e.g. docs/a.txt, not
					// just a.txt.
					if(vEntry.Name.ToLower() == pFileToExtract.ToLower()) {
						// The output keeps only the file name, placed directly in
						// UnzipToDirectory.
						v_UnzipFilename = Path.Combine(this.FUnzipToDirectory, Path.GetFileName(vEntry.Name));
						// ExecutionTime is set only when a match is extracted; a miss leaves the
						// earlier value.
						vStart = DateTime.Now.Ticks;
						UnzipFileStream(vZipInputstream, v_UnzipFilename);
						SetExecutionTime(vStart);
						this.FListOfFilesExtracted.Add(v_UnzipFilename);
						
						vZipInputstream.CloseEntry();
						break;
					} else {
						vZipInputstream.CloseEntry();
						vEntry = vZipInputstream.GetNextEntry();
					}
				}
				
				if(this.FListOfFilesExtracted.Count != 1)
					throw new Exception(GetType().Name + ".UnzipFile(): Den angivne fil kunne ikke udpakkes da den ikke fandtes i Zipfilen");
			} finally {
				vZipInputstream.Close();
				vZipInputstream = null;
			}
		}
		
		/// <summary>
		/// Extracts every file entry of ZipFilename flat into UnzipToDirectory, overwriting files
		/// of the same name, and records each written path.
		/// </summary>
		public void UnzipAllFiles() {
			ZipEntry vEntry;
			string vUnzipFilename;
			long vStart = 0;

		    Directory.CreateDirectory(this.FUnzipToDirectory);
			this.ClearListOfFilesExtracted();

			var vZipInputstream = new ZipInputStream(File.OpenRead(this.FZipFilename));

			try {
			    vZipInputstream.Password = this.FPassword;

				vEntry = vZipInputstream.GetNextEntry();
				
				// Timing starts after the first header is read and ends in the finally, so
				// ExecutionTime is updated even when extraction throws.
				vStart = DateTime.Now.Ticks;
				
				while(vEntry != null) {
					// A directory entry has no file of its own: the files are extracted flat.
					if(vEntry.IsDirectory) {
						vEntry = vZipInputstream.GetNextEntry();
						continue;
					}
					// Folder parts are dropped, so entries a/x.txt and b/x.txt both write
					// UnzipToDirectory\x.txt and the later one wins, while both paths are added to
					// the list.
					vUnzipFilename = Path.Combine(this.FUnzipToDirectory, Path.GetFileName(vEntry.Name));
					UnzipFileStream(vZipInputstream, vUnzipFilename);
					this.FListOfFilesExtracted.Add(vUnzipFilename);
					vEntry = vZipInputstream.GetNextEntry();
				}
			} finally {
				vZipInputstream.Close();
				vZipInputstream = null;
				SetExecutionTime(vStart);
			}
		}
		
		private void UnzipFileStream(ZipInputStream pZipStream, string pSaveToFilename) {
			// FileMode.Create truncates an existing file of that name.
			var vOutStream = new FileStream(pSaveToFilename, FileMode.Create);
			
			try {
				CopyStream(pZipStream, vOutStream);
			} finally {
				vOutStream.Close();
				vOutStream = null;
			}
		}
		
		/// <summary>
		/// Copies in 4096-byte reads until Read returns 0, e.g. 10,000 bytes arrive as 4096, 4096,
		/// 1808 and then 0; the final zero-length Write does nothing.
		/// </summary>
		private void CopyStream(Stream pInStream, Stream pOutStream) {
			if (this.FUseBufferedStreams)
				CopyStreamBuffered(pInStream, pOutStream);
			else {
				int vBuffersize = 4096;
				byte[] vData = new byte[4096];
				
	            int rSize = 1;
	            while (rSize > 0) {
	                rSize = pInStream.Read(vData, 0, vData.Length);
	                pOutStream.Write(vData, 0, rSize);
	            }
	        }
		}
		
		/// <summary>
		/// Same read loop as CopyStream, but through a BinaryReader and a BinaryWriter.
		/// </summary>
		private void CopyStreamBuffered(Stream sourceStream, Stream outputStream) {
			int vBuffersize = 4096;
			Byte[] vData = new byte[4096];
			BinaryReader vSource = new BinaryReader(sourceStream);
			BinaryWriter vTarget = new BinaryWriter(outputStream);
			int vSize = 1;
			try {
				while(vSize > 0) {
					vSize = vSource.Read(vData, 0, vData.Length);
					vTarget.Write(vData, 0, vSize);
				}
			} finally {
				// Flushed, not closed: the caller owns outputStream.
				vTarget.Flush();
			}
		}
		
		/// <summary>
		/// Compresses pIn into a new file pOut with BZip2; the true argument hands both streams to
		/// the library, which closes them when done.
		/// </summary>
		public void BZip2CompressFile(string pIn, string pOut) {
			var vInput = File.OpenRead(pIn);
			try {
				var vOutput = File.Create(pOut);
				BZip2.Compress(vInput, vOutput, true, 4096);
			} finally {
				vInput.Close();
				vInput = null;
			}
		}
		
		/// <summary>
		/// Decompresses pIn into pOut; the false argument leaves both streams open, so the finally
		/// flushes and closes them, the output only if it was created.
		/// </summary>
		public void BZip2DecompressFile(string pIn, string pOut) {
			var vInput = File.OpenRead(pIn);
			Stream vOutput = null;

			try {
				vOutput = File.Create(pOut);
				BZip2.Decompress(vInput, vOutput, false);
			} finally {
				if(vOutput != null) {
					vOutput.Flush();
					vOutput.Close();
					vOutput = null;
				}
				vInput.Close();
				vInput = null;
			}
		}
		
		/// <summary>
		/// Gzips the whole content of a seekable pInstream into a new MemoryStream.
		/// </summary>
		public static MemoryStream GZipStream(Stream pInstream) {
			const int vBuffersize = 4096;
			var v_GZIPStream = new MemoryStream();
			var outStream = new GZipOutputStream(v_GZIPStream);
			// The whole input is held in one array sized from Length cast to int, so it must fit
			// in memory and stay below int.MaxValue bytes.
			int i_Length = (int) pInstream.Length;
			var v_Buf = new byte[i_Length + 1];
			
			// Reads from the start whatever the caller's Position.
			pInstream.Position = 0;
			pInstream.Read(v_Buf, 0, i_Length);
			outStream.Write(v_Buf, 0, i_Length);
			outStream.Flush();
			// Finish writes the gzip trailer without closing v_GZIPStream, so it can be returned;
			// its Position is at the end and must be reset before reading.
			outStream.Finish();
			
			return v_GZIPStream;
		}
		
		#endregion
    }
}
