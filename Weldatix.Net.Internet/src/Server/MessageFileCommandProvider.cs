/*
 * Serves file-system commands that arrive as FileCommandMessage on a connection. OnReceive
 * branches on CommandType, reads its inputs by position from Args, does the work with System.IO
 * and the FileSync, FileVersionManager and DirInfo helpers, and answers with the matching response
 * through conn.Send. Failures get no reply; they leave OnReceive as exceptions. A command type
 * that matches no branch gets no reply either. FileVersionChanged is raised after a successful
 * patch, and GetCustomFileListInfo supplies the answer for the custom listing command.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using Weldatix.Net.Internet.Messages;
using log4net;
using Weldatix.IO;
using Directory = System.IO.Directory;

namespace Weldatix.Net.Internet.Server
{
	public class MessageFileCommandProvider
	{
		protected static ILog log= LogManager.GetLogger( "MessageFileCommandProvider" );

		/// <summary>
		/// Raised with the path of the file whose content a patch has just changed.
		/// </summary>
		private MessageFileCommandProviderFileHandler fileVersionChangedHandler;
		/// <summary>
		/// Handler that answers CustomFileListInfo commands.
		/// </summary>
		private MessageFileCommandProviderGetCustomFileListInfoHandler getCustomFileListInfoHandler;

		public event MessageFileCommandProviderFileHandler FileVersionChanged
		{
			add { lock (this) this.fileVersionChangedHandler+= value; }
			remove { lock (this) this.fileVersionChangedHandler-= value; }
		}

		public event MessageFileCommandProviderGetCustomFileListInfoHandler GetCustomFileListInfo
		{
			add { lock (this) this.getCustomFileListInfoHandler+= value; }
			remove { lock (this) this.getCustomFileListInfoHandler-= value; }
		}

		public MessageFileCommandProvider()
		{
		}
		
		public void OnReceive( MessageConnection conn, FileCommandMessage fileCmd )
		{
			if( fileCmd.CommandType == FileCommandMessageType.DIR_FullInfo )
			{
				string path= fileCmd.Args[ 0 ];

				string searchPattern= fileCmd.Args[ 1 ];

				string callerCulture= fileCmd.Args[ 2 ];
				
				// An optional fourth argument of "1" lets a missing directory be created, but only
				// one level deep: with path a\b and a existing, a\b is created; if a is missing
				// too, FileNotFoundException is thrown just as without the flag.
				bool checkExists= false;
				if( fileCmd.Args.Length >= 4 )
					checkExists= fileCmd.Args[ 3 ] == "1";

				if( !Directory.Exists( path ) )
				{
					if( checkExists )
					{
						if( !Directory.Exists( Path.GetDirectoryName( path ) ) )
							throw new FileNotFoundException( path );
						Directory.CreateDirectory( path );
					}
					else
						throw new FileNotFoundException( path );
				}
				DirInfo dirInfo= new DirInfo( path, searchPattern, callerCulture );
				conn.Send( FileCommandMessage.DirFullInfoResponse( fileCmd, dirInfo ) ); 
			}
			else  if( fileCmd.CommandType == FileCommandMessageType.Backup )
			{
				string file= fileCmd.Args[ 0 ];

				// Remove any leftover delta for this file before taking the new backup.
				if( File.Exists( file + XDelta.DeltaFileExtension ) )
				{
					File.SetAttributes( file + XDelta.DeltaFileExtension, FileAttributes.Normal );
					FileSync.Delete( file + XDelta.DeltaFileExtension );
				}

				// The previous backup was left read-only by this branch, so the flag is cleared
				// first so the overwrite is not blocked; the fresh backup is made read-only again.
				if( File.Exists( file + "~" ) )
				{
					File.SetAttributes( file + "~", FileAttributes.Normal );
					FileSync.Copy( file, file + "~", true );
					File.SetAttributes( file + "~", FileAttributes.ReadOnly );
				}
				else
				{
					FileSync.Copy( file, file + "~", true );
					File.SetAttributes( file + "~", FileAttributes.ReadOnly );
				}

				conn.Send( FileCommandMessage.BackupResponse( fileCmd, file ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.UpdateVersion )
			{
				string patchFile;
				string file= fileCmd.Args[ 1 ];

				// When deltas of both versions exist next to the file, the V_3 delta is used
				// rather than the V_1 delta.
				if( File.Exists( file + XDelta.GetDeltaFileExtension( XDeltaVersion.V_3) ) )
					patchFile= file + XDelta.GetDeltaFileExtension( XDeltaVersion.V_3 );
				else if( File.Exists( file + XDelta.GetDeltaFileExtension( XDeltaVersion.V_1 ) ) )
					patchFile = file + XDelta.GetDeltaFileExtension( XDeltaVersion.V_1 );
				else
					patchFile = null;

				if( File.Exists( file ) && patchFile != null )
				{
					log.Info( "Aplying delta : " + patchFile );
					try
					{
						FileVersionManager.BackupVersion( file );
						FileVersionManager.PatchFile( file, patchFile );

						// Status returned to the caller is 0 when the hashes match or none were
						// sent. A mismatch gives 1 for the final hash (Args[4]), 2 for the delta
						// (Args[3]) and 3 for the original (Args[2]). The checks run in that order
						// and each overwrites the last, so if the final and original hashes both
						// differ, the reply carries 3.
						int status= 0;
				
						//  check if hash is correct
						if( fileCmd.Args.Length >= 5 )
						{
							// Direttpry in cui sta il file fisico
							DirInfo dirInfo= new DirInfo( Path.GetDirectoryName( file ), "*.*", "");

							string md5Original;
							string md5Delta;
							string md5Final;

							// Recupero gli md5 degli involved file
							dirInfo.GetDletaFileHashes( Path.GetFileName( file ), out md5Original, out md5Delta, out md5Final );

							if( fileCmd.Args[ 4 ] != md5Final )
							{
								log.Error( "Wrong hash after delta operation: "+ file+" clientHash: "+ fileCmd.Args[ 4 ] + " localHash: " + md5Final );
								status = 1;
							}

							if( fileCmd.Args[ 3 ] != md5Delta )
							{
								log.Error( "Wrong delta hash: "+ patchFile+" clientHash: "+ fileCmd.Args[ 3 ] + " localHash: " + md5Delta );
								status = 2;
							}

							if( fileCmd.Args[ 2 ] != md5Original )
							{
								log.Error( "Wrong backup file hash: " + file + "~"+ " clientHash: "+ fileCmd.Args[ 2 ] + " localHash: " + md5Original );
								status = 3;
							}
						}

						// This step is reached whatever the status: a hash mismatch is only
						// reported in the reply and does not stop the clean-up or the
						// FileVersionChanged event.
						FileVersionManager.ClearVersion( file, true );

						if( this.fileVersionChangedHandler != null )
							this.fileVersionChangedHandler( file );

						// Args[0] and Args[1] are echoed back in the reply.
						conn.Send( FileCommandMessage.UpdateVersionResponse( fileCmd, fileCmd.Args[ 0 ], fileCmd.Args[ 1 ], status ) ); 
						return;
					}
					catch( Exception exc )
					{
						log.Error( exc.ToString() );
						// The delta that failed is deleted so it is not applied again; an error
						// while deleting it is swallowed so the original failure is the one
						// rethrown.
						try
						{
							if( File.Exists( patchFile ) )
								FileSync.Delete( patchFile );
						}
						catch( Exception )
						{}
						throw new MessageException( exc.ToString() );
					}
				}
				else
					throw new MessageException( "Cannot patch file: " + file );

			}
			else if( fileCmd.CommandType == FileCommandMessageType.UpdateVersion2 )
			{
				// Unlike UpdateVersion, the caller names the base, output and delta files
				// explicitly, no hash check is made, the status is always 0, and the event
				// receives the restored file rather than the base.
				string file= fileCmd.Args[ 0 ];// base
				string file2= fileCmd.Args[ 1 ];// file to be restored
				string patchFile= fileCmd.Args[ 2 ];// delta file

				if( File.Exists( file ) && File.Exists( patchFile ) )
				{
					log.Info( "Aplying delta : " + patchFile );
					try
					{
						FileVersionManager.PatchFile( file, file2, patchFile );

						if( this.fileVersionChangedHandler != null )
							this.fileVersionChangedHandler( file2 );

						conn.Send( FileCommandMessage.UpdateVersionResponse( fileCmd, fileCmd.Args[ 0 ], fileCmd.Args[ 1 ], 0 ) ); 
						return;
					}
					catch( Exception exc )
					{
						log.Error( exc.ToString() );
						try
						{
							if( File.Exists( patchFile ) )
								FileSync.Delete( patchFile );
						}
						catch( Exception )
						{}
						throw new MessageException( exc.ToString() );
					}
				}
				else
					throw new MessageException( "Cannot patch file: " + file );
			}
			else if( fileCmd.CommandType == FileCommandMessageType.FileInfo )
			{
				string path= fileCmd.Args[ 0 ];
				string callerCulture= fileCmd.Args[ 1 ];
				if( !Directory.Exists( path ) )
					throw new FileNotFoundException( path );

				DirInfoFile dirInfoFile= new DirInfoFile( path, callerCulture );
				conn.Send( FileCommandMessage.FileInfoResponse( fileCmd, dirInfoFile ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.DeleteFile )
			{
				string path= fileCmd.Args[ 0 ];

				FileSync.Delete( path );

				conn.Send( FileCommandMessage.DeleteFileResponse( fileCmd ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.SubdirsInfo )
			{
				string path= fileCmd.Args[ 0 ];

				SubdirsInfo subdirsInfo= new SubdirsInfo( path );

				conn.Send( FileCommandMessage.SubdirsInfoResponse( fileCmd, subdirsInfo ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.DirExists )
			{
				string path= fileCmd.Args[ 0 ];

				conn.Send( FileCommandMessage.DirExistRespons( fileCmd, Directory.Exists( path ) ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.CreateDir )
			{
				string path= fileCmd.Args[ 0 ];

				Directory.CreateDirectory( path );

				conn.Send( FileCommandMessage.CreateDirResponse( fileCmd ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.CreateDirRecursive )
			{
				string path= fileCmd.Args[ 0 ];

				CreateDirRek( path );
				
				conn.Send( FileCommandMessage.CreateDirRecursiveResponse( fileCmd ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.DeleteDir )
			{
				string path= fileCmd.Args[ 0 ];

				// The delete is recursive, so the directory's files and subdirectories are removed
				// with it.
				Directory.Delete( path, true );
			
				conn.Send( FileCommandMessage.DeleteDirResponse( fileCmd ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.CopyFile )
			{
				string source= fileCmd.Args[ 0 ];
				string destination= fileCmd.Args[ 1 ];
				// File.Copy is called without overwrite, so an existing destination makes it
				// throw.
				File.Copy( source, destination );
				
				conn.Send( FileCommandMessage.DeleteDirResponse( fileCmd ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.MoveFile )
			{
				string source= fileCmd.Args[ 0 ];
				string destination= fileCmd.Args[ 1 ];
				// File.Move also throws when the destination already exists.
				File.Move( source, destination );
				
				conn.Send( FileCommandMessage.DeleteDirResponse( fileCmd ) ); 
			}
			else if( fileCmd.CommandType == FileCommandMessageType.CustomFileListInfo )
			{
				// The whole Args array goes to the GetCustomFileListInfo handler, and the strings
				// it returns form the reply.
				string[] args=
					this.getCustomFileListInfoHandler( fileCmd.Args ); 

				conn.Send( FileCommandMessage.CustomFileListInfoResponse( fileCmd, args ) ); 
			}
		}

		/// <summary>
		/// For a\b\c where only a exists, the calls recurse to a\b and then to a, which exists and
		/// stops the recursion; unwinding then creates a\b and after it a\b\c.
		/// </summary>
		private void CreateDirRek( string path )
		{
			// Ricorsione su directory padre, fino ad arrivare ad una di esse esistente
			// poi le creo tutte dall'alto in basso
			DirectoryInfo directoryInfo= new DirectoryInfo( path );
			if( !directoryInfo.Exists )
			{
				this.CreateDirRek( directoryInfo.Parent.FullName ); // Attento a radice, parent == null!
				Directory.CreateDirectory( path );
			}
		}
	}
}
