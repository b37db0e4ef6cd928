/*
 * Mirrors a local directory up to a server directory, sending whole files or version deltas.
 * OnStarting requests a full listing of remotePath. Its answer is handled while state is GetDir:
 * each file's local copy is compared by hash with the remote entry and with its last backup (a "~"
 * sibling or a row in localBackupDir's file.info) to choose a whole upload, a delta upload or
 * nothing. Uploads are keyed in operationMap by local path so that, in the SendFiles state, each
 * finished transfer finds its entry. A finished delta is followed by an UpdateVersion command, and
 * the server's answer drives local backup and version clearing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Weldatix.Net.Internet.Messages;
using Weldatix.Net.Internet;
using Weldatix.IO;

namespace Weldatix.Net.Internet.Client.Operators
{
    /// <summary>
    /// Makes an equals local or a server directory
    /// </summary>
    public class ServerFileDeltaMirrorOperator : ServerFileMirrorOperator
    {
        /// <summary>
        /// Empty means backups are looked up as "~" siblings inside localPath; otherwise each
        /// backup is read from this directory's file.info listing.
        /// </summary>
        string localBackupDir = "";
        /// <summary>
        /// Passed to the DirFullInfo request as its last argument.
        /// </summary>
        bool createRemoteDir=false;
        /// <summary>
        /// Maps each uploaded local path (whole file or delta file) to its comparison entry. It is
        /// filled in the GetDir step, read when a transfer ends and never cleared.
        /// </summary>
        System.Collections.Generic.Dictionary<string, ServerFileDeltaMirrorOperatorType> operationMap = new System.Collections.Generic.Dictionary<string, ServerFileDeltaMirrorOperatorType>();

        #region Constructors
        public ServerFileDeltaMirrorOperator(string localPath, string remotePath, string filter, bool clearLocal)
            : base(localPath, remotePath, filter, clearLocal)
        {
        }
        public ServerFileDeltaMirrorOperator(string localPath, string remotePath, string filter, bool clearLocal,bool createRemoteDir)
            : base(localPath, remotePath, filter, clearLocal)
        {
            this.createRemoteDir = createRemoteDir;
        }
        /// <summary>
        /// Chains to the five-argument constructor, then sets the backup directory.
        /// </summary>
        public ServerFileDeltaMirrorOperator(string localPath, string remotePath, string localBackupDir, string filter, bool clearLocal, bool createRemoteDir)
            : this( localPath,  remotePath,  filter,  clearLocal, createRemoteDir)
        {
            this.localBackupDir = localBackupDir;
        }
        #endregion
        #region Starting
        protected override void OnStarting()
        {
            // The state is set before the request goes out because the answer is only handled
            // while state is GetDir.
            state = ServerFileMirrorOperatorState.GetDir;
            Add(Weldatix.Net.Internet.Messages.FileCommandMessage.DirFullInfo(remotePath, filter, "",createRemoteDir));
        }

        #endregion

        #region New Request Received
        /// <summary>
        /// Returns true when the message was consumed, and false for anything not expected in the
        /// current state.
        /// </summary>
        protected override bool  OnReceived( MessageContext context, MessageRequest request)
        {
            

            if (state == ServerFileMirrorOperatorState.GetDir && request is MessageRequestQueryAnswer)
            {
                FileCommandMessage query = (FileCommandMessage)((MessageRequestQueryAnswer)request).Response;
                // Args[0] carries the serialized remote listing.
                remoteDir = DirInfo.FromSerial(query.Args[0]);
                localDir = new DirInfo(localPath, filter,"");

                // Collects every local file not ending in "~"; these are the candidates to compare
                // and send.
                ArrayList localTempFileToDelete = new ArrayList();
                foreach (DirInfoFile f in localDir)
                    if (!f.Name.EndsWith("~"))
                        localTempFileToDelete.Add(f);
                    else
                    {
                        // A "~" file is treated as the backup of the name without its last
                        // character; for "a.txt~" the check is on "a.txt".
                        string check = Path.Combine(localPath, f.Name);
                        if (!File.Exists(check.Substring(0, check.Length - 1)))
                        {
                            // Attributes are reset first because File.Delete fails on a read-only
                            // file.
                            File.SetAttributes(check, FileAttributes.Normal);
                            File.Delete(check);
                        }
                    }

                
                ArrayList sendFiles = new ArrayList();
                foreach (DirInfoFile localf in localTempFileToDelete)
                {
                    DirInfoFile backFile;
                    // With a backup directory set, backFile is always a new object built from that
                    // directory's file.info, so the null check below only matters for the "~"
                    // lookup.
                    if (this.localBackupDir != "")
                        backFile = new DirInfoFile(localBackupDir, localf.Name);
                    else
                        backFile = localDir[localf.Name + "~"];
                    // A missing "~" entry triggers one rescan of localPath and a second lookup, in
                    // case the listing changed after it was taken.
                    if (backFile == null)//changed locally
                    {
                        localDir = new DirInfo(localPath, filter,"");
                        if (this.localBackupDir != "")
                            backFile = new DirInfoFile(localBackupDir, localf.Name);
                        else
                            backFile = localDir[localf.Name + "~"];
                    }
                    DirInfoFile remotef = remoteDir[localf.Name];
                    // No remote entry means the file exists only locally, so it is sent whole.
                    if (remotef == null)//a local new file, send all
                    {
                        log.Debug("Server Delta, local file, no remote, send all: " + localf.Name);
                        sendFiles.Add(new ServerFileDeltaMirrorOperatorType(localf, remotef));
                        continue;
                    }
                    // Without a backup there is no base for a delta. Equal hashes mean nothing to
                    // do; otherwise the whole file goes, and the presence of the "~" file and the
                    // listing are logged for diagnosis.
                    if (backFile == null)
                    {
                        if (remotef.HashCode == localf.HashCode)
                        {//equals
                            log.Debug("Server Delta, files are equal: " + localf.Name);
                        }
                        else
                        {//no way to know what's changed
                            log.Debug("Server Delta, no local backup, send all: " + localf.Name);
                            if (File.Exists(Path.Combine(localPath, localf.Name + "~")))
                                log.Debug(Path.Combine(localPath, localf.Name + "~") + " Exist!!!");
                            else
                                log.Debug(Path.Combine(localPath, localf.Name + "~") + " Not Exist");

                            foreach (DirInfoFile tmps in localDir)
                                log.Debug(tmps.Name);

                            sendFiles.Add(new ServerFileDeltaMirrorOperatorType(localf, remotef));
                        }
                    }
                    else
                    {//backup is present
                        // With a backup, three hashes decide: local equals remote sends nothing,
                        // local equals backup sends whole, backup equals remote sends a delta, and
                        // any other mix sends whole.
                        if (remotef.HashCode == localf.HashCode)
                        {//equals
                            log.Debug("Server Delta, files are equal: " + localf.Name);
                        }
                        else
                        {
                            if (localf.HashCode == backFile.HashCode)
                            {//local version is a revert of remote...send all
                                log.Debug("Backup changed");
                                log.Debug("Send All local: " + localf.Name + " " + localf.Modified + " " + localf.Size + " " + localf.HashCode);
                                log.Debug("Send All localBack: " + backFile.Name + " " + backFile.Modified + " " + backFile.Size + " " + backFile.HashCode);
                                sendFiles.Add(new ServerFileDeltaMirrorOperatorType(localf, remotef));
                            }
                            else
                            {
                                // Example: backup H1, remote H1 and local H2 mean only the local
                                // side changed since the backup, so a delta against H1 is enough.
                                if (backFile.HashCode == remotef.HashCode)
                                {//send delta
                                    log.Debug("Server Delta, send delta: " + localf.Name);
                                    // The three-argument form is the one used for delta entries.
                                    sendFiles.Add(new ServerFileDeltaMirrorOperatorType(localf, remotef, false));
                                }
                                else
                                {//May be remote changed, send all
                                    log.Debug("Remote changed");
                                    log.Debug("Send All local: " + localf.Name + " " + localf.Modified + " " + localf.Size + " " + localf.HashCode);
                                    log.Debug("Send All remote: " + remotef.Name + " " + remotef.Modified + " " + remotef.Size + " " + remotef.HashCode);
                                    sendFiles.Add(new ServerFileDeltaMirrorOperatorType(localf, remotef));
                                }
                            }
                        }
                    }

                    
                }
                if (sendFiles.Count == 0)
                    log.Debug("File is the same,nothing to do ");

                // The counters are reset once, then accumulate only what is queued below: whole
                // files by their size and deltas by the delta file's length.
                totalBytes = totalFiles = 0;
                foreach (ServerFileDeltaMirrorOperatorType file in sendFiles)
                {
                    // State becomes SendFiles only when at least one entry is queued; with an
                    // empty list it stays GetDir.
                    state = ServerFileMirrorOperatorState.SendFiles;
                    if (!file.isDeltaTransfert)
                    {
                        log.Debug("Send all file: " + file.localFile.Name);
                        totalFiles++;
                        totalBytes += file.localFile.Size;
                        string tmp = localPath + "/" + file.localFile.Name;
                        // The key is the same path string given to UploadFile, so the finished
                        // transfer's LocalFilePath finds this entry. Dictionary.Add throws if that
                        // path is already a key.
                        operationMap.Add(tmp, file);
                        UploadFile(tmp, remotePath + "/" + file.localFile.Name);
                    }
                    else
                    {

                        log.Debug("Send delta file: " + file.localFile.Name);

                        // ComputeVersionDelta is expected to leave the delta beside the source
                        // file, named with DeltaFileExtension.
                        Weldatix.IO.FileVersionManager.ComputeVersionDelta(localPath + "/" + file.localFile.Name);

                        // If no delta file appears, the entry is logged and skipped: nothing is
                        // counted, mapped or uploaded for it.
                        if (File.Exists(localPath + "/" + file.localFile.Name+ Weldatix.IO.XDelta.DeltaFileExtension))
                        {
                            FileInfo finfo = new FileInfo(localPath + "/" + file.localFile.Name + Weldatix.IO.XDelta.DeltaFileExtension);
                            totalFiles++;
                            totalBytes += finfo.Length;
                            string tmp = localPath + "/" + file.localFile.Name + Weldatix.IO.XDelta.DeltaFileExtension;
                            operationMap.Add(tmp , file);
                            UploadFile(tmp , remotePath + "/" + file.localFile.Name + Weldatix.IO.XDelta.DeltaFileExtension);
                        }
                        else
                            log.Error("Cannot find delta file: " + file.localFile.Name);
                    }

                }
                
                // The listing is taken again after the deltas are computed, so later
                // GetDletaFileHashes calls read this newer listing.
                localDir = new DirInfo(localPath, filter, "");
                return true;
            }

            if (state == ServerFileMirrorOperatorState.SendFiles)
            {

                if (request is MessageRequestFileTransfert)
                {
                    MessageRequestFileTransfert mess = (MessageRequestFileTransfert)request;
                    // Only Ended counts as completion; any other state is logged as an error yet
                    // still consumed.
                    if (mess.State == MessageRequestState.Ended)
                    {
                        currentFiles++;
                        // baseBytes is moved up to currentBytes so progress for the next file
                        // starts from what has been transferred so far.
                        baseBytes = currentBytes;
                        FirePartArrived();
                        // Throws KeyNotFoundException if the transfer path was not put in
                        // operationMap during GetDir.
                        ServerFileDeltaMirrorOperatorType updateFile = operationMap[mess.LocalFilePath];
                        if (!updateFile.isDeltaTransfert)
                        {
                            // For a whole upload, the sent path goes straight to BackupVersion and
                            // no server reply is awaited.
                            Weldatix.IO.FileVersionManager.BackupVersion(mess.LocalFilePath);
                        }
                        else
                        {
                            string  fileLocalName = updateFile.localFile.Name;
                            string fileHashCode;
                            string sourceFileSize;
                            string deltaFileSize;
                            // The hash and the source and delta sizes come from the listing
                            // refreshed at the end of the GetDir step, and travel with the
                            // UpdateVersion command.
                            this.localDir.GetDletaFileHashes(fileLocalName, out fileHashCode, out sourceFileSize, out deltaFileSize);

                            // useRemoteBackup makes the remote target the name with a trailing "~"
                            // instead of the plain remote name.
                            if (updateFile.useRemoteBackup)
                            {
                                log.Debug(" Update version with backup: " + updateFile.localFile.Name);
                                Add(Weldatix.Net.Internet.Messages.FileCommandMessage.UpdateVersion(localPath + "/" + updateFile.localFile.Name, remotePath + "/" + updateFile.localFile.Name + "~", fileHashCode, sourceFileSize, deltaFileSize));
                            }
                            else
                            {
                                log.Debug(" Update version: " + updateFile.localFile.Name);
                                Add(Weldatix.Net.Internet.Messages.FileCommandMessage.UpdateVersion(localPath + "/" + updateFile.localFile.Name, remotePath + "/" + updateFile.localFile.Name, fileHashCode, sourceFileSize, deltaFileSize));
                            }
                        }

                        
                        
                    }
                    else
                        log.Error("!!!!!! Bad server delta file tranfert: " + mess.LocalFilePath);
                    return true;
                
                }

                if (request is MessageRequestQueryAnswer)
                {
                    FileCommandMessage query = (FileCommandMessage)((MessageRequestQueryAnswer)request).Response;
                    // Answers of any other command type are consumed without action.
                    if (query.CommandType == FileCommandMessageType.UpdateVersion)
                    {

                        try
                        {
                            // Args[0] is read as the local file path, the first value sent in
                            // UpdateVersion. The backup runs before the version data is cleared.
                            Weldatix.IO.FileVersionManager.BackupVersion(query.Args[0]);
                            Weldatix.IO.FileVersionManager.ClearVersion(query.Args[0], false);
                            // An optional third argument is a status code: 0 is success, 1 to 3
                            // are logged as errors, and other values are ignored.
                            if (query.Args.Length >= 3)
                            {
                                switch (int.Parse(query.Args[2]))
                                {
                                    case 0: break;
                                    case 1: log.Error("File broken after applying delta: " + query.Args[0]); break;
                                    case 2: log.Error("Broken delta for file: " + query.Args[0]); break;
                                    case 3: log.Error("Backup file wrong for file: " + query.Args[0]); break;
                                }
                            }
                          
                        }
                        catch (Exception exc)
                        {
                            // A non-numeric status from int.Parse, or any failure in BackupVersion
                            // or ClearVersion, ends up here and is only logged.
                            log.Error(exc.ToString());
                        }
                    }



                    return true;
                }
                
            }

         


            // Reached in GetDir for anything but a query answer, and in SendFiles for other
            // message types.
            return false;

        }
        #endregion
    }
}
